/*
 * Top of the download report tree: overall timing, result, background flag, transferred and
 * expected kilobytes, error, and per-file details in Files, each of which lists its own hosts.
 * ExpressUpdateStageEndedEvent carries it as DownloadInfo.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ExpressDownloadInfo
    {
        [DataMember(Order = 1)]
        public Duration Duration { get; set; }

        [DataMember(Order = 2)]
        public ExpressActionResult Result { get; set; }

        [DataMember(Order = 3)]
        public bool WasInitiatedAsBackground { get; set; }

        /// <summary>
        /// Kept apart from the per-file TransferredKb values; nothing here sums the Files entries
        /// into this total.
        /// </summary>
        [DataMember(Order = 4)]
        public long TransferredKb { get; set; }

        [DataMember(Order = 5)]
        public long ExpectedKb { get; set; }

        [DataMember(Order = 6)]
        public ErrorInfo Error { get; set; }

        [DataMember(Order = 7)]
        public List<ExpressDownloadFileInfo> Files { get; set; }
    }
}
