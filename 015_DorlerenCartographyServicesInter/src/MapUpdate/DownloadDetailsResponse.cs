using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    /// <summary>
    /// AvailableContents can be installed on the unit; ComputerInstallUrl, when set, is the
    /// manifest for installing on the computer. Relative urls are served from DownloadHosts.
    /// </summary>
    [DataContract(IsReference = true)]
    public class DownloadDetailsResponse
    {
        [DataMember(Order = 1)]
        public List<DeliverableContent> AvailableContents { get; set; }

        [DataMember(Order = 2)]
        public string ComputerInstallUrl { get; set; }

        [DataMember(Order = 3)]
        public List<FileToRemove> FilesToRemove { get; set; }

        [DataMember(Order = 4)]
        public DownloadHosts DownloadHosts { get; set; }
    }
}
