/*
 * Describes one installable content item and works out which files to fetch and how large it is.
 * GetAllContentFiles first checks ShouldInstall. If needed, it calls LoadManifestFiles to merge
 * the manifest's file list into ContentFiles. It then collects the files that have a remote path
 * and recurses into AdditionalContent. The size methods add up ExpectedKB of the deliverable file
 * across this item and the additional content that should be installed. Fetching the file list can
 * change ContentFiles, so it mutates state on later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    public class CoreContentDto : IGLoggable, IExtensibleDataObject
    {
        /// <summary>
        /// Backs ExtensionData. Under IExtensibleDataObject, members met during deserialization
        /// that this contract does not declare are kept here and written back on serialization.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        [DataMember]
        public string PartNumber { get; set; }
        [DataMember]
        public string ContentType { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public bool IsPackage { get; set; }
        [DataMember]
        public bool IsRecommended { get; set; }
        [DataMember]
        public bool IsUpdateReinstall { get; set; }
        [DataMember]
        public bool IsReinstallOnly { get; set; }
        [DataMember]
        public string ManifestUrl { get; set; }
        [DataMember]
        public List<CoreFile> PreviewFiles { get; set; }
        [DataMember]
        public List<CoreFile> ContentFiles { get; set; }
        [DataMember]
        public List<CoreContentDto> AdditionalContent { get; set; }
        [DataMember]
        public string PartNumberToReplace { get; set; }
        [DataMember]
        public string ParentRegionPartNumber { get; set; }
        [DataMember]
        public string Locale { get; set; }
        /// <summary>
        /// Order = 2 places this member after all members without an explicit order when
        /// serialized.
        /// </summary>
        [DataMember(Order = 2)]
        public CoreFileToRemoveDto FileToRemove { get; set; }

        /// <summary>
        /// Recomputed on every access: the first ContentFiles entry of type Deliverable, or null if
        /// there is none.
        /// </summary>
        public CoreFile DeliverableFile
        {
            get
            {
                return ContentFiles.FirstOrDefault(x => x.Type == CoreFileType.Deliverable);
            }
        }
        public bool IsSubRegion
        {
            get { return !string.IsNullOrEmpty(ParentRegionPartNumber); }
        }
        /// <summary>
        /// False only when IsReinstallOnly and IsRecommended are both true and IsUpdateReinstall is
        /// false. For example, (reinstall-only, recommended, not update-reinstall) gives false,
        /// while setting IsUpdateReinstall gives true.
        /// </summary>
        public bool ShouldInstall
        {
            get { return !IsReinstallOnly || IsUpdateReinstall || !IsRecommended; }
        }
        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        /// <summary>
        /// All lists and FileToRemove start non-null, which lets the members below iterate them
        /// without null checks.
        /// </summary>
        public CoreContentDto()
        {
            PartNumber = string.Empty;
            ContentType = string.Empty;
            DisplayName = string.Empty;
            IsPackage = false;
            IsRecommended = false;
            IsUpdateReinstall = false;
            IsReinstallOnly = false;
            ManifestUrl = string.Empty;
            PreviewFiles = new List<CoreFile>();
            ContentFiles = new List<CoreFile>();
            AdditionalContent = new List<CoreContentDto>();
            PartNumberToReplace = string.Empty;
            ParentRegionPartNumber = string.Empty;
            Locale = string.Empty;
            FileToRemove = new CoreFileToRemoveDto();
        }

        /// <summary>
        /// The three file lists go through CopyEach, while the other values are assigned directly.
        /// ExtensionData is not copied and stays null in the new instance.
        /// </summary>
        public CoreContentDto(CoreContentDto other)
        {
            PartNumber = other.PartNumber;
            ContentType = other.ContentType;
            DisplayName = other.DisplayName;
            IsPackage = other.IsPackage;
            IsRecommended = other.IsRecommended;
            IsUpdateReinstall = other.IsUpdateReinstall;
            IsReinstallOnly = other.IsReinstallOnly;
            ManifestUrl = other.ManifestUrl;
            PreviewFiles = other.PreviewFiles.CopyEach();
            ContentFiles = other.ContentFiles.CopyEach();
            AdditionalContent = other.AdditionalContent.CopyEach();
            PartNumberToReplace = other.PartNumberToReplace;
            ParentRegionPartNumber = other.ParentRegionPartNumber;
            Locale = other.Locale;
            FileToRemove = other.FileToRemove;
        }

        /// <summary>
        /// Returns this item's files followed by those of its additional content, depth first, with
        /// duplicates kept. forceLoadManifestFiles is passed down to every nested item, and each
        /// nested item applies its own ShouldInstall.
        /// </summary>
        public List<CoreFile> GetAllContentFiles(bool forceLoadManifestFiles)
        {
            using (var scope = new GLogScope())
            {
                scope.Log(DisplayName, "DisplayName");
                scope.Log(forceLoadManifestFiles, "forceLoadManifestFiles");

                var retval = new List<CoreFile>();

                // A skipped item returns an empty list without visiting its AdditionalContent, so
                // its children are dropped too.
                if (!ShouldInstall)
                {
                    scope.Log("This content is considered unnecessary. Ignoring it.");
                    scope.Log(IsReinstallOnly, "IsReinstallOnly");
                    scope.Log(IsUpdateReinstall, "IsReinstall");
                    scope.Log(IsRecommended, "IsRecommended");

                    return retval;
                }

                // Loads when forced, or when a manifest URL exists and no ManifestContent entries
                // have been added yet; after one load, later unforced calls reuse the entries
                // already in ContentFiles.
                if (forceLoadManifestFiles
                    || (!string.IsNullOrEmpty(ManifestUrl) && !ContentFiles.Any(x => x.Type == CoreFileType.ManifestContent)))
                {
                    LoadManifestFiles();
                }

                // Files with an empty RemoteFullPath are left out. Manifest-listed files are added
                // but not logged one by one.
                foreach (var contentFile in ContentFiles.Where(x => !string.IsNullOrEmpty(x.RemoteFullPath)))
                {
                    retval.Add(contentFile);
                    if (contentFile.Type != CoreFileType.ManifestContent)
                    {
                        scope.Log("Added content file: {0}, {1}, {2}KB", contentFile.Type, contentFile.RemoteFileName, contentFile.ExpectedKB);
                    }
                }
                foreach (CoreContentDto additionalContent in AdditionalContent)
                {
                    // Don't print logs for additional content
                    GLog.PushThreshold(GLogLevel.Progress);
                    List<CoreFile> additionalFiles = additionalContent.GetAllContentFiles(forceLoadManifestFiles);
                    GLog.PopThreshold();

                    foreach (var file in additionalFiles)
                    {
                        retval.Add(file);
                        if (file.Type != CoreFileType.ManifestContent)
                        {
                            scope.Log("Added addition file: {0}, {1}, {2}KB", file.Type, file.RemoteFileName, file.ExpectedKB);
                        }
                    }
                }

                return retval;
            }
        }

        /// <summary>
        /// Does nothing when ManifestUrl is empty. Otherwise it replaces all ManifestContent
        /// entries with the ones read from the URL and keeps the other entries. Clearing the old
        /// entries first stops repeated loads from piling up duplicates.
        /// </summary>
        public void LoadManifestFiles()
        {
            using (var scope = new GLogScope())
            {
                if (string.IsNullOrEmpty(ManifestUrl))
                {
                    scope.Log("Manifest url is empty. Skipping.");
                    return;
                }

                // Re-load the manifest file list
                ContentFiles.RemoveWhere(x => x.Type == CoreFileType.ManifestContent);
                ContentFiles.AddRange(CoreFile.LoadFilesFromManifestUrl(ManifestUrl));
            }
        }

        /// <summary>
        /// The install total plus this item's deliverable again when a manifest URL is set. For
        /// example, deliverable 100 KB, one installable child of 50 KB, and a URL set gives 150 +
        /// 100 = 250; with no URL it gives 150.
        /// </summary>
        public long GetTotalFootprintKB()
        {
            using (new GLogSuppressor())
            {
                long totalKB = GetTotalInstallKB();

                if (!string.IsNullOrWhiteSpace(ManifestUrl) && DeliverableFile != null)
                {
                    totalKB += DeliverableFile.ExpectedKB;
                }

                return totalKB;
            }
        }
        /// <summary>
        /// Download size is taken as equal to install size.
        /// </summary>
        public long GetTotalDownloadKB() { return GetTotalInstallKB(); }
        /// <summary>
        /// Counts only deliverable files, not manifest-listed ones. This item's own ShouldInstall
        /// is not checked; only its children are filtered. Example: deliverable 100, installable
        /// child 30 with an installable grandchild 20, and a non-installable child 40, gives 100 +
        /// 50 = 150.
        /// </summary>
        public long GetTotalInstallKB()
        {
            using (new GLogSuppressor())
            {
                long retval = 0;

                if (DeliverableFile != null)
                {
                    retval += DeliverableFile.ExpectedKB;
                }

                retval += AdditionalContent.Where(x => x.ShouldInstall).Sum(x => x.GetTotalInstallKB());

                return retval;
            }
        }

        public void Log(GLogWriter writer)
        {
            writer.Log(PartNumber, "PartNumber");
            writer.Log(ContentType, "ContentType");
            writer.Log(DisplayName, "DisplayName");
            writer.Log(IsPackage, "IsPackage");
            writer.Log(IsRecommended, "IsRecommended");
            writer.Log(IsUpdateReinstall, "IsUpdateReinstall");
            writer.Log(IsReinstallOnly, "IsReinstallOnly");
            writer.Log(ManifestUrl, "ManifestUrl");
            writer.Log(PreviewFiles, "PreviewFiles");
            writer.Log(ContentFiles, "ContentFiles");
            writer.Log(AdditionalContent, "AdditionalContent");
            writer.Log(PartNumberToReplace, "PartNumberToReplace");
            writer.Log(ParentRegionPartNumber, "ParentRegionPartNumber");
            writer.Log(Locale, "Locale");
            writer.Log(FileToRemove, "FileToRemove");
        }
    }
}
