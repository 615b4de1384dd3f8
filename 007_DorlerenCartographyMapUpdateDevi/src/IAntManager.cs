/*
 * Contract for reporting ANT stick status and its changes, signalling new data from a known
 * device, setting a device whitelist and toggling keep-alive; DeviceIO uses only KeepAlive.
 */
using System;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;

namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    public interface IAntManager
    {
        AntStickStatus AntStickStatus { get; }
        event EventHandler<AntStickEventArgs> AntStickStatusChanged;
        event EventHandler<DeviceEventArgs> KnownAntDeviceHasNewData;
        bool SetWhitelist(IEnumerable<IDeviceIdentifier> whitelist);
        void KeepAlive(bool enable);
    }
}
