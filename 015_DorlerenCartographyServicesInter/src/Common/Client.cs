/*
 * Describes the calling client as four strings: client type, locale code, operating system type
 * and operating system version. The request DTOs here embed it as ClientInfo.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    [DataContract(IsReference = true)]
    public class Client
    {
        [DataMember(Order = 1)]
        public string ClientType { get; set; }

        [DataMember(Order = 2)]
        public string LocaleCode { get; set; }

        [DataMember(Order = 3)]
        public string OperatingSystemType { get; set; }

        [DataMember(Order = 4)]
        public string OperatingSystemVersion { get; set; }
    }
}
