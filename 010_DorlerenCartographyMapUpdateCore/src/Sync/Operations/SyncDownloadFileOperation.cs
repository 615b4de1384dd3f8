/*
 * Moves one sync file onto a connected device in two phases: it downloads the file from a URL into
 * the device's local sync folder using an OAuth manifest downloader, then copies that local file
 * to a path on the device. The URL constructor starts in the Download phase, while the
 * computer-path constructor starts directly in Transfer with a file already on disk. The caller
 * drives the work through OnContinue, which runs whichever phase is current. When the download
 * completes, the phase switches to Transfer and ResourceLocksChanged is raised, so the caller can
 * take the new locks before continuing. Progress is one 0–1 value: the download fills 0 to 0.5 and
 * the transfer fills 0.5 to 1. Finished carries the error, or null on success; on success the
 * device's last sync time is updated and the local file is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Operation;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Collections;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.Download;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Operations
{
    /// <summary>
    /// Sync operation for a single file; its phase decides which resource locks it reports and
    /// which work OnContinue performs.
    /// </summary>
    public class SyncDownloadFileOperation : ISyncFileOperation
    {
        /// <summary>
        /// The phase only ever moves forward, from Download to Transfer, and never back.
        /// </summary>
        public enum OpPhase
        {
            Download,
            Transfer
        };

        /// <summary>
        /// Number of recent bytes-per-second samples averaged to smooth the reported transfer
        /// speed.
        /// </summary>
        private const int SpeedSamples = 10;

        private readonly long m_unitID;
        private readonly int m_messageID;

        /// <summary>
        /// Unique per instance because a fresh GUID follows ContentKey, so two operations for the
        /// same unit share ContentKey but never Key.
        /// </summary>
        private readonly string m_key;

        /// <summary>
        /// Destination path on the device for the Transfer phase.
        /// </summary>
        private readonly string m_deviceFilePath;

        /// <summary>
        /// Local copy of the file. In the URL constructor it is a random name under the device's
        /// sync "Download" folder; in the computer-path constructor it is the given file itself.
        /// </summary>
        private readonly CoreFile m_coreFile;

        /// <summary>
        /// Set when the device is mounted with DORLEREN or ALTERNATE storage; adds the ANT lock
        /// during Transfer.
        /// </summary>
        private readonly bool m_isAntDevice;

        /// <summary>
        /// Holds the last SpeedSamples per-callback speeds in bytes per second, averaged in
        /// TransferProgress.
        /// </summary>
        private readonly SampleBuffer m_speedBuffer;

        private readonly FileOpProgress m_progress;
        private readonly CoreLibrary.OAuth.CoreOAuthDto m_oauthInfo;
        private readonly bool m_needsAcknowlegment;
        private OpPhase m_phase;
        /// <summary>
        /// Set only once Download has created a downloader; OnCancel stops it and clears it.
        /// </summary>
        private CoreOAuthManifestDownloader m_downloader;
        /// <summary>
        /// Bytes sent and time at the previous transfer callback; each callback measures speed from
        /// the difference to these.
        /// </summary>
        private long m_lastTransferBytes;
        private DateTime m_lastTransferDate;

        public string Key
        {
            get { return m_key; }
        }

        /// <summary>
        /// Shared by every sync download for the same unit, e.g. unit 42 gives "SyncDownload_42".
        /// </summary>
        public string ContentKey
        {
            get { return string.Format("SyncDownload_{0}", m_unitID); }
        }

        public int MessageID
        {
            get { return m_messageID; }
        }

        public Boolean NeedsAcknowlegment
        {
            get { return m_needsAcknowlegment; }
        }

        /// <summary>
        /// Built fresh on each read from the current phase. Download holds the network lock and the
        /// unit's download lock. Transfer holds the unit's device, upload and download locks, plus
        /// the global ANT lock for ANT-mounted devices. The per-unit entries are format templates
        /// filled with the unit ID.
        /// </summary>
        public List<string> CurrentResourceLocks
        {
            get
            {
                var locks = new List<string>();

                switch (m_phase)
                {
                    case OpPhase.Download:
                        locks.Add(CoreSyncManager.ResourceLock_Network);
                        locks.Add(string.Format(CoreSyncManager.ResourceLock_Download, m_unitID));
                        break;
                    case OpPhase.Transfer:
                        string deviceLockId = string.Format(CoreSyncManager.ResourceLock_Device, m_unitID);
                        locks.Add(deviceLockId);
                        locks.Add(string.Format(CoreSyncManager.ResourceLock_Upload, m_unitID));
                        locks.Add(string.Format(CoreSyncManager.ResourceLock_Download, m_unitID));
                        if (m_isAntDevice) locks.Add(CoreSyncManager.ResourceLock_ANT);
                        break;
                }
                return locks;
            }
        }

        public IGOperationProgress Progress
        {
            get { return m_progress; }
        }

        public long UnitID
        {
            get { return m_unitID; }
        }

        public OpPhase Phase
        {
            get { return m_phase; }
        }

        public CoreSyncType Type
        {
            get { return CoreSyncType.SyncDownload; }
        }

        /// <summary>
        /// Any phase other than Download is reported as Transfer.
        /// </summary>
        public CoreSyncFilePhase FilePhase
        {
            get
            {
                switch (m_phase)
                {
                    case OpPhase.Download: return CoreSyncFilePhase.Download;
                    case OpPhase.Transfer:
                    default: return CoreSyncFilePhase.Transfer;
                }
            }
        }

        public CoreSyncFileState FileState { get; private set; }

        public event IGOperationResourceLocksChangedHandler ResourceLocksChanged;

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null delegate to invoke.
        /// </summary>
        private void OnResourceLocksChanged()
        {
            var locksChanged = ResourceLocksChanged;
            if (locksChanged != null)
                locksChanged(this);
        }

        public event IGOperationProgressHandler ProgressChanged;

        private void OnProgressChanged(IGOperationProgress progress)
        {
            var progressChanged = ProgressChanged;
            if (progressChanged != null)
                progressChanged(this, progress);
        }

        public event IGOperationFinishedHandler Finished;

        /// <summary>
        /// FileState becomes Finished whether or not there was an error. A failed delete is only
        /// logged, so Finished is still raised; after an error the local file is left in place.
        /// </summary>
        private void OnFinished(Exception error = null)
        {
            FileState = CoreSyncFileState.Finished;
            if (error == null)
            {
                var device = CoreDeviceManager.Instance.GetDevice(m_unitID);
                device.LastSyncTime = DateTime.Now;

                if (m_coreFile != null)
                {
                    try
                    {
                        File.Delete(m_coreFile.LocalFullPath);
                    }
                    catch (Exception e)
                    {
                        GLog.Info("Failed to clean up SyncDownloadOperation. Exception deleting file {0}. Exception: {1}", m_coreFile.LocalFullPath, e.ToString());
                    }
                }
            }
            var finished = Finished;
            if (finished != null)
                finished(this, error);
        }

        /// <summary>
        /// A relative message URL is joined to the configured sync base URL, while an absolute one
        /// is used as given. Size and MD5 are unknown before downloading, so ExpectedKB is 0 and no
        /// checksum is set. First() throws when the URL yields no hosts.
        /// </summary>
        public SyncDownloadFileOperation(CoreDevice device, string messageUrl, string devicePath, Boolean needsAcknowlegment, int messageID, bool IsUrlAbsolute=false)
        {
            GAssert.ArgumentIsNotNull(() => device, "device");
            if (string.IsNullOrWhiteSpace(messageUrl))
                throw new ArgumentException("Message URL parameter can not be empty.");

            if (string.IsNullOrWhiteSpace(devicePath))
                throw new ArgumentException("Device path parameter can not be empty.");

            m_unitID = device.UnitId;
            m_messageID = messageID;
            m_key = string.Format("{0}_{1}", ContentKey, Guid.NewGuid());
            m_needsAcknowlegment = needsAcknowlegment;
            m_deviceFilePath = devicePath;

            string strDownloadUrl;
            if (IsUrlAbsolute)
            {
                strDownloadUrl = messageUrl;
            }
            else
            {
                string downloadBaseUrl = CoreOverride.SyncBaseUrl;
                strDownloadUrl = GUrl.SafeCombine(downloadBaseUrl, messageUrl);
            }

            // A random file name keeps concurrent downloads for the same device from writing to
            // the same local file.
            m_coreFile = new CoreFile(CoreFileType.Deliverable)
            {
                LocalBasePath = GPath.SafeCombine(device.SyncPath, "Download"),
                LocalRelativePath = Path.GetRandomFileName(),
                AvailableHosts = CoreUrl.GetHosts(strDownloadUrl),
                RemoteRelativePath = GUrl.GetRelativePath(strDownloadUrl),
                ExpectedKB = 0,
                ExpectedMd5 = null,
                RequiresToken = false
            };
            m_coreFile.CurrentHost = m_coreFile.AvailableHosts.First();

            // ANT-type storage is detected here once, so the lock list does not need the device
            // again.
            m_isAntDevice = device.MountPoint != null && (device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS|| device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeAnt);

            m_phase = OpPhase.Download;
            FileState = CoreSyncFileState.Waiting;
            m_progress = new FileOpProgress();
            m_progress.Key = this.Key;
            m_downloader = null;

            // Download checks whether this left m_oauthInfo null and, if so, fails the operation
            // before any network access.
            OAuthUtilities.RetrieveOAuth(device.UnitId, out m_oauthInfo);

            m_speedBuffer = new SampleBuffer(SpeedSamples);
        }

        /// <summary>
        /// For a file already on the computer, so the Download phase is skipped. ExpectedKB rounds
        /// up, e.g. 1500 bytes is 1.46 KB, stored as 2. FileInfo.Length throws if the file does not
        /// exist.
        /// </summary>
        public SyncDownloadFileOperation(CoreDevice device,
            string computerPath, string devicePath)
        {
            if (device == null)
                throw new ArgumentException("Device parameter can not be empty.");

            if (string.IsNullOrWhiteSpace(computerPath))
                throw new ArgumentException("Computer parameter can not be empty.");

            if (string.IsNullOrWhiteSpace(devicePath))
                throw new ArgumentException("Device path parameter can not be empty.");

            m_unitID = device.UnitId;
            m_key = string.Format("{0}_{1}", ContentKey, Guid.NewGuid());
            m_needsAcknowlegment = false;
            m_deviceFilePath = devicePath;

            var fileInfo = new FileInfo(computerPath);

            m_coreFile = new CoreFile(CoreFileType.Deliverable)
            {
                LocalBasePath = Path.GetDirectoryName(computerPath),
                LocalRelativePath = Path.GetFileName(computerPath),
                ExpectedKB = (long)Math.Ceiling(fileInfo.Length / 1024.0), // fractions of KB should round to the next KB
                ExpectedMd5 = null,
                RequiresToken = false
            };

            m_isAntDevice = device.MountPoint != null && (device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS || device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeAnt);

            m_phase = OpPhase.Transfer;
            FileState = CoreSyncFileState.Waiting;
            m_progress = new FileOpProgress();
            m_progress.Key = this.Key;
            OnProgressChanged(m_progress);
            m_downloader = null;
            m_speedBuffer = new SampleBuffer(SpeedSamples);
        }

        /// <summary>
        /// Download only starts the downloader and returns, and completion arrives through
        /// Downloader_DownloadCompleted. Transfer performs the copy within this call and raises
        /// Finished before returning.
        /// </summary>
        public void OnContinue()
        {
            switch (m_phase)
            {
                case OpPhase.Download:
                    Download();
                    break;
                case OpPhase.Transfer:
                    Transfer();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing when no downloader is active, such as before Download runs or during
        /// Transfer.
        /// </summary>
        public void OnCancel()
        {
            if (m_downloader != null)
            {
                m_downloader.StopAll();
                m_downloader = null;
            }
        }

        private void Download()
        {
            using (var log = new GLogScope(GLogLevel.Info))
            {
                log.Log("{0} - Beginning download", Key);
                CoreManifest files = new CoreManifest();
                // Start downloading files.
                files.AddFile(m_coreFile);

                // Missing credentials mark the device as needing OAuth, so the failure can be
                // surfaced for that device rather than only logged.
                if (m_oauthInfo == null)
                {
                    CoreDeviceManager.Instance.SetDeviceNeedsOAuth(m_unitID, true);

                    string message = string.Format("Could not find OAuth info for device {0}.", m_unitID);
                    GLog.Warning(message);

                    var error = new InvalidOperationException(message);
                    OnFinished(error);
                    return;
                }

                // Stored in the field so OnCancel can stop it. Both handlers are attached before
                // StartDownloading so no progress or completion event is missed.
                CoreOAuthManifestDownloader downloader = m_downloader = new CoreOAuthManifestDownloader(files, m_oauthInfo);

                downloader.DownloadProgress += Downloader_DownloadProgress;
                downloader.DownloadCompleted += Downloader_DownloadCompleted;

                try
                {
                    downloader.StartDownloading();
                }
                catch (Exception e)
                {
                    GLog.Warning("Failed to start download. Exception: {0}", e);
                    OnFinished(e);
                }
            }
        }
        /// <summary>
        /// Download progress is scaled into the first half of the overall value, e.g. a download at
        /// 0.6 reports 0.3.
        /// </summary>
        private void Downloader_DownloadProgress(long totalKB, long validKB, long transferredKB, double progress, double speedKB, bool hasConnection)
        {
            GLog.Debug("Downloading: {0}KB / {1}KB, {2:0.00}KB/s", transferredKB, totalKB, speedKB);
            m_progress.Progress = progress * 0.5;
            m_progress.SpeedKB = speedKB;
            OnProgressChanged(m_progress);
        }

        /// <summary>
        /// Errors end the operation. On success the phase moves to Transfer with progress pinned at
        /// 0.5, and ResourceLocksChanged tells the caller the required locks now differ before it
        /// calls OnContinue again.
        /// </summary>
        private void Downloader_DownloadCompleted(long totalKB, long validKB, long transferredKB, Exception error)
        {
            using (var log = new GLogScope())
            {
                if (error != null)
                {
                    GLog.Error("{0} - Error while downloading.", Key);
                    OnFinished(error);
                    return;
                }

                log.Log("{0} - Finished downloading.", Key);
                m_phase = OpPhase.Transfer;
                FileState = CoreSyncFileState.Waiting;
                m_progress.Progress = 0.5;
                m_progress.SpeedKB = 0;

                OnProgressChanged(m_progress);
                OnResourceLocksChanged();
            }
        }

        /// <summary>
        /// Fails the operation if the unit is no longer registered or has no mount point. Otherwise
        /// it resets the speed baseline so the first progress sample measures from the start of
        /// this copy.
        /// </summary>
        private void Transfer()
        {
            using (var log = new GLogScope())
            {
                CoreDevice d;
                if (!CoreDeviceManager.Instance.TryGetDevice(m_unitID, out d))
                {
                    var error = string.Format("Device {0} no longer exists.", m_unitID);
                    GLog.Error(error);
                    OnFinished(new Exception(error));
                    return;
                }
                else if (d.MountPoint == null)
                {
                    log.Log("Device is not attached. Aborting sync: {0}", Key);
                    OnFinished(new InvalidOperationException("Unable to transfer - device is not attached."));
                    return;
                }
            
                log.Log("{0} - Beginning transfer.", Key);
                m_lastTransferDate = DateTime.UtcNow;
                m_lastTransferBytes = 0;
                m_speedBuffer.Clear();

                List<TransferObject> transferObjets = new List<TransferObject>();
                // A single file, sent to the device's internal storage.
                transferObjets.Add(TransferObject.CreateFileTransferObject(m_coreFile.LocalFullPath, m_deviceFilePath, TransferObject.StorageLocation.Internal));
                try
                {
                    CoreDeviceIO.Instance.TransferFilesToDevice(d.MountPoint, transferObjets, TransferProgress);
                }
                catch (Exception e)
                {
                    GLog.Error("Error copying sync file to device");
                    GLog.Error(e);
                    OnFinished(e);
                    return;
                }

                log.Log("{0} - Finished transferring.", Key);

                // Sets completion to exactly 1.0, because the last progress callback, computed in
                // whole KB, may report slightly less.
                m_progress.Progress = 1.0;
                m_progress.SpeedKB = 0;

                OnProgressChanged(m_progress);
                OnFinished();
            }
        }

        /// <summary>
        /// Speed is the byte delta over the time since the previous callback, e.g. 512000 more
        /// bytes in 0.5 s is a 1024000 B/s sample; the average of the last ten samples divided by
        /// 1024 is reported as KB/s. Progress uses whole KB: 1500 of 3000 bytes gives 1 KB of 2 KB,
        /// so 0.5, mapped into the second half as 0.75. A total under 1024 bytes gives totalKB 0,
        /// so progress stays 0 instead of dividing by zero.
        /// </summary>
        private void TransferProgress(long bytesSent, long total)
        {
            this.FileState = CoreSyncFileState.Waiting;
            DateTime now = DateTime.UtcNow;
            TimeSpan timeDiff = now - m_lastTransferDate;
            long byteDiff = bytesSent - m_lastTransferBytes;

            double currentSpeedBps = byteDiff / timeDiff.TotalSeconds;
            m_speedBuffer.AddSample(currentSpeedBps);

            //Use the speed bps value here to stabilize the filter a bit.
            double speedKB = m_speedBuffer.Average / 1024;

            m_lastTransferDate = now;
            m_lastTransferBytes = bytesSent;

            long transferedKB = bytesSent / 1024;
            long totalKB = total / 1024;
            double progress = (totalKB == 0) ? 0.0 : ((double)transferedKB) / ((double)totalKB);

            GLog.Info("{0} - Transfer progress: {1}KB / {2}KB, {3}KB/s", Key, transferedKB, totalKB, speedKB);

            m_progress.Progress = 0.5 + progress * 0.5;
            m_progress.SpeedKB = speedKB;
            m_progress.TotalKB = totalKB;
            OnProgressChanged(m_progress);
        }
    }
}
