/*
 * Request and response for an application update check. The request names the application and its
 * current version along with the client. The response gives the offered version, whether the
 * update is required, whether it can install silently, and the file URL. IsReference makes the
 * serializer track object identity for both types.
 */
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Rce.Core.Dto.Common;
using Dorleren.Cartography.Services.Rce.Core.Dto.MapUpdate;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Application
{
    [DataContract(IsReference = true)]
    public class ApplicationUpdateRequest : IClientServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }
        [DataMember(Order = 2)]
        public string ApplicationName { get; set; }
        [DataMember(Order = 3)]
        public string CurrentVersion { get; set; }
    }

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
        public UrlDto FileUrl { get; set; }
    }
}
