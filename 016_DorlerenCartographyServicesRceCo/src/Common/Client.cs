/*
 * Client description used by client-service requests; ErrorEventRequest builds one from
 * EventClientInfo, mapping ApplicationName to ClientType and copying the other three fields.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Common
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
