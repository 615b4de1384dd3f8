/*
 * Carries the devices inserted and removed in one change of the device list, as passed to
 * DevicesChangedEvent handlers. A null argument becomes an empty sequence, so handlers can
 * enumerate both without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Device.Detection
{
    public class DeviceListEventArgs : EventArgs
    {
        public IEnumerable<IDeviceInfo> Inserted { get; private set; }

        public IEnumerable<IDeviceInfo> Removed { get; private set; }

        public DeviceListEventArgs(IEnumerable<IDeviceInfo> inserted, IEnumerable<IDeviceInfo> removed)
        {
            Inserted = inserted ?? Enumerable.Empty<IDeviceInfo>();
            Removed = removed ?? Enumerable.Empty<IDeviceInfo>();
        }
    }
}
