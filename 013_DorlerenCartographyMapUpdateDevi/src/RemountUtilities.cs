// Stands in for the SD card remount of the Windows device tree, which is not in the repo: a card
// volume that needs no remount is looked up as it is. Remounting a mass-storage volume at its
// device folder needs the Windows mount manager, which is not here either: the volume stays where
// it is mounted.
using System;
using System.IO;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet
{
    public static class RemountUtilities
    {
        /// <summary>
        /// The folder a device's mass-storage volume is remounted at; {0} is the device's unit ID.
        /// </summary>
        public static readonly string DeviceRemountDirectory =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorleren", "Devices", "{0}") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Remounts the SD card of the device whose internal volume is volumeGuid and returns its
        /// root path, or null when the device has no card.
        /// </summary>
        internal static string RemountSdCard(string volumeGuid)
        {
            return SDCardDetection.GetSDPath(volumeGuid);
        }

        /// <summary>
        /// Remounts the mass-storage volume of mountPoint at its device folder. Without the mount
        /// manager the volume keeps its mount point, and the device arrives from there.
        /// </summary>
        public static void RemountMassStorage(DeviceMountPoint mountPoint)
        {
            GLog.Warning("Volume {0} ({1}) cannot be remounted here; it stays mounted where it is.",
                mountPoint.VolumeGuid, mountPoint.Value);
        }
    }
}
