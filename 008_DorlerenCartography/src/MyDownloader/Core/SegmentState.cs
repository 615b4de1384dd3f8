/*
 * States of one download segment, from idle to finished or error.
 */
namespace Dorleren.Cartography.MyDownloader.Core
{
    public enum SegmentState
    {
        Idle,
        Connecting,
        Downloading,
        Paused,
        Finished,
        Error
    }
}
