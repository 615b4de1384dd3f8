/*
 * Builds a device record from one of three sources and keeps it through two channels. A record
 * starts from defaults, from a copy of another record, or from an IDeviceInfo. Data contract
 * attributes carry it between service and caller, and Serialize and Deserialize write it to and
 * read it from XML elements named after each property. A copy gets its own lists and its own
 * update file, data type, manual and social profile objects, but it shares MountPoint and
 * IqCollection with its source. Serialize and Deserialize must name the same members, because a
 * member that is written but not read, or read but not written, comes back at its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// A device as the service knows it: what the device reports about itself, the details the
    /// server gave for it, the user's settings for it and its account state. The service's own
    /// device record derives from this and copies itself into a plain DTO to send it. Serialize
    /// and Deserialize persist everything except what only holds while the device is attached
    /// (MountPoint, OEMVolumes, IqCollection).
    /// </summary>
    [DataContract]
    public class CoreDeviceDto : IExtensibleDataObject, IGSerializable, IGLoggable
    {
        /// <summary>
        /// Holds data members that the data contract serializer received but that this class
        /// doesn't declare, so a read followed by a write keeps them. Serialize, Deserialize and
        /// Log ignore it.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        #region Device Properties

        [DataMember]
        public long UnitId { get; set; }
        [DataMember]
        public string Model { get; set; }
        /// <summary>
        /// For a device built from IDeviceInfo this starts as the same text as Model.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }
        [DataMember]
        public ushort DeviceType { get; set; }
        [DataMember]
        public ushort ManufacturerID { get; set; }
        [DataMember]
        public PairingStatus PairingStatus { get; set; }
        [DataMember]
        public string SoftwarePartNumber { get; set; }
        [DataMember]
        public string SoftwareVersion { get; set; }
        /// <summary>
        /// Where the device is mounted while it is attached; null otherwise.
        /// </summary>
        [DataMember]
        public DeviceMountPoint MountPoint { get; set; }
        /// <summary>
        /// Taken from MountPoint when a device is built from IDeviceInfo. It is persisted, so it
        /// stays known after MountPoint is gone.
        /// </summary>
        [DataMember]
        public DeviceMountPoint.StorageType DeviceStorageType { get; set; }
        [DataMember]
        public bool RequiresExplicitFileDelete { get; set; }
        [DataMember]
        public bool IsSetupIncomplete { get; set; }
        [DataMember]
        public string ActiveLanguage { get; set; }
        [DataMember]
        public List<string> ActiveVoices { get; set; }
        [DataMember]
        public List<string> SupportedDeviceLanguages { get; set; }
        /// <summary>
        /// No constructor fills this from a device, and Deserialize doesn't read it, so after
        /// Deserialize it keeps whatever the record held before.
        /// </summary>
        [DataMember]
        public List<OEMVolume> OEMVolumes { get; set; }
        [DataMember]
        public List<CoreDeviceUpdateFileDto> UpdateFiles { get; set; }
        [DataMember]
        public List<CoreDeviceDataTypeDto> DataTypes { get; set; }
        /// <summary>
        /// Null in a new record. The copy constructor gives the copy the same object as its source.
        /// </summary>
        [DataMember]
        public IqCollection IqCollection { get; set; }
        [DataMember]
        public int MaxIqApps { get; set; }
        [DataMember]
        public long MaxIqAppsBytes { get; set; }
        /// <summary>
        /// False for a device found only by its identity, which the service cannot update.
        /// </summary>
        [DataMember]
        public bool IsSupported { get; set; }

        #endregion

        #region Server Details

        [DataMember]
        public string SerialNumber { get; set; }
        [DataMember]
        public string GraphicPath { get; set; }
        [DataMember]
        public CoreExpansionSlotType ExpansionSlotType { get; set; }
        [DataMember]
        public CoreMarketSegment MarketSegment { get; set; }
        [DataMember]
        public CoreMapStorageLocation MapStorageLocation { get; set; }
        [DataMember]
        public string SupportPageUrl { get; set; }
        [DataMember]
        public List<CoreDeviceManualDto> Manuals { get; set; }

        #endregion

        #region User Settings

        [DataMember]
        public List<string> LanguagePacks { get; set; }
        [DataMember]
        public List<string> RejectedMaps { get; set; }
        [DataMember]
        public bool IsUpdateAutoStartEnabled { get; set; }
        /// <summary>
        /// Null until the user has answered.
        /// </summary>
        [DataMember]
        public bool? CanSendUsageData { get; set; }
        [DataMember]
        public bool ShouldAlwaysBackup { get; set; }
        [DataMember]
        public bool HasSeenActivityTrackerError { get; set; }
        /// <summary>
        /// KB per second measured on earlier transfers to the device; 0 when unknown.
        /// </summary>
        [DataMember]
        public double HistoricalTransferRate { get; set; }
        [DataMember]
        public bool ShouldAutoSync { get; set; }
        [DataMember]
        public bool ShouldAutoInstallSoftware { get; set; }

        #endregion

        #region Account State

        [DataMember]
        public CoreDeviceRegistrationState RegistrationState { get; set; }
        /// <summary>
        /// Never null after any constructor or after Deserialize, because each of them falls back
        /// to an empty profile.
        /// </summary>
        [DataMember]
        public CoreSocialProfileDto SocialProfile { get; set; }
        [DataMember]
        public bool IsHybrid { get; set; }
        /// <summary>
        /// Null until the online account has been asked.
        /// </summary>
        [DataMember]
        public bool? IsSupportedByConnect { get; set; }
        [DataMember]
        public bool NeedsNewOAuthData { get; set; }
        [DataMember]
        public bool NeedsReAuthentication { get; set; }

        #endregion

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        #region Constructors

        /// <summary>
        /// Strings and lists start empty, so callers can read them without null checks. The only
        /// nulls are MountPoint, IqCollection and the two unanswered bool? members. IsSupported,
        /// IsUpdateAutoStartEnabled and ShouldAutoSync start true.
        /// </summary>
        public CoreDeviceDto()
        {
            UnitId = 0;
            Model = string.Empty;
            FriendlyName = string.Empty;
            DeviceType = 0;
            ManufacturerID = 0;
            PairingStatus = PairingStatus.PairingNotNeeded;
            SoftwarePartNumber = string.Empty;
            SoftwareVersion = string.Empty;
            MountPoint = null;
            DeviceStorageType = default(DeviceMountPoint.StorageType);
            RequiresExplicitFileDelete = false;
            IsSetupIncomplete = false;
            ActiveLanguage = string.Empty;
            ActiveVoices = new List<string>();
            SupportedDeviceLanguages = new List<string>();
            OEMVolumes = new List<OEMVolume>();
            UpdateFiles = new List<CoreDeviceUpdateFileDto>();
            DataTypes = new List<CoreDeviceDataTypeDto>();
            IqCollection = null;
            MaxIqApps = 0;
            MaxIqAppsBytes = 0;
            IsSupported = true;

            SerialNumber = string.Empty;
            GraphicPath = string.Empty;
            ExpansionSlotType = CoreExpansionSlotType.Unspecified;
            MarketSegment = CoreMarketSegment.Unspecified;
            MapStorageLocation = CoreMapStorageLocation.Unspecified;
            SupportPageUrl = string.Empty;
            Manuals = new List<CoreDeviceManualDto>();

            LanguagePacks = new List<string>();
            RejectedMaps = new List<string>();
            IsUpdateAutoStartEnabled = true;
            CanSendUsageData = null;
            ShouldAlwaysBackup = false;
            HasSeenActivityTrackerError = false;
            HistoricalTransferRate = 0;
            ShouldAutoSync = true;
            ShouldAutoInstallSoftware = false;

            RegistrationState = CoreDeviceRegistrationState.Unknown;
            SocialProfile = new CoreSocialProfileDto();
            IsHybrid = false;
            IsSupportedByConnect = null;
            NeedsNewOAuthData = false;
            NeedsReAuthentication = false;
        }

        /// <summary>
        /// Copies every member; the lists are new lists, so the copy can be changed on its own.
        /// </summary>
        public CoreDeviceDto(CoreDeviceDto other)
        {
            // other must not be null, because reading its first member would throw a
            // NullReferenceException.
            UnitId = other.UnitId;
            Model = other.Model;
            FriendlyName = other.FriendlyName;
            DeviceType = other.DeviceType;
            ManufacturerID = other.ManufacturerID;
            PairingStatus = other.PairingStatus;
            SoftwarePartNumber = other.SoftwarePartNumber;
            SoftwareVersion = other.SoftwareVersion;
            // MountPoint and IqCollection are assigned, so the source and the copy refer to the
            // same objects.
            MountPoint = other.MountPoint;
            DeviceStorageType = other.DeviceStorageType;
            RequiresExplicitFileDelete = other.RequiresExplicitFileDelete;
            IsSetupIncomplete = other.IsSetupIncomplete;
            ActiveLanguage = other.ActiveLanguage;
            // CopyList makes a new list that holds the same elements, so adding to or removing
            // from the copy's list leaves the source's list unchanged.
            ActiveVoices = CopyList(other.ActiveVoices);
            SupportedDeviceLanguages = CopyList(other.SupportedDeviceLanguages);
            OEMVolumes = CopyList(other.OEMVolumes);
            // Update files, data types and manuals are rebuilt one element at a time through their
            // copy constructors. A null source list becomes an empty list.
            UpdateFiles = other.UpdateFiles == null ? new List<CoreDeviceUpdateFileDto>() : other.UpdateFiles.Select(x => new CoreDeviceUpdateFileDto(x)).ToList();
            DataTypes = other.DataTypes == null ? new List<CoreDeviceDataTypeDto>() : other.DataTypes.Select(x => new CoreDeviceDataTypeDto(x)).ToList();
            IqCollection = other.IqCollection;
            MaxIqApps = other.MaxIqApps;
            MaxIqAppsBytes = other.MaxIqAppsBytes;
            IsSupported = other.IsSupported;

            SerialNumber = other.SerialNumber;
            GraphicPath = other.GraphicPath;
            ExpansionSlotType = other.ExpansionSlotType;
            MarketSegment = other.MarketSegment;
            MapStorageLocation = other.MapStorageLocation;
            SupportPageUrl = other.SupportPageUrl;
            Manuals = other.Manuals == null ? new List<CoreDeviceManualDto>() : other.Manuals.Select(x => new CoreDeviceManualDto(x)).ToList();

            LanguagePacks = CopyList(other.LanguagePacks);
            RejectedMaps = CopyList(other.RejectedMaps);
            IsUpdateAutoStartEnabled = other.IsUpdateAutoStartEnabled;
            CanSendUsageData = other.CanSendUsageData;
            ShouldAlwaysBackup = other.ShouldAlwaysBackup;
            HasSeenActivityTrackerError = other.HasSeenActivityTrackerError;
            HistoricalTransferRate = other.HistoricalTransferRate;
            ShouldAutoSync = other.ShouldAutoSync;
            ShouldAutoInstallSoftware = other.ShouldAutoInstallSoftware;

            RegistrationState = other.RegistrationState;
            // The profile is rebuilt from its four members, so a member later added to
            // CoreSocialProfileDto is not copied unless it is listed here. A null source profile
            // becomes an empty profile.
            SocialProfile = other.SocialProfile == null ? new CoreSocialProfileDto() : new CoreSocialProfileDto
            {
                DisplayName = other.SocialProfile.DisplayName,
                FullName = other.SocialProfile.FullName,
                ImagePath = other.SocialProfile.ImagePath,
                Location = other.SocialProfile.Location
            };
            IsHybrid = other.IsHybrid;
            IsSupportedByConnect = other.IsSupportedByConnect;
            NeedsNewOAuthData = other.NeedsNewOAuthData;
            NeedsReAuthentication = other.NeedsReAuthentication;
        }

        /// <summary>
        /// A device known by its identity and mount point. It is supported when it is a full
        /// IDevice; its data types and files are not copied here.
        /// </summary>
        public CoreDeviceDto(IDeviceInfo deviceInfo) : this()
        {
            // Only identity, pairing and mount point come from deviceInfo. Software, files, data
            // types, server details and user settings keep the defaults set by this().
            UnitId = deviceInfo.UnitID;
            // A null model becomes empty, and FriendlyName takes that same text, so a device whose
            // Model is null ends up with two empty strings.
            Model = deviceInfo.Model ?? string.Empty;
            FriendlyName = Model;
            DeviceType = deviceInfo.DeviceType;
            ManufacturerID = deviceInfo.ManufacturerID;
            PairingStatus = deviceInfo.PairingStatus;
            MountPoint = deviceInfo.MountPoint;
            // Without a mount point, DeviceStorageType stays at its default value.
            if (MountPoint != null)
            {
                DeviceStorageType = MountPoint.DeviceStorageType;
            }
            // This is a runtime type test. An IDeviceInfo that also implements IDevice gives true,
            // and any other gives false.
            IsSupported = deviceInfo is IDevice;
        }

        /// <summary>
        /// Returns a new list with the same elements, or an empty list for null. For example, [en,
        /// de] gives a separate [en, de], and null gives [].
        /// </summary>
        private static List<T> CopyList<T>(List<T> list)
        {
            return list == null ? new List<T>() : new List<T>(list);
        }

        #endregion

        #region IGSerializable

        /// <summary>
        /// Element names come from nameof, so renaming a property renames its XML element. XML
        /// saved under the old name then reads back as the default. Derived types may override this
        /// method to write more members.
        /// </summary>
        public virtual XElement Serialize(string elementName)
        {
            return new XElement(elementName)
                .AddElement(nameof(UnitId), UnitId)
                .AddElement(nameof(Model), Model)
                .AddElement(nameof(FriendlyName), FriendlyName)
                .AddElement(nameof(DeviceType), DeviceType)
                .AddElement(nameof(ManufacturerID), ManufacturerID)
                .AddElement(nameof(PairingStatus), PairingStatus)
                .AddElement(nameof(SoftwarePartNumber), SoftwarePartNumber)
                .AddElement(nameof(SoftwareVersion), SoftwareVersion)
                .AddElement(nameof(DeviceStorageType), DeviceStorageType)
                .AddElement(nameof(RequiresExplicitFileDelete), RequiresExplicitFileDelete)
                .AddElement(nameof(IsSetupIncomplete), IsSetupIncomplete)
                .AddElement(nameof(ActiveLanguage), ActiveLanguage)
                .AddList(nameof(ActiveVoices), ActiveVoices)
                .AddList(nameof(SupportedDeviceLanguages), SupportedDeviceLanguages)
                .AddList(nameof(UpdateFiles), UpdateFiles)
                .AddList(nameof(DataTypes), DataTypes)
                .AddElement(nameof(MaxIqApps), MaxIqApps)
                .AddElement(nameof(MaxIqAppsBytes), MaxIqAppsBytes)
                .AddElement(nameof(IsSupported), IsSupported)
                .AddElement(nameof(SerialNumber), SerialNumber)
                .AddElement(nameof(GraphicPath), GraphicPath)
                .AddElement(nameof(ExpansionSlotType), ExpansionSlotType)
                .AddElement(nameof(MarketSegment), MarketSegment)
                .AddElement(nameof(MapStorageLocation), MapStorageLocation)
                .AddElement(nameof(SupportPageUrl), SupportPageUrl)
                .AddList(nameof(Manuals), Manuals)
                .AddList(nameof(LanguagePacks), LanguagePacks)
                .AddList(nameof(RejectedMaps), RejectedMaps)
                .AddElement(nameof(IsUpdateAutoStartEnabled), IsUpdateAutoStartEnabled)
                .AddElement(nameof(CanSendUsageData), CanSendUsageData)
                .AddElement(nameof(ShouldAlwaysBackup), ShouldAlwaysBackup)
                .AddElement(nameof(HasSeenActivityTrackerError), HasSeenActivityTrackerError)
                .AddElement(nameof(HistoricalTransferRate), HistoricalTransferRate)
                .AddElement(nameof(ShouldAutoSync), ShouldAutoSync)
                .AddElement(nameof(ShouldAutoInstallSoftware), ShouldAutoInstallSoftware)
                .AddElement(nameof(RegistrationState), RegistrationState)
                .AddElement(nameof(SocialProfile), SocialProfile)
                .AddElement(nameof(IsHybrid), IsHybrid)
                .AddElement(nameof(IsSupportedByConnect), IsSupportedByConnect)
                .AddElement(nameof(NeedsNewOAuthData), NeedsNewOAuthData)
                .AddElement(nameof(NeedsReAuthentication), NeedsReAuthentication);
        }

        /// <summary>
        /// A missing element gives the same value as a new DTO.
        /// </summary>
        public virtual void Deserialize(XElement xml)
        {
            // Each member that Serialize writes is read back here by the same name. MountPoint,
            // OEMVolumes, IqCollection and ExtensionData are not touched, so they keep the values
            // the record had before the call.
            UnitId = xml.ParseElementAnyNS<long>(nameof(UnitId));
            Model = xml.ParseElementAnyNS(nameof(Model), string.Empty);
            FriendlyName = xml.ParseElementAnyNS(nameof(FriendlyName), string.Empty);
            DeviceType = xml.ParseElementAnyNS<ushort>(nameof(DeviceType));
            ManufacturerID = xml.ParseElementAnyNS<ushort>(nameof(ManufacturerID));
            PairingStatus = xml.ParseElementAnyNS(nameof(PairingStatus), PairingStatus.PairingNotNeeded);
            SoftwarePartNumber = xml.ParseElementAnyNS(nameof(SoftwarePartNumber), string.Empty);
            SoftwareVersion = xml.ParseElementAnyNS(nameof(SoftwareVersion), string.Empty);
            DeviceStorageType = xml.ParseElementAnyNS<DeviceMountPoint.StorageType>(nameof(DeviceStorageType));
            RequiresExplicitFileDelete = xml.ParseElementAnyNS<bool>(nameof(RequiresExplicitFileDelete));
            IsSetupIncomplete = xml.ParseElementAnyNS<bool>(nameof(IsSetupIncomplete));
            ActiveLanguage = xml.ParseElementAnyNS(nameof(ActiveLanguage), string.Empty);
            ActiveVoices = xml.ParseListAnyNS<string>(nameof(ActiveVoices), new List<string>());
            SupportedDeviceLanguages = xml.ParseListAnyNS<string>(nameof(SupportedDeviceLanguages), new List<string>());
            UpdateFiles = xml.ParseListAnyNS<CoreDeviceUpdateFileDto>(nameof(UpdateFiles), new List<CoreDeviceUpdateFileDto>());
            DataTypes = xml.ParseListAnyNS<CoreDeviceDataTypeDto>(nameof(DataTypes), new List<CoreDeviceDataTypeDto>());
            MaxIqApps = xml.ParseElementAnyNS<int>(nameof(MaxIqApps));
            MaxIqAppsBytes = xml.ParseElementAnyNS<long>(nameof(MaxIqAppsBytes));
            // IsSupported, IsUpdateAutoStartEnabled and ShouldAutoSync pass true as their fallback
            // to match the constructor, so a missing element reads as true for them.
            IsSupported = xml.ParseElementAnyNS(nameof(IsSupported), true);
            SerialNumber = xml.ParseElementAnyNS(nameof(SerialNumber), string.Empty);
            GraphicPath = xml.ParseElementAnyNS(nameof(GraphicPath), string.Empty);
            ExpansionSlotType = xml.ParseElementAnyNS<CoreExpansionSlotType>(nameof(ExpansionSlotType));
            MarketSegment = xml.ParseElementAnyNS<CoreMarketSegment>(nameof(MarketSegment));
            MapStorageLocation = xml.ParseElementAnyNS<CoreMapStorageLocation>(nameof(MapStorageLocation));
            SupportPageUrl = xml.ParseElementAnyNS(nameof(SupportPageUrl), string.Empty);
            Manuals = xml.ParseListAnyNS<CoreDeviceManualDto>(nameof(Manuals), new List<CoreDeviceManualDto>());
            LanguagePacks = xml.ParseListAnyNS<string>(nameof(LanguagePacks), new List<string>());
            RejectedMaps = xml.ParseListAnyNS<string>(nameof(RejectedMaps), new List<string>());
            IsUpdateAutoStartEnabled = xml.ParseElementAnyNS(nameof(IsUpdateAutoStartEnabled), true);
            CanSendUsageData = xml.ParseElementAnyNS<bool?>(nameof(CanSendUsageData));
            ShouldAlwaysBackup = xml.ParseElementAnyNS<bool>(nameof(ShouldAlwaysBackup));
            HasSeenActivityTrackerError = xml.ParseElementAnyNS<bool>(nameof(HasSeenActivityTrackerError));
            HistoricalTransferRate = xml.ParseElementAnyNS<double>(nameof(HistoricalTransferRate));
            ShouldAutoSync = xml.ParseElementAnyNS(nameof(ShouldAutoSync), true);
            ShouldAutoInstallSoftware = xml.ParseElementAnyNS<bool>(nameof(ShouldAutoInstallSoftware));
            RegistrationState = xml.ParseElementAnyNS<CoreDeviceRegistrationState>(nameof(RegistrationState));
            // Falls back to an empty profile when the parse gives null, so Deserialize never
            // leaves SocialProfile null.
            SocialProfile = xml.ParseElementAnyNS<CoreSocialProfileDto>(nameof(SocialProfile)) ?? new CoreSocialProfileDto();
            IsHybrid = xml.ParseElementAnyNS<bool>(nameof(IsHybrid));
            IsSupportedByConnect = xml.ParseElementAnyNS<bool?>(nameof(IsSupportedByConnect));
            NeedsNewOAuthData = xml.ParseElementAnyNS<bool>(nameof(NeedsNewOAuthData));
            NeedsReAuthentication = xml.ParseElementAnyNS<bool>(nameof(NeedsReAuthentication));
        }

        #endregion

        #region IGLoggable

        /// <summary>
        /// Writes only part of the record. ActiveLanguage, the voice and language lists,
        /// OEMVolumes, the manuals, the social profile and several flags are left out, so a member
        /// only appears in the log once a line is added here. MountPoint is logged even though it
        /// is not persisted.
        /// </summary>
        public virtual void Log(GLogWriter writer)
        {
            writer.Log(UnitId, nameof(UnitId));
            writer.Log(Model, nameof(Model));
            writer.Log(FriendlyName, nameof(FriendlyName));
            writer.Log(DeviceType, nameof(DeviceType));
            writer.Log(ManufacturerID, nameof(ManufacturerID));
            writer.Log(PairingStatus, nameof(PairingStatus));
            writer.Log(SoftwarePartNumber, nameof(SoftwarePartNumber));
            writer.Log(SoftwareVersion, nameof(SoftwareVersion));
            writer.Log(MountPoint, nameof(MountPoint));
            writer.Log(DeviceStorageType, nameof(DeviceStorageType));
            writer.Log(IsSupported, nameof(IsSupported));
            writer.Log(SerialNumber, nameof(SerialNumber));
            writer.Log(MarketSegment, nameof(MarketSegment));
            writer.Log(RegistrationState, nameof(RegistrationState));
            writer.Log(UpdateFiles, nameof(UpdateFiles));
            writer.Log(DataTypes, nameof(DataTypes));
            writer.Log(LanguagePacks, nameof(LanguagePacks));
            writer.Log(RejectedMaps, nameof(RejectedMaps));
            writer.Log(IsUpdateAutoStartEnabled, nameof(IsUpdateAutoStartEnabled));
            writer.Log(CanSendUsageData, nameof(CanSendUsageData));
            writer.Log(ShouldAutoSync, nameof(ShouldAutoSync));
            writer.Log(ShouldAutoInstallSoftware, nameof(ShouldAutoInstallSoftware));
            writer.Log(IsHybrid, nameof(IsHybrid));
            writer.Log(IsSupportedByConnect, nameof(IsSupportedByConnect));
            writer.Log(NeedsNewOAuthData, nameof(NeedsNewOAuthData));
            writer.Log(NeedsReAuthentication, nameof(NeedsReAuthentication));
        }

        #endregion
    }
}
