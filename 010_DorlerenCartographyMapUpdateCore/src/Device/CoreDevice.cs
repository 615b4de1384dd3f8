/*
 * Extends the device data-transfer object with per-device check timestamps, check intervals and
 * map auto-check settings, and adds them to the base class's XML serialization and logging. A
 * device is built from a plain DTO, another CoreDevice, an IDeviceInfo, or a connected IDevice;
 * the IDevice path copies hardware-reported fields through UpdateInfoFromIDevice. The device XML
 * text is cached in a field and mirrored to a per-unit file under app data: the getter reads the
 * file lazily and the setter writes through to it. OnForget removes the per-unit files and sync
 * directory and clears the stored pass key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Device
{
    public class CoreDevice : CoreDeviceDto, IGSerializable, IGLoggable
    {
        /// <summary>
        /// Cache behind DorlerenDeviceXmlText. Null and empty are both treated as "not loaded", so
        /// after a failed read or an empty file the getter goes back to disk on every access.
        /// </summary>
        private string m_dorlerenDeviceXmlText;

        #region Computed Properties

        /// <summary>
        /// Compared with string.Equals, which is ordinal and case-sensitive, so only an exact
        /// "UnicodeMaps" name matches.
        /// </summary>
        private static string UnicodeMapsDataType => "UnicodeMaps";

        /// <summary>
        /// Used by the parameterless, DTO and IDevice constructors, and by Deserialize when the
        /// element is absent.
        /// </summary>
        private static TimeSpan DefaultSoftwareUpdateCheckInterval => TimeSpan.FromDays(14);

        private static TimeSpan DefaultMapUpdateCheckInterval => TimeSpan.FromDays(7);

        #endregion

        #region Serialized Properties

        /// <summary>
        /// Zero after the parameterless and DTO constructors; overwritten with the device's
        /// FirstFix whenever UpdateInfoFromIDevice runs.
        /// </summary>
        public long FirstFixTime { get; set; }

        public DateTime LastExtendedDetailCheckTime { get; set; }

        public DateTime LastSoftwareUpdateCheckTime { get; set; }

        public DateTime LastMapUpdateCheckTime { get; set; }

        public DateTime LastSyncTime { get; set; }

        public TimeSpan SoftwareUpdateCheckInterval { get; set; }

        public TimeSpan MapUpdateCheckInterval { get; set; }

        /// <summary>
        /// Set only together with the auto-check flag and interval in
        /// SetMapUpdateAutoCheckSettings.
        /// </summary>
        public DateTime DisableMapUpdateChecksUntil { get; set; }

        public bool IsMapUpdateAutoCheckEnabled { get; set; }

        #endregion

        #region Data Transfer Object Properties

        /// <summary>
        /// Built from UpdateFiles on every access, so it returns a new list each time and changes
        /// to it do not reach UpdateFiles. Duplicate part numbers are kept, and an empty
        /// UpdateFiles gives an empty list.
        /// </summary>
        public List<string> InstalledPartNumbers => UpdateFiles.Select(x => x.PartNumber).ToList();

        /// <summary>
        /// True when any data type has that exact name; an empty DataTypes list gives false.
        /// </summary>
        public bool SupportsUnicode => DataTypes.Any(x => x.Name.Equals(UnicodeMapsDataType));

        public string DorlerenDeviceXmlText
        {
            get
            {
                // Reads the file only on first use, or again while the cached value is still
                // empty.
                if (string.IsNullOrEmpty(m_dorlerenDeviceXmlText))
                {
                    var gdxmlPath = DorlerenDeviceXmlPath;
                    try
                    {
                        // A missing file or an access error throws here and is handled below
                        // rather than propagating to the caller.
                        m_dorlerenDeviceXmlText = File.ReadAllText(gdxmlPath);
                    }
                    catch (Exception e)
                    {
                        GLog.Error("Failed to read GDXML for {0} from {1}", UnitId, gdxmlPath);
                        GLog.Error(e);
                        // Returns an empty string instead of null on failure, so callers always
                        // get a string; the next get retries the read.
                        m_dorlerenDeviceXmlText = string.Empty;
                    }
                }

                return m_dorlerenDeviceXmlText;
            }

            set
            {
                // The cache is updated before the write, so the new text stays in memory even when
                // writing the file fails.
                m_dorlerenDeviceXmlText = value;

                var gdxmlPath = DorlerenDeviceXmlPath;
                try
                {
                    // Runs before the write so that the target location exists for a unit seen for
                    // the first time.
                    GDirectory.EnsureExists(PathType.File, gdxmlPath);
                    File.WriteAllText(gdxmlPath, value);
                }
                catch (Exception e)
                {
                    GLog.Error("Failed to write GDXML for {0} to {1}", UnitId, gdxmlPath);
                    GLog.Error(e);
                }
            }
        }

        #endregion

        #region Path Properties

        /// <summary>
        /// One XML file per unit under the app-data "GDXML" folder; for example, UnitId 3912345678
        /// maps to GDXML/3912345678.xml.
        /// </summary>
        private string DorlerenDeviceXmlPath
        {
            get
            {
                var deviceXmlPath = 
                    GPath.MakeAppDataPath("GDXML");

                var deviceXmlName = 
                    $"{UnitId}.xml";

                return 
                    GPath.SafeCombine(deviceXmlPath, deviceXmlName);
            }
        }

        /// <summary>
        /// OnForget deletes this entry with a File.Exists check, so it is handled as a single file
        /// named after the unit id, not as a folder.
        /// </summary>
        private string DorlerenDeviceOAuthPath
        {
            get
            {
                var oauthPath = 
                    GPath.MakeAppDataPath("SSO");

                return GPath.SafeCombine(oauthPath, UnitId.ToString());
            }
        }

        /// <summary>
        /// Per-unit directory under program data; OnForget deletes it recursively as a directory.
        /// </summary>
        internal string SyncPath
        {
            get
            {
                var syncPath = 
                    GPath.MakeProgramDataPath("Sync");

                return GPath.SafeCombine(syncPath, UnitId.ToString());
            }
        }

        /// <summary>
        /// Named "&lt;Model&gt;-&lt;UnitId&gt;" under the program-data "DorlerenConnect" folder;
        /// for example, Model "Edge 530" and UnitId 3912345678 give "Edge 530-3912345678". UnitId
        /// is formatted with the invariant culture so the name does not vary by locale.
        /// </summary>
        internal string SyncArchivePath
        {
            get
            {
                // A null Model gives an empty builder, so the name then starts with "-".
                var archiveName =
                    new StringBuilder(Model);

                archiveName.Append("-");
                archiveName.Append(
                    UnitId.ToString(CultureInfo.InvariantCulture));

                return
                    GPath.SafeCombine(
                        GPath.ProgramDataPath,
                        "DorlerenConnect",
                        archiveName.ToString());
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The base DTO is default-constructed, and every field this class adds is set to its
        /// default.
        /// </summary>
        public CoreDevice()
        {
            FirstFixTime                  = 0;
            LastExtendedDetailCheckTime   = DateTime.MinValue;
            LastSoftwareUpdateCheckTime   = DateTime.MinValue;
            LastMapUpdateCheckTime        = DateTime.MinValue;
            LastSyncTime                  = DateTime.MinValue;
            SoftwareUpdateCheckInterval   = DefaultSoftwareUpdateCheckInterval;
            MapUpdateCheckInterval        = DefaultMapUpdateCheckInterval;
            DisableMapUpdateChecksUntil   = DateTime.MinValue;
            IsMapUpdateAutoCheckEnabled   = true;
        }

        /// <summary>
        /// Copies the DTO's own fields through the base constructor, but resets the fields this
        /// class adds, because a plain DTO carries none of them.
        /// </summary>
        public CoreDevice(CoreDeviceDto other) : base(other)
        {
            FirstFixTime                  = 0;
            LastExtendedDetailCheckTime   = DateTime.MinValue;
            LastSoftwareUpdateCheckTime   = DateTime.MinValue;
            LastMapUpdateCheckTime        = DateTime.MinValue;
            LastSyncTime                  = DateTime.MinValue;
            SoftwareUpdateCheckInterval   = DefaultSoftwareUpdateCheckInterval;
            MapUpdateCheckInterval        = DefaultMapUpdateCheckInterval;
            DisableMapUpdateChecksUntil   = DateTime.MinValue;
            IsMapUpdateAutoCheckEnabled   = true;
        }

        /// <summary>
        /// Copies all nine fields this class adds; the base constructor handles the DTO fields.
        /// </summary>
        public CoreDevice(CoreDevice other) : base(other)
        {
            FirstFixTime                  = other.FirstFixTime;
            LastExtendedDetailCheckTime   = other.LastExtendedDetailCheckTime;
            LastSoftwareUpdateCheckTime   = other.LastSoftwareUpdateCheckTime;
            LastMapUpdateCheckTime        = other.LastMapUpdateCheckTime;
            LastSyncTime                  = other.LastSyncTime;
            SoftwareUpdateCheckInterval   = other.SoftwareUpdateCheckInterval;
            MapUpdateCheckInterval        = other.MapUpdateCheckInterval;
            DisableMapUpdateChecksUntil   = other.DisableMapUpdateChecksUntil;
            IsMapUpdateAutoCheckEnabled   = other.IsMapUpdateAutoCheckEnabled;
        }

        /// <summary>
        /// Chains to this() for the defaults, then sets UnitId before the update, because
        /// UpdateInfoFromIDevice asserts that the two ids match.
        /// </summary>
        public CoreDevice(IDevice device) : this()
        {
            UnitId = device.UnitID;
            UpdateInfoFromIDevice(device);
        }

        /// <summary>
        /// This constructor does not assign the added fields, so they keep their CLR defaults: zero
        /// TimeSpan intervals instead of 14 and 7 days, and IsMapUpdateAutoCheckEnabled false
        /// instead of true.
        /// </summary>
        public CoreDevice(IDeviceInfo deviceInfo) : base(deviceInfo)
        {

        }

        #endregion

        #region Serialization

        /// <summary>
        /// Element names come from nameof, so renaming one of these properties changes the XML
        /// element name and older saved records would then not match it.
        /// </summary>
        public override XElement Serialize(string elementName)
        {
            var result = 
                base.Serialize(elementName);

            result.AddElement(nameof(FirstFixTime),                  FirstFixTime);
            result.AddElement(nameof(LastExtendedDetailCheckTime),   LastExtendedDetailCheckTime);
            result.AddElement(nameof(LastSoftwareUpdateCheckTime),   LastSoftwareUpdateCheckTime);
            result.AddElement(nameof(LastMapUpdateCheckTime),        LastMapUpdateCheckTime);
            result.AddElement(nameof(LastSyncTime),                  LastSyncTime);
            result.AddElement(nameof(SoftwareUpdateCheckInterval),   SoftwareUpdateCheckInterval);
            result.AddElement(nameof(MapUpdateCheckInterval),        MapUpdateCheckInterval);
            result.AddElement(nameof(DisableMapUpdateChecksUntil),   DisableMapUpdateChecksUntil);
            result.AddElement(nameof(IsMapUpdateAutoCheckEnabled),   IsMapUpdateAutoCheckEnabled);

            return 
                result;
        }

        /// <summary>
        /// The base is read first, then each added field is read by element name in any namespace.
        /// </summary>
        public override void Deserialize(XElement xml)
        {
            base.Deserialize(xml);

            FirstFixTime                  = xml.ParseElementAnyNS<long>(nameof(FirstFixTime));
            LastExtendedDetailCheckTime   = xml.ParseElementAnyNS<DateTime>(nameof(LastExtendedDetailCheckTime));
            LastSoftwareUpdateCheckTime   = xml.ParseElementAnyNS<DateTime>(nameof(LastSoftwareUpdateCheckTime));
            LastMapUpdateCheckTime        = xml.ParseElementAnyNS<DateTime>(nameof(LastMapUpdateCheckTime));
            LastSyncTime                  = xml.ParseElementAnyNS<DateTime>(nameof(LastSyncTime));
            // When these elements are missing, the intervals fall back to 14 and 7 days, matching
            // the constructors.
            SoftwareUpdateCheckInterval   = xml.ParseElementAnyNS(nameof(SoftwareUpdateCheckInterval), DefaultSoftwareUpdateCheckInterval);
            MapUpdateCheckInterval        = xml.ParseElementAnyNS(nameof(MapUpdateCheckInterval), DefaultMapUpdateCheckInterval);
            DisableMapUpdateChecksUntil   = xml.ParseElementAnyNS<DateTime>(nameof(DisableMapUpdateChecksUntil));
            // Like the constructors, which enable auto-check, an older record without the element
            // falls back to true here.
            IsMapUpdateAutoCheckEnabled   = xml.ParseElementAnyNS(nameof(IsMapUpdateAutoCheckEnabled), true);
        }

        /// <summary>
        /// After the persisted fields, also logs the computed SupportsUnicode value and the XML
        /// file path under the label "DeviceXmlPath".
        /// </summary>
        public override void Log(GLogWriter writer)
        {
            base.Log(writer);
            writer.Log(FirstFixTime                  , nameof(FirstFixTime));
            writer.Log(LastExtendedDetailCheckTime   , nameof(LastExtendedDetailCheckTime));
            writer.Log(LastSoftwareUpdateCheckTime   , nameof(LastSoftwareUpdateCheckTime));
            writer.Log(LastMapUpdateCheckTime        , nameof(LastMapUpdateCheckTime));
            writer.Log(LastSyncTime                  , nameof(LastSyncTime));
            writer.Log(SoftwareUpdateCheckInterval   , nameof(SoftwareUpdateCheckInterval));
            writer.Log(MapUpdateCheckInterval        , nameof(MapUpdateCheckInterval));
            writer.Log(DisableMapUpdateChecksUntil   , nameof(DisableMapUpdateChecksUntil));
            writer.Log(IsMapUpdateAutoCheckEnabled   , nameof(IsMapUpdateAutoCheckEnabled));
            writer.Log(SupportsUnicode, nameof(SupportsUnicode));
            writer.Log(DorlerenDeviceXmlPath, "DeviceXmlPath");
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The three incoming values are logged at debug level before they replace the current
        /// settings.
        /// </summary>
        internal void SetMapUpdateAutoCheckSettings(bool isMapUpdateAutoCheckEnabled, DateTime disableMapUpdateChecksUntil, TimeSpan mapUpdateCheckInterval)
        {
            using (var l = new GLogScope(GLogLevel.Debug, null))
            {
                l.Log(isMapUpdateAutoCheckEnabled, nameof(isMapUpdateAutoCheckEnabled));
                l.Log(disableMapUpdateChecksUntil, nameof(disableMapUpdateChecksUntil));
                l.Log(mapUpdateCheckInterval, nameof(mapUpdateCheckInterval));

                IsMapUpdateAutoCheckEnabled = isMapUpdateAutoCheckEnabled;
                DisableMapUpdateChecksUntil = disableMapUpdateChecksUntil;
                MapUpdateCheckInterval      = mapUpdateCheckInterval;
            }
        }

        /// <summary>
        /// Overwrites the scalar fields from the device and rebuilds each list from scratch. A null
        /// source list leaves the matching list empty rather than keeping stale entries.
        /// </summary>
        internal void UpdateInfoFromIDevice(IDevice device)
        {
            GAssert.IsTrue(
                () => UnitId == device.UnitID,
                "DorlerenDevice's unit id does not match this device's unit id.");

            Model                      = device.Model;
            FirstFixTime               = device.FirstFix;
            SoftwarePartNumber         = device.FirmwarePartNumber;
            SoftwareVersion            = device.FirmwareVersion;
            MountPoint                 = device.MountPoint;
            // Goes through the property setter, so this assignment also writes the device XML file
            // to disk.
            DorlerenDeviceXmlText        = device.DeviceXml;
            DeviceType                 = device.DeviceType;
            ManufacturerID             = device.ManufacturerID;
            RequiresExplicitFileDelete = device.RequiresExplicitFileDelete;
            IsSetupIncomplete          = device.IsSetupIncomplete;
            PairingStatus              = device.PairingStatus;
            ActiveLanguage             = device.ActiveLanguage;
            MaxIqApps                  = device.MaxIqApps;
            MaxIqAppsBytes             = device.MaxIqAppsBytes;

            ActiveVoices.Clear();
            if (device.ActiveVoices != null)
            {
                ActiveVoices.AddRange(device.ActiveVoices);
            }

            UpdateFiles.Clear();
            if (device.UpdateFiles != null)
            {
                // The device reports update files as nested groups, which are flattened and
                // wrapped in DTOs; for example, groups of 2 and 3 files give 5 entries.
                UpdateFiles.AddRange(device.UpdateFiles.SelectMany(x => x).Select(x => new CoreDeviceUpdateFileDto(x)));
            }

            DataTypes.Clear();
            if (device.DataTypes != null)
            {
                DataTypes.AddRange(device.DataTypes.SelectMany(x => x).Select(x => new CoreDeviceDataTypeDto(x)));
            }

            OEMVolumes.Clear();
            if (device.OEMVolumes != null)
            {
                OEMVolumes.AddRange(device.OEMVolumes);
            }

            SupportedDeviceLanguages.Clear();
            if (device.SupportedDeviceLanguages != null)
            {
                SupportedDeviceLanguages.AddRange(device.SupportedDeviceLanguages);
            }

            // Must run after MountPoint is assigned above: the mount point's storage type wins,
            // and the device's own value is used only when MountPoint is null.
            DeviceStorageType          = MountPoint?.DeviceStorageType ?? device.DeviceStorageType;
        }

        /// <summary>
        /// Each value is logged at debug level before it is stored.
        /// </summary>
        internal void SetExtendedDetails(string serialNumber, string graphicPath, CoreExpansionSlotType expansionSlotType, CoreMarketSegment marketSegment, CoreMapStorageLocation mapStorageLocation, string supportPageUrl, string deviceModel)
        {
            using (var l = new GLogScope(GLogLevel.Debug, null))
            {
                l.Log(serialNumber, nameof(serialNumber));
                l.Log(graphicPath, nameof(graphicPath));
                l.Log(expansionSlotType, nameof(expansionSlotType));
                l.Log(marketSegment, nameof(marketSegment));
                l.Log(mapStorageLocation, nameof(mapStorageLocation));
                l.Log(supportPageUrl, nameof(supportPageUrl));
                l.Log(deviceModel, nameof(deviceModel));

                SerialNumber               = serialNumber;
                GraphicPath                = graphicPath;
                ExpansionSlotType          = expansionSlotType;
                MarketSegment              = marketSegment;
                MapStorageLocation         = mapStorageLocation;
                SupportPageUrl             = supportPageUrl;

                // ANT devices may only report 'Unknown ANT Device' in their device XML, so use the supplied model instead.
                if (string.IsNullOrWhiteSpace(Model) || Model == "Unknown ANT Device")
                {
                    // A non-blank model reported by the device is kept otherwise, even when
                    // deviceModel differs.
                    Model = deviceModel;
                }
            }
        }

        internal void SetManuals(List<CoreDeviceManualDto> manuals)
        {
            using (var l = new GLogScope(GLogLevel.Debug, null))
            {
                l.Log(manuals, nameof(manuals));
                // Replaces the whole Manuals list rather than merging into it.
                Manuals = manuals.CopyEach();
            }
        }

        #region Lifecycle Methods

        /// <summary>
        /// Each file is deleted only if it exists, and File.Exists returns false for a null path,
        /// so an unset GraphicPath or image path is skipped. The social profile image is checked
        /// only when a profile is present.
        /// </summary>
        internal void OnForget()
        {
            var path = DorlerenDeviceXmlPath;
            if (File.Exists(path)) { GFile.Delete(path); }

            path = GraphicPath;
            if (File.Exists(path)) { GFile.Delete(path); }

            path = DorlerenDeviceOAuthPath;
            if (File.Exists(path)) { GFile.Delete(path); }

            if (SocialProfile != null)
            {
                path = SocialProfile.ImagePath;
                if (File.Exists(path))
                {
                    GFile.Delete(path);
                }
            }

            path = SyncPath;
            if (Directory.Exists(path))
            {
                GDirectory.Delete(PathType.Directory, path);
            }

            AntPassKeys antPassKeys = new AntPassKeys();
            // The pass key is cleared under the unit id cast to uint.
            antPassKeys.ClearPassKey((uint)UnitId);
        }

        #endregion

        #endregion
    }
}
