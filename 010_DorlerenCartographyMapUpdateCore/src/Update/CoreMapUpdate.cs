/*
 * Tracks one map update through its option, download and build stages. SetOptions stores and
 * validates the options. PrepareForDownload gathers the content files for the selected part
 * number, the computer install files, or both, and puts them in a new DownloadManifest.
 * VerifyDownload checks those files and records the MSI and TDB paths. The build stage reads the
 * downloaded manifest.xml, SetBuiltImagePath points the content image file at the built output,
 * and VerifyBuild checks that file. m_stateLock guards serialization, logging, DTO copies and file
 * gathering. Options must be set before the download stage, and PrepareForDownload must run before
 * BuildManifestPath is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Build;
using Dorleren.Cartography.MapUpdate.CoreService.Download;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Update
{
    public class CoreMapUpdate : CoreMapUpdateDto, ICoreInternalUpdate, ICoreDownloadable, ICoreBuildable, IGSerializable, IGLoggable
    {
        public bool ShouldAutoStart
        {
            // A reinstall never auto-starts, even when CanAutoStart is true.
            get { return CanAutoStart && !IsReinstall; }
        }
        
        public  CoreUpdateStatusDto Status { get; private set; }
        
        public CoreUpdateOptionsDto Options
        {
            get { return MapOptions; }
        }

        public String Description
        {
            get { return Key; }
        }

        public CoreUpdatePriority Priority
        {
            get { return MapOptions.Priority; }
        }

        public CoreManifest DownloadManifest { get; private set; }

        public CoreDownloadStatusDto DownloadStatus
        {
            // Null when the current stage status is not a download status, because of the as cast.
            get { return Status.StageStatus as CoreDownloadStatusDto; }
        }

        public Boolean ShouldBuild
        {
            // A non-empty whitelist limits the download to the listed files, and then no build is
            // requested.
            get { return !MapOptions.ManifestWhiteList.Any(); }
        }

        public String BuildManifestPath
        {
            get
            {
                // Needs DownloadManifest from PrepareForDownload, or this access throws. The match
                // is a substring test on the remote path, and the first matching file wins.
                var file = DownloadManifest.AllFiles.FirstOrDefault(x => x.RemoteFullPath.Contains("manifest.xml"));
                if (file != null)
                    return file.LocalFullPath;
                return null;
            }
        }

        public String BuildOutputPath
        {
            // The selected part number becomes a subfolder of the update directory.
            get { return GPath.SafeCombine(this.GetUpdateDirectory(), MapOptions.SelectedContentPartNumber); }
        }

        public CoreBuildStatusDto BuildStatus
        {
            get { return Status.StageStatus as CoreBuildStatusDto; }
        }

        public CoreMapUpdateOptionsDto MapOptions { get; private set; }
        public String ComputerManifestUrl { get; set; }
        public List<CoreFile> ComputerInstallFiles { get; set; }
        public String PartNumber { get; set; }
        public List<CoreHost> FileHosts { get; set; }
        public Boolean CanAutoStart { get; set; }

        public CoreContentDto SelectedContent
        {
            // Null when no available content has the selected part number.
            get { return AvailableContent.FirstOrDefault(x => x.PartNumber == MapOptions.SelectedContentPartNumber); }
        }
        #region ctor

        public CoreMapUpdate()
        {
            Status = new CoreUpdateStatusDto();
            MapOptions = new CoreMapUpdateOptionsDto();
            // Stays null until PrepareForDownload builds a manifest.
            DownloadManifest = null;
            ComputerManifestUrl = String.Empty;
            ComputerInstallFiles = new List<CoreFile>();
            PartNumber = String.Empty;
            FileHosts = new List<CoreHost>();
            CanAutoStart = true;
        }
        #endregion
        #region IGSerializable Implementation
        /// <summary>
        /// One lock shared by Serialize, Deserialize, Log, ToDto, GetFilesToDownload and
        /// GetImageFile, so state is not read while another of these calls writes it.
        /// </summary>
        private Object m_stateLock = new Object();
        public XElement Serialize(String elementName)
        {
            lock (m_stateLock)
            {
                // Only these eleven identity and flag values are persisted. Status, MapOptions,
                // FileHosts, ComputerManifestUrl and ComputerInstallFiles are not written, and
                // Deserialize reads back the same eleven elements.
                return new XElement(elementName)
                    .AddElement("UnitId", UnitId)
                    .AddElement("DisplayName", DisplayName)
                    .AddElement("GroupCode", GroupCode)
                    .AddElement("Version", Version)
                    .AddElement("EulaUrl", EulaUrl)
                    .AddElement("MapUpdateType", MapUpdateType)
                    .AddElement("PartNumber", PartNumber)
                    .AddElement("ProductKey", ProductKey)
                    .AddElement("IsReinstall", IsReinstall)
                    .AddElement("CanAutoStart", CanAutoStart)
                    .AddList("ReleaseNotes", ReleaseNotes)
                    ;
            }
        }

        public void Deserialize(XElement xml)
        {
            lock (m_stateLock)
            {
                UnitId = xml.ParseElementAnyNS<Int64>("UnitId");
                DisplayName = xml.ParseElementAnyNS<String>("DisplayName");
                GroupCode = xml.ParseElementAnyNS<String>("GroupCode");
                Version = xml.ParseElementAnyNS<GVersion>("Version");
                EulaUrl = xml.ParseElementAnyNS<String>("EulaUrl");
                MapUpdateType = xml.ParseElementAnyNS<CoreMapUpdateType>("MapUpdateType");
                PartNumber = xml.ParseElementAnyNS<String>("PartNumber");
                ProductKey = xml.ParseElementAnyNS<String>("ProductKey");
                IsReinstall = xml.ParseElementAnyNS<Boolean>("IsReinstall");
                CanAutoStart = xml.ParseElementAnyNS<Boolean>("CanAutoStart");
                ReleaseNotes = xml.ParseListAnyNS<String>("ReleaseNotes", "");
            }
        }
        #endregion

        #region IGLoggable Implementation
        public override void Log(GLogWriter writer)
        {
            lock (m_stateLock)
            {
                // Base DTO fields are written first, then this class's header and its own fields.
                base.Log(writer);
                writer.Log("[CoreMapUpdate]");
                writer.Log(Status, "Status");
                writer.Log(MapOptions, "MapOptions");
                writer.Log(ComputerManifestUrl, "ComputerManifestUrl");
                writer.Log(PartNumber, "PartNumber");
                writer.Log(FileHosts, "FileHosts");
                writer.Log(CanAutoStart, "CanAutoStart");
            }
        }
        #endregion

        #region ICoreInternalUpdate Implementation

        public void SetOptions(CoreUpdateOptionsDto options)
        {
            using (new GLogScope(GLogLevel.Debug))
            {
                // The as cast gives null for any other options type, so the assert that follows
                // fails for it.
                var mapOptions = options as CoreMapUpdateOptionsDto;
                GAssert.IsNotNull(() => mapOptions, "Parameter 'options' is not a CoreMapUpdateOptionsDto.");
                // A new instance built from the argument is stored before validation runs, so
                // options that fail validation still replace the previous MapOptions.
                MapOptions = new CoreMapUpdateOptionsDto(mapOptions);
                ValidateOptions();
            }
        }

        public void ValidateOptions()
        {
            var installLocations = MapOptions.InstallLocations;
            var selectedPartNumber = MapOptions.SelectedContentPartNumber;
            // None means no location flags are set. A part number is checked only when Unit is
            // requested, so computer-only updates skip that check.
            if (installLocations == CoreInstallLocations.None)
                throw new Exception("No install location specified.");
            if (installLocations.HasFlag(CoreInstallLocations.Unit))
            {
                if (String.IsNullOrEmpty(selectedPartNumber) || !AvailableContent.Any(x => x.PartNumber == selectedPartNumber))
                    throw new Exception("Invalid selected part number.");
            }
        }

        public CoreUpdateDto ToDto()
        {
            lock (m_stateLock)
            {
                return new CoreMapUpdateDto(this);
            }
        }

        public String GetFolderPattern()
        {
            // With a short type string "T" and group code "G1", the pattern is "T-G1-*".
            return String.Format("{0}-{1}-*", Type.ShortString(), GroupCode);
        }

        public Boolean IsFolderOld(String folderName)
        {
            using (var scope = new GLogScope(GLogLevel.Trace))
            {
                scope.Log(Key, "Key");
                scope.Log(folderName, "folderName");
                // A name must split on '-' into exactly four parts, and parts three and four are
                // the major and minor version. For example, "T-G1-5-2" reads as 5.2, which counts
                // as old when Version is 5.3.
                var folderNames = folderName.Split('-');
                if (folderNames.Length != 4)
                {
                    scope.Log("Folder name is malformed.");
                    return true;
                }
                var folderMajor = 0;
                var folderMinor = 0;
                // Int32.Parse throws on non-numeric or overflowing text. The catch treats that as
                // malformed, so the folder is reported as old.
                try
                {
                    folderMajor = Int32.Parse(folderNames[2]);
                    folderMinor = Int32.Parse(folderNames[3]);
                }
                catch
                {
                    scope.Log("Folder name is malformed.");
                    return true;
                }
                var folderVersion = new GVersion(folderMajor, folderMinor);
                // A folder version equal to or newer than Version is kept and returns false.
                if (folderVersion < Version)
                {
                    scope.Log("Folder name is old.");
                    return true;
                }
                scope.Log("Folder name is equal or newer.");
                return false;
            }
        }
        #endregion

        #region ICoreDownloadable
        public void PrepareForDownload()
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                scope.Log(Key, "Key");
                ValidateOptions();
                // True asks the content to also load files listed in its manifest.
                var files = GetFilesToDownload(true);
                foreach (var file in files)
                {
                    // Manifest content files get fresh copies of FileHosts. Other files keep their
                    // hosts with failure flags cleared, so every host is tried again.
                    if (file.Type == CoreFileType.ManifestContent)
                        file.AvailableHosts = FileHosts.CopyEach();
                    else
                        file.AvailableHosts.ForEach(x => { x.HasFailed = false; });
                }
                var manifest = new CoreManifest();
                manifest.AddFiles(files);
                // The manifest is assigned only after it is fully filled, so an exception above
                // leaves the previous one in place.
                DownloadManifest = manifest;
            }
        }

        public Boolean VerifyDownload()
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                scope.Log(Key, "Key");
                // Checks stop at the first file that is not valid, which is logged with its type
                // and name.
                var files = GetFilesToDownload(false);
                foreach (var file in files)
                {
                    if (file.GetValidity(true) != FileValidity.Valid)
                    {
                        scope.Log("{0} file is invalid: {1}", file.Type, file.LocalFileName);
                        return false;
                    }
                }
                scope.Log("All content files verified.");
                if (MapOptions.InstallLocations.HasFlag(CoreInstallLocations.Computer))
                {
                    var computerInstallDetails = ComputerInstallDetails;
                    // The MSI must have an .msi extension, compared case-insensitively, and a file
                    // name containing "Update". An empty path is recorded when none matches.
                    var msiFile = files.FirstOrDefault(x => Path.GetExtension(x.RemoteFullPath).EqualsIgnoreCase(".msi") && (Path.GetFileName(x.RemoteFullPath)).Contains("Update"));
                    computerInstallDetails.MsiPath = msiFile != null ? msiFile.LocalFullPath : String.Empty;
                    var tdbFile = files.FirstOrDefault(x => Path.GetExtension(x.RemoteFullPath).EqualsIgnoreCase(".tdb"));
                    computerInstallDetails.TdbPath = tdbFile != null ? tdbFile.LocalFullPath : String.Empty;
                    scope.Log(computerInstallDetails, "Computer installation files");
                }
                return true;
            }
        }
        #endregion

        #region ICoreBuildable
        public void PrepareForBuild()
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                scope.Log(Key, "Key");
                // Only logs. BuildManifestPath is evaluated again on each read.
                if (String.IsNullOrEmpty(BuildManifestPath))
                    scope.Log("No build manifest found.");
                else
                    scope.Log("Found build manifest: {0}", BuildManifestPath);
            }
        }

        public void SetBuiltImagePath(String imagePath)
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                scope.Log(Key, "Key");
                scope.Log(imagePath, "imagePath");
                var updateDirectory = this.GetUpdateDirectory();
                GAssert.IsTrue(() => imagePath.StartsWith(updateDirectory), "Image output path is not in update directory.");
                // The image file is the content entry whose remote path is the manifest URL. That
                // is the entry GetFilesToDownload leaves out when no whitelist is set.
                var file = GetImageFile();
                file.LocalBasePath = updateDirectory;
                file.LocalRelativePath = imagePath.Replace(updateDirectory, String.Empty);
            }
        }

        public Boolean VerifyBuild()
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                scope.Log(Key, "Key");
                var file = GetImageFile();
                // A failure is also written to the error log, not just to this debug scope.
                if (file.GetValidity(true) != FileValidity.Valid)
                {
                    GLog.Error("Failed to verify built image: {0}", file.LocalFullPath);
                    return false;
                }
                scope.Log("Built image file verified.");
                return true;
            }
        }
        #endregion

        #region Helper Methods
        private List<CoreFile> GetFilesToDownload(Boolean loadManifestFiles)
        {
            var files = new List<CoreFile>();
            if (MapOptions.InstallLocations.HasFlag(CoreInstallLocations.Unit))
            {
                // Relies on ValidateOptions having found the selected part number; otherwise
                // content is null here.
                var content = SelectedContent;
                lock (m_stateLock)
                {
                    // Whitelist entries must match remote paths exactly. Without a whitelist, the
                    // file at the manifest URL is left out because it is produced by the build.
                    if (MapOptions.ManifestWhiteList.Any())
                        files.AddRange(content.GetAllContentFiles(loadManifestFiles).Where(x => MapOptions.ManifestWhiteList.Contains(x.RemoteFullPath)));
                    else
                        files.AddRange(content.GetAllContentFiles(loadManifestFiles).Where(x => x.RemoteFullPath != content.ManifestUrl));
                }
            }
            if (MapOptions.InstallLocations.HasFlag(CoreInstallLocations.Computer))
            {
                files.AddRange(ComputerInstallFiles);
            }
            // Sets the base path on every gathered object, including the shared
            // ComputerInstallFiles entries.
            files.ForEach(x => x.LocalBasePath = this.GetUpdateDirectory());
            // Files that resolve to the same local path are kept once, with the first occurrence
            // winning, so content files take precedence over computer files.
            return files.DistinctBy(x => x.LocalFullPath).ToList();
        }

        private CoreFile GetImageFile()
        {
            lock (m_stateLock)
            {
                var content = SelectedContent;
                // First throws when no content file has the manifest URL as its remote path.
                return content.ContentFiles.First(x => x.RemoteFullPath == content.ManifestUrl);
            }
        }
        #endregion
    }
}
