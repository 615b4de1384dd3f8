/*
 * Models one software update for a part number as a downloadable item. It keeps status and
 * options, builds a one-file download manifest for SoftwareFile in the update's folder, and
 * validates that file against its verify file. PrepareForDownload must run before DownloadManifest
 * is used and VerifyDownload after the download. Whether the update starts by itself depends on
 * its change severity. The folder pattern includes the part number, so cleanup only looks at
 * folders for the same part.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Download;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Update
{
    public class CoreSoftwareUpdate : CoreSoftwareUpdateDto, ICoreInternalUpdate, ICoreDownloadable
    {
        /// <summary>
        /// Assigned only by PrepareForDownload; null before it.
        /// </summary>
        private CoreManifest m_downloadManifest;

        public bool ShouldAutoStart
        {
            // Any severity other than Critical or Recommended returns false and waits for the
            // user.
            get
            {
                // For REQUIRED and RECOMMENDED upgrades, start without prompting the user
                return ChangeSeverity == CoreSoftwareSeverity.Critical || ChangeSeverity == CoreSoftwareSeverity.Recommended;
            }
        }

        public CoreUpdateStatusDto Status
        {
            get;
            private set;
        }

        public CoreUpdateOptionsDto Options
        {
            get;
            private set;
        }

        public string Description
        {
            get { return string.Format("[{0}]", Key); }
        }

        public CoreUpdatePriority Priority
        {
            get { return Options.Priority; }
        }

        public CoreManifest DownloadManifest
        {
            get { return m_downloadManifest; }
        }

        public CoreDownloadStatusDto DownloadStatus
        {
            // Null unless the current stage status is a CoreDownloadStatusDto.
            get { return Status.StageStatus as CoreDownloadStatusDto; }
        }

        public CoreSoftwareUpdate()
        {
            Status = new CoreUpdateStatusDto();
            Options = new CoreUpdateOptionsDto();
        }

        public void SetOptions(CoreUpdateOptionsDto options)
        {
            using (var log = new GLogScope())
            {
                GAssert.ArgumentIsNotNull(() => options, "options");

                // Replaces Options with a new object built from the argument; null is rejected by
                // the assert above.
                Options = new CoreUpdateOptionsDto(options);

                ValidateOptions();
            }
        }

        public void ValidateOptions()
        {
            // nothing to validate
        }

        public CoreUpdateDto ToDto()
        {
            return new CoreSoftwareUpdateDto(this);
        }

        public string GetFolderPattern()
        {
            // With a short type string "sw" and part number 100, the pattern is "sw-100-*", so
            // folders for other part numbers are never matched.
            return string.Format("{0}-{1}-*", Type.ShortString(), PartNumber);
        }

        public bool IsFolderOld(string folderName)
        {
            // The exact, case-sensitive name of the current update directory is the only one not
            // treated as old among the folders that match the pattern.
            var current = Path.GetFileName(this.GetUpdateDirectory());
            return !folderName.Equals(current);
        }

        public void PrepareForDownload()
        {
            using (var log = new GLogScope())
            {
                log.Log(Key, "Key");

                // Allow all the available hosts to be tried
                SoftwareFile.AvailableHosts.ForEach(x =>
                {
                    x.HasFailed = false;
                });

                // Prepare directory + file info
                var directory = this.GetUpdateDirectory();
                // Opens the folder to read access before SoftwareFile is pointed at it.
                GrantEveryoneReadAccess(directory);

                SoftwareFile.LocalBasePath = directory;

                // Add files to manifest for downloading
                m_downloadManifest = new CoreManifest();
                // Each call discards the previous manifest and lists SoftwareFile alone.
                m_downloadManifest.AddFile(SoftwareFile);
                
            }
        }

        /// <summary>
        /// On Windows, drops Everyone's explicit rules on the folder and grants read and execute
        /// inherited by subfolders and files.
        /// </summary>
        private static void GrantEveryoneReadAccess(string directory)
        {
            // Mono has no Windows ACLs elsewhere (PlatformNotSupportedException); there the
            // folder's file mode already lets other accounts read it.
            if (System.Environment.OSVersion.Platform != System.PlatformID.Win32NT)
                return;
            var security = Directory.GetAccessControl(directory);
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            security.PurgeAccessRules(everyone);
            security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.ReadAndExecute,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            Directory.SetAccessControl(directory, security);
        }

        /// <summary>
        /// Only SoftwareFile is checked, with its verify file; false for every result but Valid.
        /// </summary>
        public bool VerifyDownload()
        {
            using (var log = new GLogScope())
            {
                log.Log(Key, "Key");

                // Check the file is correct - note that only the software
                // file contains a verify file. Assume thus if that file
                // is verified, both of them are.
                if (SoftwareFile.GetValidity(checkVerifyFile: true) == FileValidity.Valid)
                {
                    log.Log("Software file verified.");
                    return true;
                }

                return false;
            }
        }
    }
}
