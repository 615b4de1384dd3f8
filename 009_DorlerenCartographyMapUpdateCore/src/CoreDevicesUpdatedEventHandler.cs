using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Delegate for CoreDevicesUpdated event
    /// </summary>
    /// <param name="devicesJustUpdated">
    /// Devices that have just been updated
    /// </param>
    public delegate void CoreDevicesUpdatedEventHandler (List<CoreDeviceDto> devicesJustUpdated, List<CoreDeviceDetailRetrievalStatus> statuses);
}
