using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.CoreService.Device
{
    public static class DeviceExtensions
    {
        /// <summary>
        /// Returns true if the passed device is ANT
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsAnt(this CoreDevice device)
        {
            // A device without a mount point is never reported as ANT; both the portable and the
            // non-portable ANT storage types count.
            var mountPoint = device.MountPoint;
            return mountPoint != null
                && (mountPoint.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeAnt
                    || mountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS);
        }

        /// <summary>
        /// Returns a device identifier created from a CoreDevice instance
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static IDeviceIdentifier ToDeviceIdentifier(this CoreDevice device)
        {
            // A null device maps to a null identifier instead of throwing, so callers can pass
            // through a missing device unchanged.
            return device == null ? null : new DeviceIdentifier(device.UnitId, device.ManufacturerID, device.DeviceType, device.PairingStatus, device.Model);
        }
    }
}
