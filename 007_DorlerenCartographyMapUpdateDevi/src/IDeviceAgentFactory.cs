/*
 * Makes the agent that DeviceIO caches for a new or newer mount point.
 */
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    public interface IDeviceAgentFactory
    {
        IDeviceAgent CreateDeviceAgent(DeviceMountPoint mountPoint);
    }
}
