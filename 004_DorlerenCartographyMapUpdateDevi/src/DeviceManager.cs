/*
 * Abstract base for the device manager contract. It implements the devices-changed event and its
 * raise helper itself and leaves device discovery, device loading, ANT stick status and the search
 * for new ANT devices to subclasses. A static, obsolete Instance property gives global access
 * alongside the injected IDeviceManager.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;

namespace Dorleren.Cartography.MapUpdate.Device.Detection
{
    public abstract class DeviceManager : IDeviceManager
    {
        [Obsolete("Use injected IDeviceManager instead.")]
        public static DeviceManager Instance { get; set; }

        public abstract event EventHandler<DeviceEventArgs> KnownAntDeviceHasNewData;

        public abstract event EventHandler<AntStickEventArgs> AntStickStatusChanged;

        public event EventHandler<DeviceListEventArgs> DevicesChangedEvent;

        protected void OnRaiseDevicesChangedEvent(DeviceListEventArgs args)
        {
            // Copying the delegate to a local first means a handler that unsubscribes on another
            // thread between the null check and the call cannot cause a NullReferenceException.
            EventHandler<DeviceListEventArgs> handler = DevicesChangedEvent;

            if (handler != null)
            {
                handler(this, args);
            }
        }

        public abstract IEnumerable<IDeviceInfo> LastKnownDevices { get; }

        public abstract AntStickStatus AntStickStatus { get; }

        public abstract Task<IEnumerable<IDeviceInfo>> FindAttachedDevicesAsync();

        public abstract Task<IEnumerable<IDeviceInfo>> FindUnsupportedDevicesAsync();

        public abstract Task<DeviceConnections> FindDeviceConnectionsAsync();

        public abstract Task<IDevice> LoadDeviceAsync(DeviceMountPoint mountPoint);

        public abstract Task<IDeviceInfo> GetNewAntDeviceAsync(IEnumerable<IDeviceIdentifier> blacklist,
            CancellationTokenSource cts);

        public abstract void SetANTWhitelist(IEnumerable<IDeviceIdentifier> whitelist);

        public abstract void NotifyDevicesChanged();

        /// <summary>
        /// Declared here but not on IDeviceManager, so callers holding only the interface cannot
        /// invoke it.
        /// </summary>
        public abstract void UpdateAntStickStatus();
    }
}
