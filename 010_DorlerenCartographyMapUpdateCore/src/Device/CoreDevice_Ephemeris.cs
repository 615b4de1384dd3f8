/*
 * Extension method that returns a device's first data type whose name starts with "Ephemeris", or
 * the default value when none matches.
 */
using System;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.CoreService.Device
{
    public static class CoreDevice_Ephemeris
    {
        public static DeviceDataType EphemerisDataType(this CoreDevice device)
        {
            return device.DataTypes.FirstOrDefault(x => x.Name.StartsWith("Ephemeris"));
        }		
    }
}
