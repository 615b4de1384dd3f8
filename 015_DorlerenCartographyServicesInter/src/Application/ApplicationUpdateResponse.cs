/*
 * Response DTO that describes an application version, whether the update is required, whether it
 * may install silently, and the URL its file comes from.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    [DataContract(IsReference = true)]
    public class ApplicationUpdateResponse
    {
        [DataMember(Order = 1)]
        public string VersionNumber { get; set; }

        [DataMember(Order = 2)]
        public bool IsRequiredUpdate { get; set; }

        [DataMember(Order = 3)]
        public bool CanInstallSilently { get; set; }

        [DataMember(Order = 4)]
        public MapUpdate.UrlDto FileUrl { get; set; }
    }
}
