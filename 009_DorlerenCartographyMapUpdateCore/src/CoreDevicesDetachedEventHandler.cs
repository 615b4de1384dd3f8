using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Delegate for CoreDevicesDetached event
    /// </summary>
    /// <param name="devicesJustDetached">
    /// Devices that have been detached
    /// </param>
    public delegate void CoreDevicesDetachedEventHandler(List<CoreDeviceDto> devicesJustDetached);

    /// <summary>
    /// Splits detached devices into known and unknown, unlike the older single-list handler above.
    /// </summary>
    public delegate void CoreDevicesDetachedEventHandlerV2(IEnumerable<CoreDeviceDto> known, IEnumerable<CoreDeviceDto> unknown);
}
