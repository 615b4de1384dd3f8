// Stands in for the SD card remount of the Windows device tree, which is not in the repo: a card
// volume that needs no remount is looked up as it is.
namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet
{
    internal static class RemountUtilities
    {
        /// <summary>
        /// Remounts the SD card of the device whose internal volume is volumeGuid and returns its
        /// root path, or null when the device has no card.
        /// </summary>
        internal static string RemountSdCard(string volumeGuid)
        {
            return SDCardDetection.GetSDPath(volumeGuid);
        }
    }
}
