/*
 * Lists download hosts: one primary host for background transfers, one primary host for foreground
 * transfers, and a list of failover hosts.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    [DataContract(IsReference = true)]
    public class DownloadHosts
    {
        [DataMember(Order = 1)]
        public string BackgroundPrimaryHost { get; set; }

        [DataMember(Order = 2)]
        public string ForegroundPrimaryHost { get; set; }

        /// <summary>
        /// Nothing here initializes this list, so it stays null unless the sender sets it.
        /// </summary>
        [DataMember(Order = 3)]
        public List<string> FailoverHosts { get; set; }
    }
}
