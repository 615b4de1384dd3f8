/*
 * States a downloader passes through, from preparing to ended or verifying, stored as a byte.
 */
namespace Dorleren.Cartography.MyDownloader.Core
{
    public enum DownloaderState:byte
    {
        NeedToPrepare,
        Preparing,
        WaitingForReconnect,
        Prepared,
        Working,
        Pausing,
        Paused,
        Ended,
        EndedWithError,
        Verifying
    }
}
