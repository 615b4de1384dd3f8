using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    /// Process object that handles the configuration of all content being installed to device.
    /// Configures the content that will be installed to the device, any prerequisites that
    /// have to be met before the content can be, and allows for controlled marking of language
    /// packs to be removed post-install.
    /// </summary>
    public class MapInstallConfiguration : IMapInstallConfiguration, IMapInstallOptions
    {
        private readonly HashSet<MapInstallPrerequisite> m_prerequisites = new HashSet<MapInstallPrerequisite>();

        private long m_totalSizeOfLanguagePacks;
        private long m_sizeOfLargestLanguagePack;
        private readonly Dictionary<string, LanguagePack> m_languagePacks = new Dictionary<string, LanguagePack>();
        private List<CoreContentDto> m_installSDParts = new List<CoreContentDto>();
        private IEnumerable<CoreSoftwareUpdateDto> m_existingSoftware;
        private bool m_isPartNumberSwitched;

        /// <summary>
        /// Update ID for the type of maps being installed as defined by the CoreMapUpdateDto in
        /// the MapDataService.
        /// </summary>
        public CoreMapUpdateDto MapUpdate { get; private set; }

        /// <summary>
        /// The unit ID of the connected device for which the maps are configured.
        /// </summary>
        public long UnitID
        {
            get { return Device.UnitID; }
        }

        /// <summary>
        /// How much free space the device must have on an SD before maps can be installed.
        /// </summary>
        public long MinimumSDCardKB { get; private set; }

        /// <summary>
        /// How much free space the main device unit must have before maps can be installed.
        /// </summary>
        public long InternalExpectedKB
        {
            get { return Projection.InternalExpectedKB; }
        }

        /// <summary>
        /// How much free space the device must have when adding maps to a Zalnodor unit.
        /// </summary>
        public long ZalnodorSDCardKB
        {
            get { return Projection.ZalnodorSDCardKB; }
        }

        /// <summary>
        /// Class responsible for projecting potential device space consumption.
        /// </summary>
        public MapInstallProjection Projection { get; private set; }

        /// <summary>
        /// List of all prerequisites to meet before maps can be installed to the device.
        /// </summary>
        public ReadOnlyCollection<MapInstallPrerequisite> Prerequisites
        {
            // The set keeps each prerequisite only once. The returned list is a snapshot in no
            // guaranteed order.
            get { return m_prerequisites.ToList().AsReadOnly(); }
        }

        /// <summary>
        /// List of part numbers of what content should be installed to the SD. If there is a full dtlx,
        /// then it will only contain one part number.  If not, it will contain all of the supplemental maps
        /// that will fit on SD.
        /// Can be null.
        /// </summary>
        public IEnumerable<string> InstallSDParts
        {
            get { return m_installSDParts.AsReadOnly().Select(x => x.PartNumber); }
        }

        /// <summary>
        /// All of the language packs that either need to be installed or removed.
        /// </summary>
        public IEnumerable<LanguagePack> LanguagePacks
        {
            get { return m_languagePacks.Values; }
        }

        private IClientDevice Device { get; set; }
        private IDeviceIO DeviceIO { get; set; }
        private string PartNumber { get; set; }

        /// <summary>
        /// The constructor is private so that every instance comes through here and has its
        /// projection and prerequisites worked out exactly once, before any caller reads them.
        /// </summary>
        public static MapInstallConfiguration CreateConfiguration(CoreMapUpdateDto mapUpdate, string partNumber, IEnumerable<CoreSoftwareUpdateDto> existingSoftware, IClientDevice device, IDeviceIO deviceIO, bool switchPartNumber)
        {
            var config = new MapInstallConfiguration(mapUpdate, partNumber, existingSoftware, device, deviceIO, switchPartNumber);
            config.Initialize();
            return config;
        }

        private MapInstallConfiguration(CoreMapUpdateDto mapUpdate, string partNumber, IEnumerable<CoreSoftwareUpdateDto> existingSoftware, IClientDevice device, IDeviceIO deviceIO, bool switchPartNumber)
        {
            GAssert.ArgumentIsNotNull(() => mapUpdate);
            GAssert.ArgumentIsNotNull(() => device);
            GAssert.ArgumentIsNotNull(() => deviceIO);

            // Both the SD checks and the check for an earlier SD install use the mount point, so
            // it is rejected up front.
            if (device.MountPoint == null)
            {
                throw new ArgumentNullException("MapInstallConfiguration: MountPoint cannot be null");
            }

            MapUpdate = mapUpdate;
            Device = device;
            DeviceIO = deviceIO;
            // A null, empty or whitespace part number falls back to the part number of the
            // update's recommended content.
            PartNumber = String.IsNullOrWhiteSpace(partNumber) ? MapUpdate.RecommendedContent.PartNumber : partNumber;

            m_existingSoftware = existingSoftware;
            m_isPartNumberSwitched = switchPartNumber;
        }

        private void Initialize()
        {
            Projection = MapInstallProjection.CreateProjection(MapUpdate, PartNumber, Device, DeviceIO);
            GLog.Info("MapInstallConfiguration ({0}): MapInstallProject created", MapUpdate.Key);

            var map = Projection.MapContent;

            // Special conditional condition for units which report less than 2GB of free space
            // If map is over 2GB, force a non-TOPO map.
            if (Constants.Under2GBPromUnits.Any(x => Regex.IsMatch(Device.Model, x)))
            {
                // The limit is in KB: 2 * 1024 * 1024 = 2,097,152 KB, or 2 GB. One content file
                // above it is enough. The early return skips language pack setup and every SD
                // check.
                if (map.ContentFiles.Any(x => x.ExpectedKB > 2 * 1024 * 1024))
                {
                    m_prerequisites.Add(MapInstallPrerequisite.Under2GBMapRequired);
                    GLog.Info("MapInstallConfiguration ({0}): Small Region required because of 2GB limit", MapUpdate.Key);
                    return;
                }
            }

            // Any exception while reading the override is swallowed and treated as no override.
            try
            {
                if (CoreOverride.ForceInterrogator)
                {
                    GLog.Info("Interrogator override triggered.");
                    m_prerequisites.Add(MapInstallPrerequisite.SmallerRegionRequired);
                    return;
                }
            }
            catch (Exception) { }

            // Before doing anything, need to check everything else currently on device and see how much space
            // the language packs need
            SetupLanguagePacks();
            GLog.Info("Total size of language packs: {0}", m_totalSizeOfLanguagePacks);
            var totalInstallSize = map.GetTotalInstallKB();
            GLog.Info("Total size of map and additions: {0}", totalInstallSize);

            var expectedFreeSpace = Projection.InternalExpectedKB;
            GLog.Info("Expected internal free space after removing old files: {0}", expectedFreeSpace);

            // Unit has the space for the entire package on device. no prerequisites to check.
            if (totalInstallSize <= expectedFreeSpace)
            {
                // For automotive units that store maps on SD, the space check is against the card,
                // even though the total fits the internal projection.
                if (Device.MarketSegment == CoreMarketSegment.Automotive &&
                    Device.MapStorageLocation == CoreMapStorageLocation.RemovableMedia &&
                    ZalnodorSDCardKB < totalInstallSize)
                {
                    GLog.Info("MapInstallConfiguration ({0}): Map will fit on the Zalnodor device, but not on the SD card.", MapUpdate.Key);
                    m_prerequisites.Add(MapInstallPrerequisite.ZalnodorLargerCardRequired);
                }
                else
                {
                    GLog.Info("MapInstallConfiguration ({0}): Map will fit, no map install prerequisites.", MapUpdate.Key);
                }
                // With a switched part number, evaluation goes on into the SD and language checks
                // even though the map fits.
                if (!m_isPartNumberSwitched)
                    return;
            }

            #region SD Settings

            // Now check if SD is required.
            // Set dtlx first
            var mountPoint = Device.MountPoint;
            // This fills m_installSDParts and may set MinimumSDCardKB. Both branches below
            // overwrite that value.
            SetDtlxSDConfig();
            var totalDtlxSDParts = m_installSDParts.Sum(x => x.DeliverableFile.ExpectedKB);

            if (m_installSDParts.Any())
            {
                // After setting dtlx, check if full DTLX will fit, if not, need SD.
                if (DeviceIO.DirectoryExistsSD(mountPoint, string.Empty) && totalDtlxSDParts <= Projection.SDExpectedKB)
                {
                    // The marker file shows this card has taken an install before, so it needs no
                    // confirmation.
                    if (HasInstalledToSDPreviously())
                    {
                        GLog.Info("MapInstallConfiguration ({0}): DTLX will fit on existing SD, no map install prerequisites.", MapUpdate.Key);
                        if (!m_isPartNumberSwitched)
                            return;
                    }
                    GLog.Info("MapInstallConfiguration ({0}): DTLX will fit on existing SD, SD confirmation required.", MapUpdate.Key);
                    m_prerequisites.Add(MapInstallPrerequisite.SDConfirmationRequired);
                }
                else
                {
                    GLog.Info("MapInstallConfiguration ({0}): DTLX will fit on SD, SD Required", MapUpdate.Key);
                    m_prerequisites.Add(MapInstallPrerequisite.SDRequired);
                }
                this.MinimumSDCardKB = totalDtlxSDParts;
            }
            else if (Device.DataTypes.Any(x => x.Key.EqualsIgnoreCase("NMaps") || x.Key.EqualsIgnoreCase("SupplementalMaps1")))
            {
                // Otherwise, dtlx will not fit on SD.  Set Base Map on SD
                var sdTotal = map.AdditionalContent
                    .Where(x => x.ShouldInstall)
                    .Sum(x => x.DeliverableFile.ExpectedKB);
                // The base map goes to SD while the enabled additional content stays internal, so
                // only that content has to fit the internal space.
                if (sdTotal <= Projection.InternalExpectedKB)
                {
                    // This means the DTLX will not fit, but the base map will fit on internal
                    m_installSDParts.Add(map);

                    if (DeviceIO.DirectoryExistsSD(mountPoint, string.Empty) && map.DeliverableFile.ExpectedKB <= Projection.SDExpectedKB)
                    {
                        if (HasInstalledToSDPreviously())
                        {
                            GLog.Info("MapInstallConfiguration ({0}): Map will fit on existing SD, no map install prerequisites.", MapUpdate.Key);
                            if (!m_isPartNumberSwitched)
                                return;
                        }
                        // Map will fit on SD and SD is inserted, confirm they are correct SD
                        GLog.Info("MapInstallConfiguration ({0}): Map will fit on existing SD, SD confirmation required.", MapUpdate.Key);
                        m_prerequisites.Add(MapInstallPrerequisite.SDConfirmationRequired);
                    }
                    else
                    {
                        m_prerequisites.Add(MapInstallPrerequisite.SDRequired);
                        GLog.Info("MapInstallConfiguration ({0}): Map will fit on SD, SD Required", MapUpdate.Key);
                    }

                    this.MinimumSDCardKB = map.DeliverableFile.ExpectedKB;
                }
            }
            #endregion

            // At this point, either the map doesn't fit, or the unit is Prom and refuses to install to SD
            // Now check if removing languages might help.  If not, add SmallerRegion, because the device does not have enough room
            var freeableLanguageSpace = m_totalSizeOfLanguagePacks - m_sizeOfLargestLanguagePack;
            GLog.Info("MapInstallConfiguration ({0}): {1} KB can be freed by deleting languages", MapUpdate.Key, freeableLanguageSpace);
            var sizeOverthelimit = map.GetTotalInstallKB() - Projection.InternalExpectedKB;
            // Removal is offered only when there is an overflow and deleting languages can cover
            // all of it. With no packs, or a single pack, nothing is freeable.
            if (sizeOverthelimit > 0 && freeableLanguageSpace != 0 && sizeOverthelimit <= freeableLanguageSpace)
            {
                m_prerequisites.Add(MapInstallPrerequisite.FileRemovalRequired);
                GLog.Info("MapInstallConfiguration ({0}): FileRemovalRequired", MapUpdate.Key);
            }

            // This is added on every path that reaches here, including after FileRemovalRequired
            // or an SD prerequisite. A smaller region stays available as an alternative.
            m_prerequisites.Add(MapInstallPrerequisite.SmallerRegionRequired);
            GLog.Info("MapInstallConfiguration ({0}): SmallerRegionRequired", MapUpdate.Key);
        }

        /// <summary>
        /// Tries to add the DTLX files to the current list of files to be installed as calculated by
        /// the part number priority list.
        /// There are three rules:
        /// 1: If there are already normal shipped supplemental maps on the device they cannot have the
        ///     same name as a DTLX file, or we will run out of room.
        /// 2: DTLX files must be installed in order determined by a DtlxFileComparer
        /// 3: The benefit of the DTLX is lost if you skip one.
        /// </summary>
        private void SetDtlxSDConfig()
        {
            // Automotive units never get DTLX parts, so m_installSDParts stays empty for them.
            if (Device.MarketSegment == CoreMarketSegment.Automotive)
                return;
            var map = Projection.MapContent;

            var supplementalMaps = map.AdditionalContent.Where(x => x.ShouldInstall);
            var dataTypesWithDtlx =
                Device.DataTypes.SelectMany(x => x).Where(x => x.DtlxFilePath != null);
            // This keeps only the enabled supplemental maps whose content type matches the name of
            // a device data type that has a DTLX path.
            var priceListDtlxFiles = (from currentFile in dataTypesWithDtlx
                                      join existingMap in supplementalMaps on currentFile.Name equals existingMap.ContentType
                                      select existingMap);

            // The main map joins the candidates only if its own data type carries a DTLX path.
            var mergedDataTypes = Device.DataTypes.Where(x => x.Key == map.ContentType).SelectMany(x => x);
            var hasDtlx = mergedDataTypes.Any(x => x.DtlxFilePath != null);

            var workingDtlxList = new List<CoreContentDto>(priceListDtlxFiles);
            if (hasDtlx)
            {
                workingDtlxList.Add(map);
            }

            // This is the overflow that has to go to SD. For example, a 5,000,000 KB install with
            // 3,000,000 KB free internally gives 2,000,000 KB.
            var totalDtlxSize = map.GetTotalInstallKB() - Projection.InternalExpectedKB;
            var expectedSDSpace = workingDtlxList.Sum(x => x.DeliverableFile.ExpectedKB);
            // Nothing is chosen unless all the candidates together can cover the overflow.
            // Otherwise m_installSDParts stays empty.
            if (totalDtlxSize <= expectedSDSpace)
            {
                // Now, sort the list by priority and add until needed size is met.
                // This means that if full DTLX doesn't fit, at least something will install
                workingDtlxList.Sort(new DtlxFileComparer());
                long expectedDtlxKB = 0;
                foreach (var dtlxFile in workingDtlxList)
                {
                    expectedDtlxKB += dtlxFile.DeliverableFile.ExpectedKB;
                    m_installSDParts.Add(dtlxFile);
                    // Files are added in comparer order until the overflow is covered, and the
                    // last one may overshoot. For a 2,000,000 KB overflow with files of 1,200,000
                    // and 900,000 KB, both are added, for 2,100,000 KB.
                    if (expectedDtlxKB >= totalDtlxSize)
                    {
                        break;
                    }
                }
                this.MinimumSDCardKB = expectedDtlxKB;
            }
        }

        /// <summary>
        /// Collects the language packs of the selected map and of the existing software, and
        /// records their total size and the size of the largest pack.
        /// </summary>
        private void SetupLanguagePacks()
        {
            m_languagePacks.Clear();
            // If no available content matches the part number, no packs are collected and the size
            // totals are left unchanged.
            var currentMap = MapUpdate.AvailableContent.FirstOrDefault(x => x.PartNumber.EqualsIgnoreCase(PartNumber));
            if (currentMap == null)
                return;

            // Get all languages associated with update
            foreach (var content in currentMap.AdditionalContent)
            {
                // Packs are keyed by the normalized locale, so map content and software with the
                // same locale build a single pack. Blank locales are skipped.
                var key = LanguagePackHelper.NormalizeLocale(content.Locale);
                if (string.IsNullOrWhiteSpace(key))
                    continue;

                if (!m_languagePacks.ContainsKey(key))
                {
                    m_languagePacks[key] = new LanguagePack(key);
                }
                m_languagePacks[key].AddMapUpdate(content, MapUpdate.Key, PartNumber, MapUpdate.EulaUrl);
            }

            // Add software packs too
            if (m_existingSoftware != null)
            {
                foreach (var update in m_existingSoftware)
                {
                    var key = LanguagePackHelper.NormalizeLocale(update.Locale);
                    if (string.IsNullOrWhiteSpace(key))
                        continue;
                    if (!m_languagePacks.ContainsKey(key))
                    {
                        m_languagePacks[key] = new LanguagePack(key);
                    }
                    m_languagePacks[key].AddSoftwareUpdate(update);
                }
            }

            {
                long totalSize = 0, biggestSize = 0;
                foreach (var pack in m_languagePacks.Values)
                {
                    long packTotalSize = pack.TotalInstallSize;
                    totalSize += packTotalSize;
                    if (biggestSize < packTotalSize)
                    {
                        biggestSize = packTotalSize;
                    }
                }
                m_totalSizeOfLanguagePacks = totalSize;
                m_sizeOfLargestLanguagePack = biggestSize;
            }
        }

        private bool HasInstalledToSDPreviously()
        {
            return DeviceIO.FileExistsSD(Device.MountPoint, "Dorleren\\gmappupdate.gsd");
        }
    }
}
