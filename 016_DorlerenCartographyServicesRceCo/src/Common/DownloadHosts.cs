/*
 * Download host set: one primary host for background downloads, one for foreground downloads, and
 * a list of failover hosts whose order serialization keeps.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Common
{
    [DataContract(IsReference = true)]
    public class DownloadHosts
    {
        [DataMember(Order = 1)] 
        public string BackgroundPrimaryHost { get; set; }

        [DataMember(Order = 2)]
        public string ForegroundPrimaryHost { get; set; }

        [DataMember(Order = 3)]
        public List<string> FailoverHosts { get; set; }
    }
}
