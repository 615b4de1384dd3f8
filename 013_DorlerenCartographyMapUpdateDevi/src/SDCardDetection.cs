// Stands in for the SD card lookup of the Windows device tree (the SD card is a second volume of
// the same USB device), which is not in the repo. No SD card volume is found here: the mass
// storage agent then treats the card as absent.
namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet
{
    internal static class SDCardDetection
    {
        /// <summary>
        /// Root path of the SD card of the device whose internal volume is volumeGuid, or null when
        /// the device has no card.
        /// </summary>
        internal static string GetSDPath(string volumeGuid)
        {
            return null;
        }
    }
}
