using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Device.Detection.DotNet
{
    /// <summary>
    /// Reader of a Dorleren-mode device found over ANT. The ANT search gives its identity; the
    /// link carries no device description beyond that.
    /// </summary>
    public class DorlerenModeAntDeviceReader : UnsupportedDeviceReader
    {
        private readonly IDeviceIdentifier m_identifier;

        public DorlerenModeAntDeviceReader(IDeviceIdentifier identifier, DeviceMountPoint mountPoint, AntManager antManager)
        {
            GAssert.ArgumentIsNotNull(() => identifier, "identifier");
            GAssert.ArgumentIsNotNull(() => mountPoint, "mountPoint");
            m_identifier = identifier;
        }

        public override long GetUnitID()
        {
            return m_identifier.UnitID;
        }

        public override ushort GetDeviceType()
        {
            return m_identifier.DeviceType;
        }

        public override ushort GetManufacturerID()
        {
            return m_identifier.ManufacturerID;
        }

        public override string GetModel()
        {
            return m_identifier.Model ?? string.Empty;
        }

        public override DeviceMountPoint.StorageType GetStorageType()
        {
            return DeviceMountPoint.StorageType.DorlerenModeAnt;
        }
    }
}
