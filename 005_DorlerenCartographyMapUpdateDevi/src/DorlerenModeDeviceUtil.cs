using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib
{
    /// <summary>
    /// Finds the devices attached in Dorleren (special USB) mode.
    /// </summary>
    public static class DorlerenModeDeviceUtil
    {
        /// <summary>
        /// Mount points of the attached Dorleren mode USB devices. The special-mode USB driver is not part
        /// of this build, so no such device is found and the sequence is empty.
        /// </summary>
        public static IEnumerable<DeviceMountPoint> GetDorlerenModeDevices()
        {
            return Enumerable.Empty<DeviceMountPoint>();
        }
    }
}
