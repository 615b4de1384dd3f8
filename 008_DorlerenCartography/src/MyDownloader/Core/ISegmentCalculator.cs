/*
 * Splits a remote file into the requested number of download segments.
 */
namespace Dorleren.Cartography.MyDownloader.Core
{
    public interface ISegmentCalculator
    {
        CalculatedSegment[] GetSegments(int segmentCount, RemoteFileInfo fileSize);
    }
}
