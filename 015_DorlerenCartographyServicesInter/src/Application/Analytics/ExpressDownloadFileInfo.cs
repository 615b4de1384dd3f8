/*
 * Reports the download of one file: its relative URL, timing, result, whether it already existed,
 * kilobytes transferred and expected, any error, and one ExpressDownloadHostInfo per host in
 * Hosts.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ExpressDownloadFileInfo
    {
        [DataMember(Order = 1)]
        public string RelativeUrl { get; set; }

        [DataMember(Order = 2)]
        public Duration Duration { get; set; }

        [DataMember(Order = 3)]
        public ExpressActionResult Result { get; set; }

        [DataMember(Order = 4)]
        public bool DidAlreadyExist { get; set; }

        /// <summary>
        /// TransferredKb and ExpectedKb are stored independently; nothing here checks that one
        /// matches or stays below the other.
        /// </summary>
        [DataMember(Order = 5)]
        public long TransferredKb { get; set; }

        [DataMember(Order = 6)]
        public long ExpectedKb { get; set; }

        [DataMember(Order = 7)]
        public ErrorInfo Error { get; set; }

        [DataMember(Order = 8)]
        public List<ExpressDownloadHostInfo> Hosts { get; set; }
    }
}
