using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib;

namespace Dorleren.Cartography.MapUpdate.Device.Detection.DotNet
{
    /// <summary>
    /// Reads a Dorleren-mode USB device over its USB link: unit id, product description, software
    /// version, the regions of its images (update files, the software region giving the firmware
    /// part number) and its unlock codes. Such a device has no device XML and no data types.
    /// </summary>
    public class DorlerenModeUsbDeviceReader : UnsupportedDeviceReader
    {
        /// <summary>
        /// Region of the device software image.
        /// </summary>
        private const int SoftwareRegion = 14;

        private readonly long m_unitID;
        private readonly string m_model;
        private readonly string m_firmwareVersion;
        private readonly List<DorlerenModeDeviceRegion> m_regions;
        private readonly List<string> m_unlockCodes;

        public DorlerenModeUsbDeviceReader(string devicePath)
        {
            var protocols = new List<string>();
            var descriptions = new List<string>();
            int softwareVersion;
            int productID;
            DorlerenModeDeviceUtilities.GetProtocolsDescriptionsVersionProductId(devicePath, protocols, descriptions, out softwareVersion, out productID);

            m_unitID = DorlerenModeDeviceUtilities.GetUnitIdFromDevice(devicePath);
            m_model = descriptions.FirstOrDefault() ?? string.Empty;
            m_firmwareVersion = softwareVersion.ToString(CultureInfo.InvariantCulture);
            m_regions = DorlerenModeDeviceUtilities.GetRegionsInfo(devicePath).ToList();
            m_unlockCodes = DorlerenModeDeviceUtilities.GetUnlockCodesFromDevice(devicePath);
        }

        public override long GetUnitID()
        {
            return m_unitID;
        }

        public override string GetModel()
        {
            return m_model;
        }

        /// <summary>
        /// Part number of the software region; a region with no image reports the part number it
        /// expects.
        /// </summary>
        public override string GetFirmwarePartNumber()
        {
            var software = m_regions.FirstOrDefault(x => x.Region == SoftwareRegion);
            return software == null ? string.Empty : software.PartNumber ?? software.ExpectedPartNumber ?? string.Empty;
        }

        public override string GetFirmwareVersion()
        {
            return m_firmwareVersion;
        }

        public override ReadOnlyCollection<string> GetUnlockCodes()
        {
            return m_unlockCodes.AsReadOnly();
        }

        public override IEnumerable<DeviceUpdateFile> GetDeviceUpdateFiles()
        {
            return m_regions.Select(x => new DeviceUpdateFile(x.PartNumber ?? x.ExpectedPartNumber, null, null,
                int.Parse(x.MajorVersion, CultureInfo.InvariantCulture), int.Parse(x.MinorVersion, CultureInfo.InvariantCulture), x.Description)).ToList();
        }

        public override DeviceMountPoint.StorageType GetStorageType()
        {
            return DeviceMountPoint.StorageType.DorlerenModeUsb;
        }
    }
}
