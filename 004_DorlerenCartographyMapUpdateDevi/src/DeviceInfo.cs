/*
 * Records a read-only snapshot of a device's identity (unit ID, device type, manufacturer ID,
 * model), its pairing status and its mount point, marked for data-contract serialization under
 * fixed member names. The values come either from an IDeviceReader queried once at construction or
 * straight from the caller. Both paths reject a null mount point and turn a null model into an
 * empty string.
 */
using System;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.Device.Detection
{
    [DataContract]
    public class DeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// The Name given to each DataMember fixes the serialized key, so a field can be renamed
        /// without changing the stored form, while changing a Name changes it.
        /// </summary>
        [DataMember(Name = "UnitID")]
        private readonly long m_unitID;

        [DataMember(Name = "DeviceType")]
        private readonly ushort m_deviceType;

        [DataMember(Name = "ManufacturerID")]
        private readonly ushort m_manufacturerID;

        [DataMember(Name = "Model")]
        private readonly string m_model;

        [DataMember(Name = "PairingStatus")]
        private readonly PairingStatus m_pairingStatus;

        [DataMember(Name = "MountPoint")]
        private readonly DeviceMountPoint m_mountPoint;

        public long UnitID
        {
            get { return m_unitID; }
        }

        public ushort DeviceType
        {
            get { return m_deviceType; }
        }

        public ushort ManufacturerID
        {
            get { return m_manufacturerID; }
        }

        public string Model
        {
            get { return m_model; }
        }

        public PairingStatus PairingStatus
        {
            get { return m_pairingStatus; }
        }

        public DeviceMountPoint MountPoint
        {
            get { return m_mountPoint; }
        }

        public DeviceInfo(IDeviceReader reader, DeviceMountPoint mountPoint, PairingStatus pairingStatus)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (mountPoint == null) throw new ArgumentNullException("mountPoint");
            
            // Each reader getter is called exactly once, here; the properties later return these
            // stored values without querying the reader again.
            m_unitID = reader.GetUnitID();
            m_deviceType = reader.GetDeviceType();
            m_manufacturerID = reader.GetManufacturerID();
            m_model = reader.GetModel() ?? String.Empty;
            m_mountPoint = mountPoint;
            m_pairingStatus = pairingStatus;
        }

        /// <summary>
        /// Takes every value directly with no reader. Unlike the reader constructor, pairing status
        /// comes before mount point in the parameter list.
        /// </summary>
        public DeviceInfo(long unitID, ushort deviceType, ushort manufacturer, string model,
            PairingStatus pairingStatus, DeviceMountPoint mountPoint)
        {
            if (mountPoint == null) throw new ArgumentNullException("mountPoint");

            m_unitID = unitID;
            m_deviceType = deviceType;
            m_manufacturerID = manufacturer;
            m_model = model ?? String.Empty;
            m_mountPoint = mountPoint;
            m_pairingStatus = pairingStatus;
        }
    }
}
