using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq;

namespace Dorleren.Cartography.MapUpdate.Device.Detection.DotNet
{
    /// <summary>
    /// Reader for a device whose storage type has no reader of its own (for example a volume that
    /// is attached but not mounted): nothing can be read from it, so every value is empty. Readers
    /// of links that give only part of the description override what they read.
    /// </summary>
    public class UnsupportedDeviceReader : IDeviceReader
    {
        public void Dispose()
        {
        }

        public virtual long GetUnitID()
        {
            return 0;
        }

        public virtual ushort GetDeviceType()
        {
            return 0;
        }

        public virtual ushort GetManufacturerID()
        {
            return 0;
        }

        public virtual string GetModel()
        {
            return string.Empty;
        }

        public virtual string GetFirmwarePartNumber()
        {
            return string.Empty;
        }

        public virtual string GetFirmwareVersion()
        {
            return string.Empty;
        }

        public virtual long GetFirstFix()
        {
            return 0;
        }

        public virtual string GetDeviceXml()
        {
            return string.Empty;
        }

        public virtual ReadOnlyCollection<string> GetActiveVoices()
        {
            return new List<string>().AsReadOnly();
        }

        public virtual ReadOnlyCollection<string> GetUnlockCodes()
        {
            return new List<string>().AsReadOnly();
        }

        public virtual ILookup<string, DeviceDataType> GetDataTypes()
        {
            return Enumerable.Empty<DeviceDataType>().ToLookup(x => x.Name);
        }

        public virtual IEnumerable<DeviceUpdateFile> GetDeviceUpdateFiles()
        {
            return Enumerable.Empty<DeviceUpdateFile>();
        }

        public virtual string GetActiveLanguage()
        {
            return string.Empty;
        }

        public virtual int GetMaxIqApps()
        {
            return 0;
        }

        public virtual long GetMaxIqAppsBytes()
        {
            return 0;
        }

        public virtual bool RequiresExplicitFileDelete()
        {
            return false;
        }

        public virtual bool IsSetupIncomplete()
        {
            return false;
        }

        public virtual ReadOnlyCollection<OEMVolume> GetOEMVolumes()
        {
            return new List<OEMVolume>().AsReadOnly();
        }

        public virtual ReadOnlyCollection<string> GetSupportedDeviceLanguages()
        {
            return new List<string>().AsReadOnly();
        }

        public virtual DeviceMountPoint.StorageType GetStorageType()
        {
            return DeviceMountPoint.StorageType.Unknown;
        }

        public virtual IqCollection GetConnectIqCollection()
        {
            return IqCollection.Empty;
        }
    }
}
