// Description: 
//		The DotNetAgentFactory is responsible for creating the proper IDeviceAgent
//		when given a mount point.
//

using System;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.DorlerenModeUSB;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.DorlerenModeANT;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet
{
    public class DotNetAgentFactory : IDeviceAgentFactory
    {
        /// <summary>
        /// May be null, which turns ANT support off: the AntFS case then throws
        /// NotSupportedException instead of building an agent.
        /// </summary>
        readonly AntManager m_antManager;
        /// <summary>
        /// Passed only to mass-storage agents; other agent types ignore it.
        /// </summary>
        readonly bool m_remountSD;


        public DotNetAgentFactory(AntManager antManager, bool remountSD = false)
        {
            m_antManager = antManager;
            m_remountSD = remountSD;

            if (m_antManager == null) { GLog.Info("Initializing DotNetAgentFactory with ANT support disabled."); }
        }


        /// <summary>
        /// Chooses the agent class from the mount point's storage type; each case reads
        /// mountPoint.Value in its own way, as a string for portable devices and as an
        /// IDeviceIdentifier for ANT-FS.
        /// </summary>
        public IDeviceAgent CreateDeviceAgent(DeviceMountPoint mountPoint)
        {
            switch (mountPoint.DeviceStorageType)
            {
                case DeviceMountPoint.StorageType.PortableDevice:
                    return new PortableDeviceAgent((string)mountPoint.Value);

                case DeviceMountPoint.StorageType.MassStorage:
                    return new MassStorageDeviceAgent(mountPoint, m_remountSD);

                case DeviceMountPoint.StorageType.DorlerenModeUsb:
                    return new UsbDorlerenModeDeviceAgent(mountPoint);

                case DeviceMountPoint.StorageType.DorlerenModeAnt:
                    return new AntDorlerenModeDeviceAgent(mountPoint, m_antManager);

                case DeviceMountPoint.StorageType.AntFS:
                    if (m_antManager == null) { throw new NotSupportedException("Can not create an ANT device agent. ANT support is disabled."); }
                    // The cast below relies on Value being an IDeviceIdentifier, which this
                    // assertion checks first.
                    GAssert.IsTrue(() => (mountPoint.Value is IDeviceIdentifier), "ANTFS mount point value should be a device identifier.");
                    // UnitID is narrowed to uint because that is the form the ANT-FS agent
                    // constructor takes.
                    uint unitID = (uint)((IDeviceIdentifier)mountPoint.Value).UnitID;
                    return new AntFSDeviceAgent(unitID, m_antManager);
            }

            // Reached only for storage types that have no case in the switch.
            throw new InvalidOperationException("unknown mount point type");
        }
    }
}
