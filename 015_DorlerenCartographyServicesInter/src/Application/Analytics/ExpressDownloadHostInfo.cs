/*
 * Reports a download against one host for a file: the host URL, timing, result, kilobytes
 * transferred, error and a background flag. ExpressDownloadFileInfo lists these per file.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExpressDownloadHostInfo
    {
        [DataMember(Order = 1)]
        public string HostUrl { get; set; }

        [DataMember(Order = 2)]
        public Duration Duration { get; set; }

        [DataMember(Order = 3)]
        public ExpressActionResult Result { get; set; }

        [DataMember(Order = 4)]
        public long TransferredKb { get; set; }

        [DataMember(Order = 5)]
        public ErrorInfo Error { get; set; }

        [DataMember(Order = 6)]
        public bool IsBackground { get; set; }
    }
}
