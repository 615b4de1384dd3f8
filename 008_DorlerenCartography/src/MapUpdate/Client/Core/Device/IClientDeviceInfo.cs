using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Device
{
    /// <summary>
    /// What the client knows of a device from the core service alone, attached or not: its
    /// identity and mount point (<see cref="IDeviceInfo"/>) and the data the service keeps for it
    /// (<see cref="IAttachedDeviceData"/>), without the device's own files.
    /// </summary>
    public interface IClientDeviceInfo : IAttachedDeviceData, IDeviceInfo
    {
    }
}
