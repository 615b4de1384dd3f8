/*
 * Holds the outcome of a device connection scan as two sequences, the devices now attached and the
 * devices now detached. They come from caller-supplied sequences, from one attached device with no
 * detachments, or are both empty.
 */
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Device.Detection
{
    public class DeviceConnections
    {
        public IEnumerable<IDeviceInfo> AttachedDevices { get; private set; }

        public IEnumerable<IDeviceInfo> DetachedDevices { get; private set; }

        public DeviceConnections(IEnumerable<IDeviceInfo> attached, IEnumerable<IDeviceInfo> detached)
        {
            // Both sequences are stored as given, with no null check, so a null argument leaves
            // that property null, unlike the other two constructors.
            AttachedDevices = attached;
            DetachedDevices = detached;
        }

        public DeviceConnections(IDeviceInfo attachedDevice)
        {
            AttachedDevices = new List<IDeviceInfo>() { attachedDevice };
            DetachedDevices = Enumerable.Empty<IDeviceInfo>();
        }

        public DeviceConnections()
        {
            AttachedDevices = Enumerable.Empty<IDeviceInfo>();
            DetachedDevices = Enumerable.Empty<IDeviceInfo>();
        }
    }
}
