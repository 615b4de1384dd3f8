using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Delegate for CoreDevicesAttached event
    /// </summary>
    /// <param name="knownDevicesJustAttached">
    /// Registered devices that have been attached
    /// </param>
    /// <param name="newDevicesJustAttached">
    /// Unregistered devices that have been attached
    /// </param>
    public delegate void CoreDevicesAttachedEventHandler(List<CoreDeviceDto> knownDevicesJustAttached, List<CoreDeviceDto> newDevicesJustAttached);

    /// <summary>
    /// Takes sequences rather than lists, so a handler should not expect to modify or index them.
    /// </summary>
    public delegate void CoreDevicesAttachedEventHandlerV2(IEnumerable<CoreDeviceDto> knownDevices, IEnumerable<CoreDeviceDto> newDevices);
}
