namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.DorlerenModeUSB
{
    using Device.DataTypes;
    using global::DorlerenMode;
    using IO.DotNet.DorlerenMode;

    /// <summary>
    /// Dorleren mode USB implementation that uses the native libDorlerenMode 
    /// library to communicate with the device.
    /// </summary>
    public class UsbDorlerenModeDeviceAgent : AbstractDorlerenModeDeviceAgent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UsbDorlerenModeDeviceAgent(DeviceMountPoint mountPoint)
            : base(mountPoint, new UsbDorlerenModeIOLink(mountPoint.Value.ToString()))
        {
        }

        /// <summary>
        /// All usb dorleren mode devices do not need authentication
        /// </summary>
        /// <returns>false</returns>
        public override bool NeedsAuthentication()
        {
            return false;
        }

        /// <summary>
        /// Authenticate with the device. No authentication is required.
        /// </summary>
        /// <param name="clientName">The name of the client requesting to start authentication (used for communication with device user).</param>
        /// <returns>True upon successful authentication, false otherwise</returns>
        public override bool Authenticate(string clientName)
        {
            return true;
        }
    }
}
