namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.DorlerenModeANT
{
    using System;
    using Device.DataTypes;
    using global::DorlerenMode;
    using IO.DotNet.DorlerenMode;

    /// <summary>
    /// Dorleren mode ANT implementation that uses the native libDorlerenMode 
    /// library to communicate with the device.
    /// </summary>
    public class AntDorlerenModeDeviceAgent : AbstractDorlerenModeDeviceAgent
    {
        /// <summary>
        /// Kept for authentication; the IO link uses its own bridge over the same manager.
        /// </summary>
        private readonly IO.DotNet.Ant.AntManager m_antManager;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mountPoint">The mount point</param>
        /// <param name="antManager">The ant manager</param>
        public AntDorlerenModeDeviceAgent(DeviceMountPoint mountPoint, IO.DotNet.Ant.AntManager antManager)
            : base(mountPoint, new AntDorlerenModeIOLink(new IO.DotNet.Ant.AntBridge(antManager), ((IDeviceIdentifier)mountPoint.Value).UnitID))
        {
            if (antManager == null)
            {
                throw new ArgumentNullException("AntDorlerenModeDeviceAgent: antManager cannot be null");
            }

            m_antManager = antManager;
        }

        /// <summary>
        /// All ant devices require authentication
        /// </summary>
        /// <returns>true</returns>
        public override bool NeedsAuthentication()
        {
            return true;
        }

        /// <summary>
        /// Authenticate with the device.
        /// </summary>
        /// <param name="clientName">The name of the client requesting to start authentication (used for communication with device user).</param>
        /// <returns>True upon successful authentication, false otherwise</returns>
        public override bool Authenticate(string clientName)
        {
            // Mount point values for ANT devices must implement IDeviceIdentifier; any other value
            // throws InvalidCastException.
            uint unitID = (uint)((IDeviceIdentifier)MountPoint.Value).UnitID;
            return m_antManager.AuthenticateDevice(unitID, clientName);
        }
    }
}
