namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
    /// <summary>
    /// Extension methods to allow for default readable properties on the <see cref="DeviceMountPoint"/> class
    /// </summary>
    public static class DeviceMountPointExtensions
    {
        /// <summary>
        /// Determines whether this instance is an ant device.
        /// </summary>
        /// <param name="mp"></param>
        /// <returns>
        /// <c>true</c> if the specified mp is ant; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsAnt(this DeviceMountPoint mp)
        {
            // True for either ANT storage type; a mount point can be both ANT and Dorleren mode.
            return mp.DeviceStorageType == DeviceMountPoint.StorageType.AntFS || mp.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeAnt;
        }

        /// <summary>
        /// Determines whether this instance is a dorleren device.
        /// </summary>
        /// <param name="mp"></param>
        /// <returns>
        /// <c>true</c> if the specified mp is dorleren; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDorlerenMode(this DeviceMountPoint mp)
        {
            // DorlerenModeAnt also counts as IsAnt, so the two checks overlap.
            return
                mp.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeAnt
                || mp.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeUsb;
        }
    }
}
