using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;


namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    public class MapInstallProjection
    {
        #region Static Members

        private const string NMapsFileBase = "gmapupdate";
        private const string SuppMapsFileName = "gmapsupp.img";

        /// <summary>
        /// The constructor is private so every instance goes through Initialize, which throws
        /// InvalidMapInstallException when no prom file can be determined.
        /// </summary>
        public static MapInstallProjection CreateProjection(CoreMapUpdateDto mapUpdate, string mapPartNumber, IClientDevice device, IDeviceIO deviceIO)
        {
            var projection = new MapInstallProjection(mapUpdate, mapPartNumber, device, deviceIO);
            projection.Initialize();
            return projection;
        }

        /// <summary>
        /// Returns decimal rounded up. 512 Bytes Will Return KB = 1
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static long RoundBytesUpToKB(long bytes)
        {
            // Each file is rounded up to whole KB: 0 bytes gives 0, 1 to 1024 bytes give 1, and
            // 1025 gives 2. Because rounding is done per file, three files of 1 byte count as 3
            // KB.
            return (long) Math.Ceiling(bytes/1024.0);           
        }

        #endregion

        #region Inst. Properties
        /// <summary>
        /// Identifier for the Map to Install
        /// </summary>
        public string MapPartNumber
        {
            get { return MapContent.PartNumber; }
        }

        /// <summary>
        /// Expected Internal maps installation path, could be null
        /// </summary>
        public string InternalMapInstallPath { get; private set; }
        /// <summary>
        /// Expected SD Map installation path, could be null
        /// </summary>
        public string SDMapInstallPath { get; private set; }

        /// <summary>
        /// Expected KB Remaining after installation of the Map
        /// </summary>
        public long InternalExpectedKB { get; private set; }
        /// <summary>
        /// Expected KB Remaining on the SD Card after installation of the Map
        /// </summary>
        public long SDExpectedKB { get; private set; }
        /// <summary>
        /// Expected Zalnodor card size
        /// </summary>
        /// <value>
        /// Expected Zalnodor card size
        /// </value>
        /// <remarks>
        /// Expected Zalnodor card size
        /// </remarks>
        public long ZalnodorSDCardKB { get; private set; }
        /// <summary>
        /// Files that will be removed when the map is installed on Internal Storage
        /// </summary>
        public HashSet<string> InternalFilesToRemove { get; private set; }
        /// <summary>
        /// Files that will be rmeoved when the map is installed on SD Storage
        /// </summary>
        public HashSet<string> SDFilesToRemove { get; private set; }
        /// <summary>
        /// Expected KB that will be removed when the map is installed on Internal Storage
        /// </summary>
        public long InternalFilesToRemoveKB { get; private set; }
        /// <summary>
        /// Expected KB that will be removed when the map is installed on SD Storage
        /// </summary>
        public long SDFilesToRemoveKB { get; private set; }

        /// <summary>
        /// The CoreContent Dto from the CoreMapUpdate
        /// </summary>
        public CoreContentDto MapContent { get; private set; }

        /// <summary>
        /// File Paths to be removed, but no size check has been performed on the Device
        /// </summary>
        private HashSet<string> RawInternalFilesToRemove { get; set; }
        /// <summary>
        /// File Paths to be removed, but no size check has been performed on the Device
        /// </summary>
        private HashSet<string> RawSDFilesToRemove { get; set; }

        /// <summary>
        /// Raw Core Update
        /// </summary>
        private CoreMapUpdateDto MapUpdate { get; set; }
        /// <summary>
        /// Raw Device Status
        /// </summary>
        private IClientDevice Device { get; set; }

        /// <summary>
        /// Raw IO Connection
        /// </summary>
        private IDeviceIO DeviceIO { get; set; }

        #endregion Inst. Properties

        private MapInstallProjection(CoreMapUpdateDto mapUpdate, string mapPartNumber, IClientDevice device, IDeviceIO deviceIO)
        {
            GAssert.ArgumentIsNotNull(() => mapUpdate, "mapUpdate");
            GAssert.IsNotNullOrWhiteSpace(() => mapPartNumber, "mapPartNumber");
            GAssert.ArgumentIsNotNull(() => device, "device");
            GAssert.ArgumentIsNotNull(() => deviceIO, "deviceIO");

            if (device.MountPoint == null)
            {
                throw new ArgumentNullException("MapInstallProjection: MountPoint cannot be null");
            }

            // Part numbers match regardless of case, and the first match wins.
            var mapDto = mapUpdate.AvailableContent.FirstOrDefault(x => x.PartNumber.EqualsIgnoreCase(mapPartNumber));
            GAssert.IsNotNull(() => mapDto, "Invalid map part number");
            this.MapContent = mapDto;

            this.Device = device;
            this.DeviceIO = deviceIO;
            this.MapUpdate = mapUpdate;

            // Case-insensitive sets keep a path once even when sources differ in case, and they
            // let the Remove calls in SetFilesToRemove match in any case.
            this.InternalFilesToRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.SDFilesToRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            this.RawInternalFilesToRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.RawSDFilesToRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            
        }

        private void Initialize()
        {
            // Does this Map need to update the Prom file?
            var prom = this.GetPromFile();
            // A null prom stops the projection here, so every later step may rely on prom being
            // non-null.
            if (prom == null)
            {
                throw new InvalidMapInstallException("Could not determine prom file");
            }

            // Grab the OEM nmap and suppmap locations
            var nMap = GetNMapPath();
            var suppMap1 = GetSuppMap1InstallPath();

            //Is the current installed Prom not on the device?
            if (!DeviceIO.FileExistsSD(Device.MountPoint, prom.FullPromPath))
            {
                //This is where the Map data will go.
                SetInternalMapPath(prom);
            }

            // InternalMapInstallPath was set above only when the prom file is absent from the SD
            // card; otherwise it stays null. Both install paths must be set before
            // SetFilesToRemove, because BuildFilenames reads them.
            SetSDMapPath(prom, nMap, suppMap1);

            //Set a list of maps to remove
            SetMapsToRemove(prom, nMap, suppMap1);
            // The file-system scan is skipped for outdoor devices that store maps on SD. Their
            // removal size is taken from the declared sizes below instead.
            if (Device.MarketSegment != CoreMarketSegment.MobileOutdoors || Device.MapStorageLocation != CoreMapStorageLocation.RemovableMedia)
            {
                // This must run before the two Adjust routines, which rewrite and extend the raw
                // sets it fills, and before sizing, which reads them.
                SetFilesToRemove();
            }
            //
            // This Routine is for Case 177640
            // The Outdoors installer wrongly Names the gmap3d.img file
            // so it shadows Landscape5m which gets corrupted, and the map disapears.
            //
            this.AdjustForIncorrect3DMap(prom);

            //
            // This Routine is for Case 179195
            // The gmapsupp.img update was create wrongly with the name gmaphsupp.img
            // is it shadows the other supplementary map, and it ends up being invisible
            //
            this.AdjustForInvalidSuppMap(prom);

            //The mount point to calculate space for
            var mp = Device.MountPoint;



            // Get Expected Internal + Recommended (Pilot and Voyager). The size could change due to 0 file restriction also.
            if (Device.MarketSegment == CoreMarketSegment.MobileOutdoors && Device.MapStorageLocation == CoreMapStorageLocation.RemovableMedia)
            {
                // The internal figure comes from the first OEM volume whose name begins with
                // "internal", in any case. The free space reported for the mount point is kept
                // separately as ZalnodorSDCardKB.
                OEMVolume totalSize = Device.OEMVolumes.FirstOrDefault(x => x.Name.StartsWith("internal", StringComparison.InvariantCultureIgnoreCase));
                InternalExpectedKB = totalSize.FreeSpace / 1024;
                ZalnodorSDCardKB = DeviceIO.FreeInternalSpace(Device.MountPoint) / 1024;
            }
            else
            {
                // Integer division truncates, so free space is rounded down (1500 bytes gives 1
                // KB) while removed files are rounded up per file.
                InternalExpectedKB = DeviceIO.FreeInternalSpace(mp) / 1024;
            }
           
            Int64 mapFilesToRemoveKB = 0;

            if (Device.MarketSegment == CoreMarketSegment.MobileOutdoors && Device.MapStorageLocation == CoreMapStorageLocation.RemovableMedia)
            {
                // These sizes come from the update description, not from the device, and entries
                // with zero or negative size are left out of the sum. In this branch the SD
                // figures stay 0 and InternalFilesToRemove stays empty.
                long filesAndPartNumberDataSize = this.MapUpdate.FilesToRemove.Where(x => x.SizeInBytes > 0).Sum(x => x.SizeInBytes) + this.MapUpdate.PartNumbersToRemove.Where(x=> x.SizeInBytes > 0).Sum(x=> x.SizeInBytes);
                long recommendedContentDataSize = this.MapUpdate.RecommendedContent.FileToRemove.SizeInBytes;
                long totalDataSize = filesAndPartNumberDataSize + recommendedContentDataSize;
                // Here the byte total is divided once and truncated: files of 1500 and 600 bytes
                // give 2100 bytes, so 2 KB, where per-file rounding would give 3 KB.
                mapFilesToRemoveKB = totalDataSize / 1024;
            }
            else
            {
                /// Calculate Map File Size
                foreach (var fileToRemove in this.RawInternalFilesToRemove.Where(x => this.DeviceIO.FileExistsInternal(mp, x)))
                {
                    this.InternalFilesToRemove.Add(fileToRemove);

                    var fileSizeBytes = DeviceIO.FileSizeInternal(mp, fileToRemove);
                    mapFilesToRemoveKB += MapInstallProjection.RoundBytesUpToKB(fileSizeBytes);

                    GLog.Info("InternalFileToRemove: {0} ({1} bytes)", fileToRemove, fileSizeBytes);
                }

                // Add SD Space, if applicable
                if (this.DeviceIO.DirectoryExistsSD(mp, string.Empty))
                {
                    this.SDExpectedKB = this.DeviceIO.FreeSDSpace(mp) / 1024;

                    long sdFilesToRemoveKB = 0;
                    foreach (var fileToRemove in this.RawSDFilesToRemove.Where(x => this.DeviceIO.FileExistsSD(mp, x)))
                    {
                        this.SDFilesToRemove.Add(fileToRemove);

                        var fileSizeBytes = DeviceIO.FileSizeSD(mp, fileToRemove);
                        sdFilesToRemoveKB += MapInstallProjection.RoundBytesUpToKB(fileSizeBytes);

                        GLog.Info("SDFileToRemove: {0} ({1} bytes)", fileToRemove, fileSizeBytes);
                    }

                    this.SDFilesToRemoveKB = sdFilesToRemoveKB;
                    this.SDExpectedKB += sdFilesToRemoveKB;

                    GLog.Info("Total Size of SD Files to Remove {0} KB", sdFilesToRemoveKB);
                }
            }
             

            this.InternalFilesToRemoveKB = mapFilesToRemoveKB;
            // The projection is free space now plus the space removal frees; the new map's own
            // size is not subtracted here. Example: 10000 KB free and removed files of 1025, 1 and
            // 2048 bytes give 2 + 1 + 2 = 5 KB, so the result is 10005 KB.
            this.InternalExpectedKB += mapFilesToRemoveKB;

            GLog.Info("Total Size of Internal Files to Remove {0} KB", mapFilesToRemoveKB);
        }

        /// <summary>
        /// Sets the maps to remove that are on existing system
        /// </summary>
        private void SetMapsToRemove(Prom promToReplace, string nMap, string suppMap1)
        {
            var partNumToReplace = this.MapContent.PartNumberToReplace;

            //Make sure it is not a recommended map version
            var filesToClean = this.Device.UpdateFiles[partNumToReplace].Where(x => !string.IsNullOrWhiteSpace(x.FileName));
            foreach (var file in filesToClean)
            {
                var fileName = string.IsNullOrWhiteSpace(file.FilePath)
                                   ? file.FileName
                                   : Path.Combine(file.FilePath, file.FileName);
                // Each path goes into both raw sets; only the ones that exist on a storage are
                // counted later.
                this.RawInternalFilesToRemove.Add(fileName);
                this.RawSDFilesToRemove.Add(fileName);
            }

            // Add the prom file
            if (promToReplace != null && !string.IsNullOrWhiteSpace(promToReplace.FullPromPath))
            {
                this.RawInternalFilesToRemove.Add(promToReplace.FullPromPath);
                this.RawSDFilesToRemove.Add(promToReplace.FullPromPath);
            }

            // If the device only uses one map prom and we're installing it, also remove NMAP and Supplemental1If
            // 
            // (Supplemental1If must go because of a bug in the flex which selects the incorrect map during startup
            // if it contains a *different part number than the NMAP)
            if (Utilities.GetPromFiles(this.Device).Count() == 1)
            {
                if (nMap != null)
                {
                    this.RawSDFilesToRemove.Add(nMap);
                }
                if (suppMap1 != null)
                {
                    this.RawSDFilesToRemove.Add(suppMap1);
                }
            }
        }

        /// <summary>
        /// Works depth-first, adding each directory before its children. LEX_PKG, EULA and DIAG,
        /// matched by their last path segment in any case, are skipped along with everything under
        /// them.
        /// </summary>
        private void RecurseDirectories(DeviceMountPoint mp, string dirName, List<string> output,
                                        Boolean isSD)
        {
            if (string.IsNullOrWhiteSpace(dirName))
            {
                return;
            }

            // A path with illegal characters ends the listing of this directory only; entries
            // already added stay, and the parent's loop continues.
            try
            {
                IEnumerable<string> dirs;

                if (isSD)
                {
                    dirs = DeviceIO.EnumerateDirectoriesSD(mp, dirName, false);
                }
                else
                {
                    dirs = DeviceIO.EnumerateDirectoriesInternal(mp, dirName, false);
                }

                foreach (var dir in dirs)
                {
                    var shortDirName = Path.GetFileName(dir);

                    //Do not remove LEX_PKG directories
                    if (
                        !"LEX_PKG".EqualsIgnoreCase(shortDirName) 
                        && !"EULA".EqualsIgnoreCase(shortDirName)
                        && !"DIAG".EqualsIgnoreCase(shortDirName))
                    {
                        output.Add(dir);
                        //Recurse
                        RecurseDirectories(mp, dir, output, isSD);
                    }
                }
            }
            catch (IllegalCharacterInPathException e)
            {
                GLog.Warning("Failed to recurse directory {0}.", dirName);
                GLog.Warning(e);
            }
        }

        /// <summary>
        /// Calculate any extra files that will need to be removed during the map installation.
        /// </summary>
        private void SetFilesToRemove()
        {
            // Do the FirstSpin File Replacement
            var toRemove = new List<string> { "Dorleren", ".System", "System", "POI" };

            // These lists hold directories only. They are never added to the raw sets themselves;
            // they serve as the folders for the identifiers below.
            var internalFilesToRemove = new List<string>();
            var sdFilesToRemove = new List<string>();

            var mp = Device.MountPoint;

            foreach (var dir in toRemove)
            {
                // Add any PartNumber directories or whatever they specify
                //this builds a list of all "root" directories of dorleren unit.
                if (DeviceIO.DirectoryExistsInternal(mp, dir))
                {
                    //Add the root directory
                    internalFilesToRemove.Add(dir);
                    //Add its children directories
                    RecurseDirectories(mp, dir, internalFilesToRemove, false);
                }

                if (DeviceIO.DirectoryExistsSD(mp, dir))
                {
                    sdFilesToRemove.Add(dir);
                    RecurseDirectories(mp, dir, sdFilesToRemove, true);
                }
            }

            // Add the ones from the map file
            //These are what it says in the XML that needs to be removed.  
            var internaladd = this.RawInternalFilesToRemove;
            var sdremove = this.RawSDFilesToRemove;
            // Every identifier is combined with every listed directory, so 3 identifiers and 10
            // directories give 30 candidate paths per storage.
            foreach (var file in this.MapUpdate.FilesToRemove.Select(x => x.Identifier))
            {
                //Look for /file in  /PartNum1,/PartNum2,/PartNum3 etc.
                internalFilesToRemove.ForEach(x => internaladd.Add((GPath.SafeCombine(x, file)).StandardizePath()));
                sdFilesToRemove.ForEach(x => sdremove.Add((GPath.SafeCombine(x, file)).StandardizePath()));
            }

            // A part number to remove queues all of its files with non-blank names, not just the
            // first one.
            foreach (var packageNumber in this.MapUpdate.PartNumbersToRemove.Select(x => x.Identifier))
            {
                foreach (var file in this.Device.UpdateFiles[packageNumber])
                {
                    var fileName = file.FullFileAndPath();
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        this.RawInternalFilesToRemove.Add(fileName);
                        this.RawSDFilesToRemove.Add(fileName);
                    }
                }
            }

            var content = this.MapContent;

            foreach (var otherContent in content.AdditionalContent)
            {
                bool shouldAddPartNumber = true;

                // Content that is not being installed has its constructed paths taken back out, so
                // its existing files are kept. A later entry can still add the same path again.
                if (!otherContent.ShouldInstall)
                {
                    var filenames = this.BuildFilenames(otherContent);

                    this.RawInternalFilesToRemove.Remove(filenames.Item1);
                    this.RawSDFilesToRemove.Remove(filenames.Item2);

                    continue;
                }

                // First try the part number to replace
                foreach (var file in this.Device.UpdateFiles[otherContent.PartNumberToReplace])
                {
                    var fileName = file.FullFileAndPath();
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        this.RawInternalFilesToRemove.Add(fileName);
                        this.RawSDFilesToRemove.Add(fileName);

                        shouldAddPartNumber = false;
                        break;
                    }
                }

                // We didn't get the file for the part number to replace, try to get it by it's own part number
                if (shouldAddPartNumber)
                {
                    foreach (var file in this.Device.UpdateFiles[otherContent.PartNumber])
                    {
                        var fileName = file.FullFileAndPath();
                        if (!string.IsNullOrWhiteSpace(fileName))
                        {
                            this.RawInternalFilesToRemove.Add(fileName);
                            this.RawSDFilesToRemove.Add(fileName);

                            shouldAddPartNumber = false;
                            break;
                        }
                    }
                }

                // We didn't get either, construct it ourselves
                if (shouldAddPartNumber)
                {
                    // Either path may be null when the data type lacks that folder; null entries
                    // are not added.
                    Tuple<string, string> filenames = this.BuildFilenames(otherContent);

                    if (!string.IsNullOrWhiteSpace(filenames.Item1))
                    {
                        this.RawInternalFilesToRemove.Add(filenames.Item1);
                    }
                    if (!string.IsNullOrWhiteSpace(filenames.Item2))
                    {
                        this.RawSDFilesToRemove.Add(filenames.Item2);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the internal path as Item1 and the SD path as Item2; either is null when it
        /// cannot be built.
        /// </summary>
        private Tuple<string, string> BuildFilenames(CoreContentDto content)
        {
            var deliverableFile = content.DeliverableFile;

            string filename = null;

            // This is an exact, case-sensitive comparison, and the install path is taken internal
            // first.
            if ("gmap3d.img" == deliverableFile.LocalFileName)
            {
                string mapInstallPath = this.InternalMapInstallPath ?? this.SDMapInstallPath;

                if (!string.IsNullOrWhiteSpace(mapInstallPath) && "gmapprom1.img" == Path.GetFileName(mapInstallPath))
                {
                    filename = "gmap3d1.img";
                }
            }


            string internalPath = null;
            string sdPath = null;

            // Only the first data type registered for the content type is used.
            var dataType = this.Device.DataTypes[content.ContentType].FirstOrDefault();

            if (dataType != null)
            {
                // A 3D map renamed above keeps its name; its folders still come from the data type.
                if (string.IsNullOrWhiteSpace(filename))
                {
                    // FileBase wins over the deliverable's name. A given extension replaces any
                    // existing one, so "map.old" with "img" gives "map.img".
                    filename = dataType.FileBase;

                    if (string.IsNullOrWhiteSpace(filename))
                    {
                        filename = deliverableFile.LocalFileName;
                    }

                    if (!string.IsNullOrWhiteSpace(dataType.FileExtension))
                    {
                        filename = Path.ChangeExtension(filename, dataType.FileExtension);
                    }
                }

                if (!string.IsNullOrWhiteSpace(filename))
                {
                    if (!string.IsNullOrWhiteSpace(dataType.DtlxFilePath))
                    {
                        sdPath = Path.Combine(dataType.DtlxFilePath, filename).StandardizePath();
                    }

                    if (!string.IsNullOrWhiteSpace(dataType.FilePath))
                    {
                        internalPath = Path.Combine(dataType.FilePath, filename).StandardizePath();
                    }
                }
            }

            return Tuple.Create(internalPath, sdPath);
        }

        /// <summary>
        /// Attempts to set the <see cref="InternalMapInstallPath"/>
        /// </summary>
        /// <param name="prom"></param>
        private void SetInternalMapPath(Prom prom)
        {
            // The existing prom's path is preferred. The data type is used only when the prom has
            // no path, and if that also fails the property stays null.
            if (prom != null && !string.IsNullOrWhiteSpace(prom.FullPromPath))
            {
                this.InternalMapInstallPath = prom.FullPromPath;
                GLog.Info("Map internal install path [{0}] determined by replacement", prom.FullPromPath);
            }
            else
            {
                var preprogrammedMaps = this.Device.DataTypes["PreProgrammedMaps"];

                // Let's try for what this device supports
                var dataType =
                    preprogrammedMaps.FirstOrDefault(
                        x => !string.IsNullOrWhiteSpace(x.FileBase) && !string.IsNullOrWhiteSpace(x.FileExtension));
                if (dataType != null)
                {
                    // A null FilePath yields the bare file name.
                    string file = dataType.FilePath != null
                                      ? Path.Combine(dataType.FilePath, dataType.FileBase)
                                      : dataType.FileBase;

                    this.InternalMapInstallPath = Path.ChangeExtension(file, dataType.FileExtension);
                    GLog.Warning("Map internal path [{0}] determined by basic scheme. This should not happen",
                                 this.InternalMapInstallPath);
                }
            }
        }

        /// <summary>
        /// Attempts to set the <see cref="SDMapInstallPath"/>
        /// </summary>
        /// <param name="prom"></param>
        /// <param name="nMap"></param>
        /// <param name="suppMap1"></param>
        private void SetSDMapPath(Prom prom, string nMap, string suppMap1)
        {
            // Priority is a PreProgrammedMaps type with a DTLX folder, then the NMap path, then
            // supplemental map 1. If none applies, SDMapInstallPath stays null.
            var preprogrammedMaps =
                this.Device.DataTypes.Where(x => x.Key == "PreProgrammedMaps").SelectMany(x => x).ToList();

            var preDtlxDataType = preprogrammedMaps.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.DtlxFilePath));
            ;
            if (preDtlxDataType != null)
            {
                string dtlxPath = preDtlxDataType.DtlxFilePath;

                // The prom's name keeps the existing file name in the DTLX folder; without one,
                // the data type's base and extension form the name.
                if (prom != null && prom.PromName != null)
                {
                    this.SDMapInstallPath = Path.Combine(dtlxPath, prom.PromName);
                }
                else
                {
                    this.SDMapInstallPath = Path.Combine(dtlxPath,
                                                   Path.ChangeExtension(preDtlxDataType.FileBase,
                                                                        preDtlxDataType.FileExtension));
                }

                GLog.Info("Map SD install path [{0}] determined by using DTLX", this.SDMapInstallPath);
            }
            else if (nMap != null)
            {
                this.SDMapInstallPath = nMap;

                GLog.Info("Map SD install path [{0}] determined by using nMaps", nMap);
            }
            else if (suppMap1 != null)
            {
                this.SDMapInstallPath = suppMap1;

                GLog.Info("Map SD install path [{0}] determined by using suppMaps1", suppMap1);
            }
        }

        /// <summary>
        /// Tries in order: the replaced part number's files, a single prom file, the first
        /// PreProgrammedMaps type when there are no prom files, and then a pick between exactly
        /// two. Any other case returns null.
        /// </summary>
        private Prom GetPromFile()
        {
            var replaceUpdate = this.Device.UpdateFiles[this.MapContent.PartNumberToReplace].ToList();
            if (replaceUpdate.Any())
            {
                if (replaceUpdate.Count() > 1)
                {
                    GLog.Warning("More than one replacement maps found. Defaulting to first...");
                }
                GLog.Info("Prom path determined using replace part #.");
                // With several files, the first one wins.
                return new Prom(replaceUpdate.First());
            }

            var promUpdate = Utilities.GetPromFiles(this.Device).ToList();
            if (promUpdate.Count() == 1)
            {
                GLog.Info("Prom path determined using single gmapprom.");
                return new Prom(promUpdate.First());
            }

            var gmprommap =
                this.Device.DataTypes.Where(x => x.Key == "PreProgrammedMaps").SelectMany(x => x).ToList();

            if (!promUpdate.Any())
            {
                GLog.Warning("No prom update files detected. Using map data type to determine prom path.");
                var preDataType = gmprommap.FirstOrDefault();
                if (preDataType != null)
                {
                    // A Prom built from a data type has null names when its base or extension is
                    // blank, so a non-null result can still carry no path.
                    return new Prom(preDataType);
                }
            }

            if (promUpdate.Count == 2)
            {
                // nuvi 2308 handling
                if (promUpdate.Any(x => x.PartNumber.EqualsIgnoreCase("006-D2047-00")))
                {
                    GLog.Info("Topo and regular proms detected. Prom path determined using regular prom.");
                    // Returns the first entry unless its part number is 006-D2047-00, in which
                    // case the second is returned regardless of its own part number.
                    if (!promUpdate[0].PartNumber.EqualsIgnoreCase("006-D2047-00"))
                    {
                        return new Prom(promUpdate[0]);
                    }
                    return new Prom(promUpdate[1]);
                }

                // We just pick the update which doesn't
                // contain special firmware or irrelevant items

                if (promUpdate[0].FileName.EqualsIgnoreCase(promUpdate[1].FileName) &&
                    gmprommap.FirstOrDefault() != null)
                {
                    // Both version parts must be non-zero, so a version of 2.0 or 0.5 is skipped.
                    var dataUpdate = promUpdate.FirstOrDefault(x => x.MajorVersion != 0 && x.MinorVersion != 0);
                    if (dataUpdate != null)
                    {
                        return new Prom(dataUpdate);
                    }
                }
            }

            return null;
        }

        private string GetNMapPath()
        {
            var nMap = this.Device.DataTypes["NMaps"].FirstOrDefault();
            if (nMap != null && !string.IsNullOrWhiteSpace(nMap.FilePath) && !string.IsNullOrWhiteSpace(nMap.FileExtension))
            {
                string index = Path.Combine(nMap.FilePath, MapInstallProjection.NMapsFileBase);
                var promCount = Utilities.GetPromFiles(this.Device);
                // With at most one prom file the name is gmapupdate plus the data type's
                // extension. With more, the group code is appended: group code "7" and extension
                // "img" give gmapupdate_7.img.
                if (promCount.Count() <= 1)
                {
                    return Path.ChangeExtension(index, nMap.FileExtension);
                }
                else
                {
                    if (this.MapUpdate.GroupCode == null)
                    {
                        GLog.Error("Group code missing. Can not determine dual prom nMaps path");
                        return null;
                    }

                    // ChangeExtension replaces the text after the last dot, so a group code
                    // containing a dot loses its tail: "1.2" gives gmapupdate_1.img.
                    string outdoorsFile = index + "_" + this.MapUpdate.GroupCode;
                    return Path.ChangeExtension(outdoorsFile, nMap.FileExtension);
                }                          
            }

            return null;
        }

        private string GetSuppMap1InstallPath()
        {
            // This key is matched in any case, whereas PreProgrammedMaps elsewhere needs an exact
            // match.
            var preprogrammedMaps =
                this.Device.DataTypes.Where(x => x.Key.EqualsIgnoreCase("SupplementalMaps1")).SelectMany(x => x);

            var dataType =
                preprogrammedMaps.FirstOrDefault(
                    x => !string.IsNullOrWhiteSpace(x.FileBase) && !string.IsNullOrWhiteSpace(x.FileExtension));
            if (dataType != null)
            {
                var file = dataType.FilePath != null
                               ? Path.Combine(dataType.FilePath, dataType.FileBase)
                               : dataType.FileBase;
                return Path.ChangeExtension(file, dataType.FileExtension);
            }

            return null;
        }

        /// <summary>
        /// This Routine is for Case 177640
        /// </summary>
        /// <param name="prom"></param>
        private void AdjustForIncorrect3DMap(Prom prom)
        {
            // Applies only when the prom is named gmapprom1.img, in any case.
            if (prom == null || !prom.PromName.EqualsIgnoreCase("gmapprom1.img"))
            {
                return;
            }

            var checkSets = new List<HashSet<string>>
                                {
                                    this.RawInternalFilesToRemove,
                                    this.RawSDFilesToRemove
                                };

            foreach (var set in checkSets)
            {
                // Find the file which needs to be fixed
                var filesToFix = set.Where(x => Path.GetFileName(x).EqualsIgnoreCase("gmap3d.img")).ToList();

                // The matches were copied to a list first because the set cannot be changed while
                // it is being enumerated.
                foreach (var fileToFix in filesToFix)
                {
                    //Do the replacement
                    set.Remove(fileToFix);
                    // String.Replace is case-sensitive and replaces every occurrence in the path.
                    // An entry matched in another case, such as GMAP3D.IMG, is therefore put back
                    // unchanged.
                    set.Add(fileToFix.Replace("gmap3d.img", "gmap3d1.img"));
                }
            }
        }

        /// <summary>
        /// This Routine is for Case 179195
        /// </summary>
        /// <param name="prom"></param>
        private void AdjustForInvalidSuppMap(Prom prom)
        {
            var preprogrammedMaps =
                this.Device.DataTypes.Where(x => x.Key == "PreProgrammedMaps").SelectMany(x => x).ToList();

            // Let's try for what this device supports
            var dataType =
                preprogrammedMaps.FirstOrDefault(
                    x => !string.IsNullOrWhiteSpace(x.FileBase) && !string.IsNullOrWhiteSpace(x.FileExtension));

            // Cannot determine the folder
            if (dataType == null)
            {
                return;
            }

            // Targets gmapsupp.img in the PreProgrammedMaps folder, and only on internal storage.
            var file = dataType.FilePath != null
                           ? Path.Combine(dataType.FilePath, MapInstallProjection.SuppMapsFileName)
                           : MapInstallProjection.SuppMapsFileName;

            //If any partnumbers are getting updated, keep supp map 
            var suppMapDevice = Utilities.GetPromFiles(this.Device);
            // Queued when the device reports no prom files.
            if (!suppMapDevice.Any())
            {
                this.RawInternalFilesToRemove.Add(file);
            }

            //Or if prom is getting updated keep supp map
            if (!string.IsNullOrWhiteSpace(prom.FullPromPath) &&
                 !DeviceIO.FileExistsInternal(Device.MountPoint, prom.FullPromPath) &&
                 !DeviceIO.FileExistsSD(Device.MountPoint, prom.FullPromPath))
            {
                // Also queued when the prom path exists on neither storage. Prom is non-null here
                // because Initialize throws before this runs, and the set ignores a second Add of
                // the same path.
                this.RawInternalFilesToRemove.Add(file);
            }
        }

        #region Internal Classes

        /// <summary>
        /// Names stay null when the update file has a blank name or the data type lacks a base or
        /// extension; a null folder leaves the bare name.
        /// </summary>
        private class Prom
        {
            public string PromName { get; private set; }
            public string FullPromPath { get; private set; }

            public Prom(DeviceUpdateFile updateFile)
            {
                if (!string.IsNullOrWhiteSpace(updateFile.FileName))
                {
                    PromName = updateFile.FileName;
                    FullPromPath = updateFile.FilePath != null
                                       ? Path.Combine(updateFile.FilePath, updateFile.FileName)
                                       : updateFile.FileName;
                }
            }

            public Prom(DeviceDataType dataType)
            {
                if (!string.IsNullOrWhiteSpace(dataType.FileBase) && !string.IsNullOrWhiteSpace(dataType.FileExtension))
                {
                    // Example: base gmapprom with extension img gives gmapprom.img.
                    PromName = Path.ChangeExtension(dataType.FileBase, dataType.FileExtension);
                    FullPromPath = dataType.FilePath != null
                                       ? Path.Combine(dataType.FilePath, PromName)
                                       : PromName;
                }
            }
        }

        #endregion
    }
}
