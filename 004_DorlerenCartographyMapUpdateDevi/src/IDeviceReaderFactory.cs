using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Device.Detection
{
    /// <summary>
    /// Creates the reader that reads a device's description from its mount point.
    /// </summary>
    public interface IDeviceReaderFactory
    {
        IDeviceReader CreateDeviceReader(DeviceMountPoint mountPoint);
    }
}
