namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Identifying data for a device
    /// </summary>
    [DataContract]
    public class DeviceIdentifier : IDeviceIdentifier
    {
        /// <summary>
        /// Gets the unit ID (capacity and time created derived from attached device).
        /// This value is unique to the storage device and is aligned with the device mass storage volume serial number.
        /// </summary>
        [DataMember]
        public long UnitID { get; private set; }

        /// <summary>
        /// Device type and manufacturer ID are raw numbers; compare with
        /// Constants.DorlerenManufacturerID where needed.
        /// </summary>
        [DataMember]
        public ushort DeviceType { get; private set; }

        [DataMember]
        public ushort ManufacturerID { get; private set; }

        /// <summary>
        /// Gets the model of the paired device needed for Ant Broadcasting File
        /// Transfers.
        /// </summary>
        [DataMember]
        public string Model { get; private set; }

        /// <summary>
        /// Gets the ANT pairing status of the device.
        /// </summary>
        [DataMember]
        public PairingStatus PairingStatus { get; private set; }

        /// <summary>
        /// Constructor for <see cref="DeviceIdentifier"/> when we know all information for this device
        /// </summary>
        /// <param name="unitID">Unit Id of this device.</param>
        /// <param name="manufacturerID">Manufacturer identifier.</param>
        /// <param name="deviceType">Dorleren defined device type.</param>
        /// <param name="pairingStatus">Information about whether this device is paired with the Ant Stick.</param>
        /// <param name="model">Model of the paired device needed for Ant Broadcasting File
        /// Transfers.</param>
        public DeviceIdentifier(long unitID, ushort manufacturerID, ushort deviceType, PairingStatus pairingStatus, string model = null)
        {
            // The Model is optional and may stay null; ToString then shows it as blank.
            this.UnitID = unitID;
            this.ManufacturerID = manufacturerID;
            this.DeviceType = deviceType;
            this.Model = model;
            this.PairingStatus = pairingStatus;
        }

        public override string ToString()
        {
            return string.Format("ID: {0}, DeviceType:{1}, Manufacturer ID: {2}, Model: {3}", this.UnitID, this.DeviceType, this.ManufacturerID, this.Model);
        }
    }
}
