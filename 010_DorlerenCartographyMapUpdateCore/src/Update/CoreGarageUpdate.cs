/*
 * Models one garage content update as a downloadable item keyed by its content type. It keeps
 * status and options, prepares a single-file download manifest for ContentFile in the update's
 * folder, and checks that file afterwards. Callers are expected to run PrepareForDownload before
 * reading DownloadManifest and VerifyDownload after the download. ShouldAutoStart is always false,
 * so this update never starts on its own. GetFolderPattern and IsFolderOld support cleanup of
 * earlier folders for the same content.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Download;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dorleren.Cartography.MapUpdate.CoreService.Update
{
    public class CoreGarageUpdate : CoreGarageUpdateDto, ICoreInternalUpdate, ICoreDownloadable
    {
        /// <summary>
        /// Null until PrepareForDownload assigns it.
        /// </summary>
        private CoreManifest m_downloadManifest;

        public bool ShouldAutoStart
        {
            get { return false; }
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
            // Null whenever the stage status is not a CoreDownloadStatusDto.
            get { return Status.StageStatus as CoreDownloadStatusDto; }
        }

        /// <summary>
        /// The content type is the only value set from outside; status and options start as fresh
        /// default objects.
        /// </summary>
        public CoreGarageUpdate(CoreGarageContentType contentType)
        {
            ContentType = contentType;
            Status = new CoreUpdateStatusDto();
            Options = new CoreUpdateOptionsDto();
        }

        public void SetOptions(CoreUpdateOptionsDto options)
        {
            using (var log = new GLogScope())
            {
                GAssert.ArgumentIsNotNull(() => options, "options");

                // Keeps a new options object built from the argument, after the assert has
                // rejected null.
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
            return new CoreGarageUpdateDto(this);
        }

        public string GetFolderPattern()
        {
            // Returns ContentKey with no wildcard added, unlike the application and software
            // updates, so only folders whose name fits that key are matched.
            return ContentKey;
        }

        public bool IsFolderOld(string folderName)
        {
            // Folder names are compared exactly and case-sensitively with the last segment of the
            // current update directory. Any other matching folder counts as old.
            var current = Path.GetFileName(this.GetUpdateDirectory());
            return !folderName.Equals(current);
        }

        public void PrepareForDownload()
        {
            using (var log = new GLogScope())
            {
                log.Log(Key, "Key");

                // Prepare directory + file info
                var directory = this.GetUpdateDirectory();
                // In this class the folder permissions are set before the host failure flags are
                // reset; the two steps do not depend on each other.
                GrantEveryoneReadAccess(directory);

                // Allow all the available hosts to be tried
                ContentFile.AvailableHosts.ForEach(x =>
                {
                    x.HasFailed = false;
                });

                ContentFile.LocalBasePath = directory;
                
                // Add files to manifest for downloading
                m_downloadManifest = new CoreManifest();
                // A new manifest replaces any earlier one on every call and lists only
                // ContentFile.
                m_downloadManifest.AddFile(ContentFile);
            }
        }

        /// <summary>
        /// Gives Everyone inherited read and execute on the folder on Windows, after clearing that
        /// identity's existing explicit rules. On other platforms the method does nothing.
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
        /// Returns true only when ContentFile, checked against its verify file, is Valid. Missing,
        /// partial or mismatched files return false.
        /// </summary>
        public bool VerifyDownload()
        {
            using (var log = new GLogScope())
            {
                log.Log(Key, "Key");

                // Check the file is correct - note that only the content
                // file contains a verify file. Assume thus if that file
                // is verified, all of them are.
                if (ContentFile.GetValidity(checkVerifyFile: true) == FileValidity.Valid)
                {
                    log.Log("Content file verified.");
                    return true;
                }

                return false;
            }
        }
    }
}
