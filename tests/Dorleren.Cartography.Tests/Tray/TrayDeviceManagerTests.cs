/*
 * Checks that the tray's device manager merges a device list into the one it was built with: a
 * unit id it already holds takes the new friendly name, and an unseen id is added.
 */
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.TrayApplication;
using Xunit;

namespace Dorleren.Cartography.Tests.Tray
{
    public class TrayDeviceManagerTests
    {
        [Fact]
        public void AddsANewDeviceAndUpdatesAKnownOne()
        {
            var manager = new TrayDeviceManager(new List<CoreDeviceDto> { new CoreDeviceDto { UnitId = 1, FriendlyName = "A" } });

            manager.AddOrUpdateDevices(new List<CoreDeviceDto>
            {
                new CoreDeviceDto { UnitId = 1, FriendlyName = "A2" },
                new CoreDeviceDto { UnitId = 2, FriendlyName = "B" },
            });

            // Sorting the id=name strings keeps the check free of the order in which Devices
            // returns its items.
            Assert.Equal(new[] { "1=A2", "2=B" }, manager.Devices.Select(d => d.UnitId + "=" + d.FriendlyName).OrderBy(x => x));
        }
    }
}
