/*
 * Models one application update as a downloadable item. It carries update status and options,
 * builds a one-file download manifest in the update's own folder, and checks the downloaded
 * installation file. The expected order is SetOptions if needed, then PrepareForDownload, then the
 * fetch of DownloadManifest's file, then VerifyDownload. PrepareForDownload resets host failures,
 * opens the folder to read access, points InstallationFile at that folder and creates the
 * manifest. GetFolderPattern and IsFolderOld let folder cleanup find sibling folders of this
 * update type and pick those that are not the current one. ShouldAutoStart is always true for this
 * kind of update.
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
    public class CoreApplicationUpdate : CoreApplicationUpdateDto, ICoreInternalUpdate, ICoreDownloadable
    {
        /// <summary>
        /// Stays null until PrepareForDownload runs, so DownloadManifest is null before that call.
        /// </summary>
        private CoreManifest m_downloadManifest;

        public bool ShouldAutoStart
        {
            get { return true; }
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

        /// <summary>
        /// Null whenever the current stage status is not a CoreDownloadStatusDto, because of the as
        /// cast.
        /// </summary>
        public CoreDownloadStatusDto DownloadStatus
        {
            get { return Status.StageStatus as CoreDownloadStatusDto; }
        }

        public CoreApplicationUpdate()
        {
            Status = new CoreUpdateStatusDto();
            Options = new CoreUpdateOptionsDto();
        }

        public void SetOptions(CoreUpdateOptionsDto options)
        {
            using (var log = new GLogScope())
            {
                GAssert.ArgumentIsNotNull(() => options, "options");

                // Stores a new CoreUpdateOptionsDto built from the argument rather than the
                // caller's instance; a null argument is rejected first by the assert.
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
            return new CoreApplicationUpdateDto(this);
        }

        /// <summary>
        /// Matches every folder of this update type; for a Type whose short string is "app" the
        /// pattern is "app-*".
        /// </summary>
        public string GetFolderPattern()
        {
            return string.Format("{0}-*", Type.ShortString());
        }

        /// <summary>
        /// Compares only the last path segment of the current update directory, case-sensitively.
        /// If that segment is "app-3", then "app-2" is old and "app-3" is not.
        /// </summary>
        public bool IsFolderOld(string folderName)
        {
            var current = Path.GetFileName(this.GetUpdateDirectory());
            return !folderName.Equals(current);
        }

        public void PrepareForDownload()
        {
            using (var log = new GLogScope())
            {
                log.Log(Key, "Key");

                // Allow all the available hosts to be tried
                InstallationFile.AvailableHosts.ForEach(x =>
                {
                    x.HasFailed = false;
                });

                // Prepare directory + file info
                var directory = this.GetUpdateDirectory();
                // Runs before LocalBasePath is set, so the folder's read rules are in place before
                // any file is written into it.
                GrantEveryoneReadAccess(directory);

                InstallationFile.LocalBasePath = directory;

                // Add files to manifest for downloading
                m_downloadManifest = new CoreManifest();
                // The manifest is rebuilt on every call and holds just the installation file.
                m_downloadManifest.AddFile(InstallationFile);
            }
        }

        /// <summary>
        /// Windows only: gives Everyone read and execute on the folder, inherited by its subfolders
        /// and files.
        /// </summary>
        private static void GrantEveryoneReadAccess(string directory)
        {
            // Mono has no Windows ACLs elsewhere (PlatformNotSupportedException); there the
            // folder's file mode already lets other accounts read it.
            if (System.Environment.OSVersion.Platform != System.PlatformID.Win32NT)
                return;
            var security = Directory.GetAccessControl(directory);
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // Clears the Everyone rules held by this security object so the allow rule added next
            // is the only explicit one for that identity.
            security.PurgeAccessRules(everyone);
            security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.ReadAndExecute,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            Directory.SetAccessControl(directory, security);
        }

        public bool VerifyDownload()
        {
            using (var log = new GLogScope())
            {
                log.Log(Key, "Key");

                // Only the installation file is checked, together with its verify file; any result
                // other than Valid returns false.
                if (InstallationFile.GetValidity(checkVerifyFile: true) == FileValidity.Valid)
                {
                    log.Log("Installation file verified.");
                    return true;
                }

                return false;
            }
        }
    }
}
