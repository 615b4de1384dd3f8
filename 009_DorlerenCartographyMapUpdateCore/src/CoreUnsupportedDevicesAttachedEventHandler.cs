using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Delegate for CoreUnsupportedDevicesAttached event
    /// </summary>
    /// <param name="devicesJustAttached">
    /// Devices that have just been detected
    /// </param>
    public delegate void CoreUnsupportedDevicesAttachedEventHandler(List<CoreDeviceDto> devicesJustAttached);
}
