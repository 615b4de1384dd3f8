// Stand-in for the ANT-FS value types of the ANT managed library (not served by any registry):
// AuthenticationType, ANTFS_DeviceParameters, ANTFS_SearchResults, ANTFS_ConfigParameters,
// TransferStatus and Print.
using System;

namespace ANT_Managed_Library.ANTFS
{
    /// <summary>
    /// The authentication type a device announces in its ANT-FS beacon.
    /// </summary>
    public enum AuthenticationType : byte
    {
        PassThrough = 0,
        PairingOnly = 2,
        PassThroughOrPairing = 3
    }

    /// <summary>
    /// Parameters of an ANT-FS device as seen in its beacon; also used as a search mask.
    /// </summary>
    public struct ANTFS_DeviceParameters
    {
        private const byte PairingBit = 0x08;
        private const byte DataAvailableBit = 0x20;

        public uint DeviceID;
        public ushort ManufacturerID;
        public ushort DeviceType;
        public byte AuthenticationType;
        // Beacon status byte 1: bit 3 pairing enabled, bit 5 data available.
        private byte m_statusByte1;

        public bool IsPairingEnabled()
        {
            return (m_statusByte1 & PairingBit) != 0;
        }

        public void SetPairingBit(bool value)
        {
            m_statusByte1 = value ? (byte)(m_statusByte1 | PairingBit) : (byte)(m_statusByte1 & ~PairingBit);
        }

        public void SetDataAvailableBit(bool value)
        {
            m_statusByte1 = value ? (byte)(m_statusByte1 | DataAvailableBit) : (byte)(m_statusByte1 & ~DataAvailableBit);
        }

        public override string ToString()
        {
            return string.Format("Device ID: {0}\nManufacturer ID: {1}\nDevice Type: {2}\nAuthentication Type: {3}\nStatus Byte 1: 0x{4:X2}",
                DeviceID, ManufacturerID, DeviceType, AuthenticationType, m_statusByte1);
        }
    }

    public class ANTFS_SearchResults
    {
        public ANTFS_DeviceParameters DeviceParameters;
        public string FriendlyName;
    }

    public struct ANTFS_ConfigParameters
    {
        /// <summary>
        /// 0 disables, 0xFFFFFFFF is infinite, any other n is n * 2.5 ms.
        /// </summary>
        public uint CfgAuthTimeout;
    }

    /// <summary>
    /// Progress of the running download or upload.
    /// </summary>
    public class TransferStatus
    {
        public uint ByteProgress;
        public uint TotalLength;
    }

    public static class Print
    {
        /// <summary>
        /// An enum value as its name and number, e.g. "TRANSPORT (3)".
        /// </summary>
        public static string AsEnum(Enum value)
        {
            return value == null ? "(null)" : string.Format("{0} ({1})", value, Convert.ToInt64(value));
        }
    }
}
