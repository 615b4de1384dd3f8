/*
 * Turns a CoreDeviceDto into the client's read-only view of a connected device. The constructor
 * copies identity, firmware, mount point and app limits from the dto, groups data types by name
 * and update files by part number, and turns null collections into empty read-only ones.
 * Descriptive fields are passed to a private AttachedDeviceData, and the matching properties here
 * simply forward to it. IsConnected, IsAntDevice and DisplayFirmwareVersion are worked out on each
 * read from the copied values.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Device
{
    /// <summary>
    /// Every property setter is private, so the object cannot be changed after its constructor
    /// runs.
    /// </summary>
    public class ClientDevice : IClientDevice
    {
        public long UnitID { get; private set; }

        public ushort DeviceType { get; private set; }

        public ushort ManufacturerID { get; private set; }

        public string Model { get; private set; }

        public PairingStatus PairingStatus { get; private set; }

        /// <summary>
        /// Keyed by data-type name, with duplicate names grouped under one key. Indexing a name
        /// that is not there returns an empty sequence, not an exception.
        /// </summary>
        public ILookup<string, DeviceDataType> DataTypes { get; private set; }

        /// <summary>
        /// Keyed by part number, so one part number can hold several update files.
        /// </summary>
        public ILookup<string, DeviceUpdateFile> UpdateFiles { get; private set; }

        public string FirmwarePartNumber { get; private set; }

        public string FirmwareVersion { get; private set; }

        public ReadOnlyCollection<string> ActiveVoices { get; private set; }

        /// <summary>
        /// Always an empty list after construction, because the constructor reads no unlock codes
        /// from the dto.
        /// </summary>
        public ReadOnlyCollection<string> UnlockCodes { get; private set; }

        public DeviceMountPoint MountPoint { get; private set; }

        public string ActiveLanguage { get; private set; }

        public string DeviceXml { get; private set; }

        public long FirstFix { get; private set; }

        public bool NeedsNewOAuthData { get; private set; }

        public bool NeedsReAuthentication { get; private set; }

        public bool RequiresExplicitFileDelete { get; private set; }

        public bool IsSetupIncomplete { get; private set; }

        public ReadOnlyCollection<OEMVolume> OEMVolumes { get; private set; }

        public ReadOnlyCollection<string> SupportedDeviceLanguages { get; private set; }

        /// <summary>
        /// Both the mount point and its Value must be present. A mount point without a value counts
        /// as not connected.
        /// </summary>
        public bool IsConnected
        {
            get { return MountPoint != null && MountPoint.Value != null; }
        }

        public bool IsAntDevice
        {
            get
            {
                // Both ANT storage types (ANT-FS and Dorleren mode over ANT) count here. This reads MountPoint's storage type,
                // not the DeviceStorageType property, which is copied separately from the dto and
                // is not checked against it.
                return MountPoint != null
                    && (MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS
                        || MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeAnt);
            }
        }

        /// <summary>
        /// Puts a dot before the last two characters: "420" becomes "4.20" and "1005" becomes
        /// "10.05". A null, blank or value of two or fewer characters, such as "12", gives an empty
        /// string.
        /// </summary>
        public string DisplayFirmwareVersion
        {
            get
            {
                var version = FirmwareVersion;
                if (!string.IsNullOrWhiteSpace(version) && version.Length > 2)
                {
                    return version.Insert(version.Length - 2, ".");
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// This and the following descriptive properties forward to AttachedData, which holds the
        /// values copied when the object was built.
        /// </summary>
        public string FriendlyName
        {
            get { return AttachedData.FriendlyName; }
        }

        public string GraphicPath
        {
            get { return AttachedData.GraphicPath; }
        }

        public string SerialNumber
        {
            get { return AttachedData.SerialNumber; }
        }

        public IEnumerable<IHyperlink> Manuals
        {
            get { return AttachedData.Manuals; }
        }

        public CoreExpansionSlotType ExpansionSlotType
        {
            get { return AttachedData.ExpansionSlotType; }
        }

        public string SupportPageUrl
        {
            get { return AttachedData.SupportPageUrl; }
        }

        public CoreDeviceRegistrationState RegistrationState
        {
            get { return AttachedData.RegistrationState; }
        }

        public CoreMarketSegment MarketSegment
        {
            get { return AttachedData.MarketSegment; }
        }

        public CoreMapStorageLocation MapStorageLocation
        {
            get { return AttachedData.MapStorageLocation; }
        }

        public bool IsHybrid
        {
            get { return AttachedData.IsHybrid; }
        }

        public bool HasSeenActivityTrackerError
        {
            get { return AttachedData.HasSeenActivityTrackerError; }
        }

        public bool IsSupportedByConnect
        {
            get { return AttachedData.IsSupportedByConnect; }
        }

        public ClientSocialProfile SocialProfile
        {
            get { return AttachedData.SocialProfile; }
        }

        public double HistoricalTransferRate
        {
            get { return AttachedData.HistoricalTransferRate; }
        }

        public bool? CanSendUsageData
        {
            get { return AttachedData.CanSendUsageData; }
        }

        public bool ShouldAlwaysBackup
        {
            get { return AttachedData.ShouldAlwaysBackup; }
        }

        public IEnumerable<string> LanguagePacks
        {
            get { return AttachedData.LanguagePacks; }
        }

        public IEnumerable<string> RejectedMaps
        {
            get { return AttachedData.RejectedMaps; }
        }

        public DeviceMountPoint.StorageType DeviceStorageType { get; private set; }

        /// <summary>
        /// Set once in the constructor and never replaced, so the forwarding properties cannot hit
        /// a null.
        /// </summary>
        private IAttachedDeviceData AttachedData { get; set; }

        public IqCollection IqCollection { get; private set; }

        public int MaxIqApps { get; private set; }

        public long MaxIqAppsBytes { get; private set; }

        public ClientDevice(CoreDeviceDto coreDevice)
        {
            // Checked before the AttachedDeviceData is built, so a null dto fails here rather than
            // inside that constructor.
            GAssert.ArgumentIsNotNull(() => coreDevice, "coreDevice");

            AttachedData = new AttachedDeviceData(coreDevice);
            UnitID = coreDevice.UnitId;
            Model = coreDevice.Model;
            PairingStatus = coreDevice.PairingStatus;

            // Null collections on the dto become empty ones, so the lookups and read-only lists
            // below are never null.
            var dataTypes = coreDevice.DataTypes ?? Enumerable.Empty<CoreDeviceDataTypeDto>();
            var updateFiles = coreDevice.UpdateFiles ?? Enumerable.Empty<CoreDeviceUpdateFileDto>();
            var activeVoices = coreDevice.ActiveVoices ?? Enumerable.Empty<string>();
            // ToLookup runs eagerly here. Each element must really be a DeviceDataType (or
            // DeviceUpdateFile for the next lookup), or Cast throws InvalidCastException during
            // construction.
            DataTypes = dataTypes.Cast<DeviceDataType>().ToLookup(
                dataType => dataType.Name);
            UpdateFiles = updateFiles.Cast<DeviceUpdateFile>().ToLookup(
                updateFile => updateFile.PartNumber);
            // ToList takes a copy, so later changes to the dto's collection do not show through
            // ActiveVoices.
            ActiveVoices = activeVoices.ToList().AsReadOnly();

            FirmwarePartNumber = coreDevice.SoftwarePartNumber;
            FirmwareVersion = coreDevice.SoftwareVersion;

            UnlockCodes = new List<string>().AsReadOnly();

            MountPoint = coreDevice.MountPoint;
            ActiveLanguage = coreDevice.ActiveLanguage;
            NeedsNewOAuthData = coreDevice.NeedsNewOAuthData;
            NeedsReAuthentication = coreDevice.NeedsReAuthentication;
            RequiresExplicitFileDelete = coreDevice.RequiresExplicitFileDelete;
            IsSetupIncomplete = coreDevice.IsSetupIncomplete;

            // OEM volumes and supported languages get the same treatment as above: null becomes
            // empty, and the contents are copied into read-only lists.
            var oemVolumes = coreDevice.OEMVolumes ?? Enumerable.Empty<OEMVolume>();
            var languages = coreDevice.SupportedDeviceLanguages ?? Enumerable.Empty<string>();
            OEMVolumes = oemVolumes.ToList().AsReadOnly();
            SupportedDeviceLanguages = languages.ToList().AsReadOnly();

            // Copied as given. IsAntDevice does not use this value; it reads MountPoint instead.
            DeviceStorageType = coreDevice.DeviceStorageType;

            // The app collection is stored as the same reference the dto holds, not a copy.
            IqCollection = coreDevice.IqCollection;
            MaxIqApps = coreDevice.MaxIqApps;
            MaxIqAppsBytes = coreDevice.MaxIqAppsBytes;
        }
    }
}
