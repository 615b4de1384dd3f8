using ANT_Managed_Library.ANTFS;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant
{
    /// <summary>
    /// Search device parameters and searching device mask corresponding to the provided values.
    /// deviceID, manufacturerID, and deviceType may be non-zero.
    /// pairingBit, and newDataBit may be true, false, or unset (determined with nullable types).
    /// 
    /// If the device parameter is 0, the mask is set to 0. If it is non-zero, the mask is set to -1.
    /// If the bit parameter is null, the mask is set to 0. Otherwise, the mask bit is set so the
    /// passed value must match.
    /// </summary>
    internal class SearchDevice
    {
        /// <summary>
        /// DeviceMask selects which bits of DeviceParams a search must match.
        /// </summary>
        public ANTFS_DeviceParameters DeviceParams { get; private set; }
        public ANTFS_DeviceParameters DeviceMask { get; private set; }

        public SearchDevice(uint deviceID, ushort manufacturerID, ushort deviceType, bool? pairingBit = null, bool? newDataBit = null)
        {
            var deviceParams = new ANTFS_DeviceParameters()
            {
                DeviceID = deviceID,
                ManufacturerID = manufacturerID,
                DeviceType = deviceType
            };

            var deviceMask = new ANTFS_DeviceParameters()
            {
                DeviceID = (uint)(deviceID != 0 ? -1 : 0),
                ManufacturerID = (ushort)(manufacturerID != 0 ? ushort.MaxValue : 0),
                DeviceType = (ushort)(deviceType != 0 ? ushort.MaxValue : 0)
            };

            // With null, both the parameter bit and the mask bit keep the defaults set by
            // ANTFS_DeviceParameters.
            if (pairingBit != null)
            {
                deviceParams.SetPairingBit((bool)pairingBit);
                deviceMask.SetPairingBit(true);
            }

            if (newDataBit != null)
            {
                deviceParams.SetDataAvailableBit((bool)newDataBit);
                deviceMask.SetDataAvailableBit(true);
            }

            DeviceParams = deviceParams;
            DeviceMask = deviceMask;
        }
    }
}
