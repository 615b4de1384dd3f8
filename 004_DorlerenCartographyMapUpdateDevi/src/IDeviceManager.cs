/*
 * Defines the contract consumers use to discover, load and watch devices. It offers asynchronous
 * queries for the attached devices, the unsupported devices and the attached and detached sets,
 * plus a loader that opens a device from its mount point. It also offers ANT whitelist and
 * new-device search members and three events for list changes, new ANT data and ANT stick status.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;

namespace Dorleren.Cartography.MapUpdate.Device.Detection
{
    public interface IDeviceManager
    {
        event EventHandler<DeviceListEventArgs> DevicesChangedEvent;

        event EventHandler<DeviceEventArgs> KnownAntDeviceHasNewData;

        event EventHandler<AntStickEventArgs> AntStickStatusChanged;

        IEnumerable<IDeviceInfo> LastKnownDevices { get; }

        AntStickStatus AntStickStatus { get; }

        Task<IEnumerable<IDeviceInfo>> FindAttachedDevicesAsync();
        Task<IEnumerable<IDeviceInfo>> FindUnsupportedDevicesAsync();

        Task<Device.Detection.DeviceConnections> FindDeviceConnectionsAsync();

        Task<IDevice> LoadDeviceAsync(DeviceMountPoint mountPoint);

        void NotifyDevicesChanged();

        void SetANTWhitelist(IEnumerable<IDeviceIdentifier> whitelist);

        /// <summary>
        /// Takes a CancellationTokenSource rather than a token, so the implementation receives the
        /// source itself.
        /// </summary>
        Task<IDeviceInfo> GetNewAntDeviceAsync(IEnumerable<IDeviceIdentifier> blacklist, CancellationTokenSource cts);
    }
}
