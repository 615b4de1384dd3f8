// Stand-in for ANT_Managed_Library.ANT_Device and ANT_Channel of the ANT managed library (not
// served by any registry). A device is built only for an attached ANT USB stick; the stand-in
// never detects one, so construction throws ANT_Exception as the real library does without a
// stick.
namespace ANT_Managed_Library
{
    public class ANT_Device
    {
        public enum serialErrorCode
        {
            LOSS_OF_COMMUNICATION
        }

        public delegate void dSerialErrorHandler(ANT_Device sender, serialErrorCode error, bool isCritical);

        /// <summary>
        /// A device whose pairing the stick was given at the factory.
        /// </summary>
        public class PairingInfo
        {
            public uint DeviceId;
        }

        public event dSerialErrorHandler serialError;

        /// <summary>
        /// Opens the first ANT USB stick. Throws ANT_Exception when none is attached.
        /// </summary>
        public ANT_Device()
        {
            if (ANT_Common.getNumDetectedUSBDevices() == 0)
            {
                throw ANT_Exception.NoStick();
            }
        }

        public ANT_Channel getChannel(int num)
        {
            throw ANT_Exception.NoStick();
        }

        public PairingInfo[] getFactorySavedPairingInfo()
        {
            throw ANT_Exception.NoStick();
        }

        /// <summary>
        /// Releases the stick and clears the caller's reference.
        /// </summary>
        public static void shutdownDeviceInstance(ref ANT_Device device)
        {
            device = null;
        }
    }

    /// <summary>
    /// One logical channel of a stick; handed out only by ANT_Device.getChannel.
    /// </summary>
    public class ANT_Channel
    {
        internal ANT_Channel()
        {
        }
    }
}
