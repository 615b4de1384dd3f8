/*
 * Runs a firmware sync for one device in two phases: it downloads each software update through
 * CoreUpdateManager, then copies the downloaded files onto the device through CoreDeviceIO. The
 * IGOperation members are the entry points: OnContinue acts on the current phase, and
 * CurrentResourceLocks reports locks that depend on that phase. The download phase is event
 * driven, and once every update reports completion the phase flips to Transfer and ProgressChanged
 * and ResourceLocksChanged are raised. Throughout, the per-file and overall status DTOs handed in
 * by the caller are mutated and pushed through CoreSyncManager.UpdateSyncStatus, and OnFinished
 * ends the run on success or on the first failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.GLib.Collections;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Operation;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Operations
{
    /// <summary>
    /// Firmware sync for one device and a set of software updates, tracked through a status DTO
    /// owned by the caller.
    /// </summary>
    public class SyncFirmwareOperation : IGOperation
    {
        #region Fields

        /// <summary>
        /// Maps each update key to the file status created for it in the constructor. The same DTO
        /// objects sit in m_status.Files, so changing them here is what UpdateSyncStatus reports.
        /// </summary>
        private readonly IDictionary<string, CoreSyncFileStatusDto> m_updateKeyToFileStatus =
            new Dictionary<string, CoreSyncFileStatusDto>();
        private readonly CoreDevice m_device;
        private readonly IEnumerable<CoreSoftwareUpdate> m_updates;
        private readonly FileOpProgress m_progress;
        /// <summary>
        /// Holds bytes-per-second samples from the device transfer callback; its Average, divided
        /// by 1024, is reported as SpeedKBPS.
        /// </summary>
        private readonly SampleBuffer m_speedBuffer = new SampleBuffer(60);
        private readonly CoreSyncStatusDto m_status;
        /// <summary>
        /// Selects what OnContinue does and which resource locks are reported. It starts as
        /// Transfer for aviation devices and as Download otherwise, and only
        /// UpdateManagerStatusChanged moves it from Download to Transfer.
        /// </summary>
        private OpPhase m_phase;
        /// <summary>
        /// Keys whose download reached the Complete stage. Because this is a set, a repeated
        /// Complete event for the same key counts only once.
        /// </summary>
        private HashSet<string> m_completedDownloads;

        /// <summary>
        /// Time and byte count of the previous transfer progress callback, used to turn each
        /// callback into a speed sample. These fields are shared by every update sent in one
        /// SendToDevice run.
        /// </summary>
        private DateTime m_lastTransferTime;
        private long m_lastBytesTransferred;

        #endregion

        #region Properties

        public string Key
        {
            // Updates keyed "a" and "b" give "a&b", and an empty update list gives an empty
            // string. The constructor also uses this value as the progress key.
            get { return string.Join("&", m_updates.Select(x => x.Key)); }
        }

        public long UnitID
        {
            get { return m_device.UnitId; }
        }

        public CoreSyncType Type
        {
            get { return CoreSyncType.Firmware; }
        }

        public IGOperationProgress Progress
        {
            get { return m_progress; }
        }

        public enum OpPhase
        {
            Download,
            Transfer
        }

        public OpPhase Phase
        {
            get { return m_phase; }
        }

        public List<string> CurrentResourceLocks
        {
            // Built fresh from m_phase on every read, so the list only changes when the phase
            // changes, and OnResourceLocksChanged is raised right after that. Download needs only
            // the network lock, while transfer holds the device, ANT, upload and download locks
            // for this unit.
            get
            {
                var resourceLocks = new List<string>();
                switch (m_phase)
                {
                    case OpPhase.Download:
                        resourceLocks.Add(CoreSyncManager.ResourceLock_Network);
                        break;
                    case OpPhase.Transfer:
                        // ResourceLockDevice is added as a lock for firmware sync operations because this 
                        // op ends up calling almost all of the methods that are in CoreDeviceIO, and every 
                        // method in CoreDeviceIO that deals with a device has a DeviceLocker lock around it. 
                        // Some of those methods are used in MapSyncOperations or OsmSyncOperations, but are 
                        // not locked with a ResourceLockDevice, object, however. Because they are not locked 
                        // in that way, if this is running when MapSyncOperations or OsmSyncOperations are 
                        // also running, they could try to access the GPS device at the same time as each other, 
                        // resulting in a conflict. So, adding ResourceLockDevice is a way of preventing that.
                        var allDevices = string.Format(CoreSyncManager.ResourceLock_Device, UnitID);
                        resourceLocks.Add(allDevices);
                        resourceLocks.Add(CoreSyncManager.ResourceLock_ANT);
                        resourceLocks.Add(
                            string.Format(CoreSyncManager.ResourceLock_Upload, UnitID));
                        resourceLocks.Add(
                            string.Format(CoreSyncManager.ResourceLock_Download, UnitID));
                        break;
                }
                return resourceLocks;
            }
        }

        #endregion

        #region Events

        public event IGOperationResourceLocksChangedHandler ResourceLocksChanged;

        private void OnResourceLocksChanged()
        {
            // The delegate is copied to a local so that the null check and the call use the same
            // instance, even if a subscriber is removed in between.
            var handler = ResourceLocksChanged;
            if (handler != null)
            {
                handler(this);
            }
        }

        public event IGOperationProgressHandler ProgressChanged;

        private void OnProgressChanged(IGOperationProgress progress)
        {
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, progress);
            }
        }

        public event IGOperationFinishedHandler Finished;
        #endregion

        #region Constructors

        /// <summary>
        /// All three arguments are required. One Waiting file status in the Download phase is
        /// created per update and appended to status.Files, and the overall state is set to
        /// Preparing.
        /// </summary>
        public SyncFirmwareOperation(CoreDevice device, IEnumerable<CoreSoftwareUpdate> updates, CoreSyncStatusDto status)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (updates == null)
            {
                throw new ArgumentNullException("updates");
            }

            if (status == null)
            {
                throw new ArgumentNullException("status");
            }

            m_updates = updates;
            m_device = device;
            m_status = status;

            foreach (CoreSoftwareUpdate update in m_updates.ToList())
            {
                var fileStatus = new CoreSyncFileStatusDto
                                     {
                                         DisplayName = update.DisplayName,
                                         OperationKey = update.Key,
                                         UpdateKey = update.Key,
                                         State = CoreSyncFileState.Waiting,
                                         Phase = CoreSyncFilePhase.Download
                                     };
                m_updateKeyToFileStatus[update.Key] = fileStatus;
                status.Files.Add(fileStatus);
            }

            // If market segment of device is aviation, then we should update with
            // the downloaded firmware and there should be no download phase.
            if (m_device.MarketSegment == CoreMarketSegment.Aviation)
            {
                // Aviation devices start in Transfer, so Download is never called and no update
                // manager events are subscribed. SendToDevice then relies on each file already
                // being in its update directory, which it checks with File.Exists.
                m_phase = OpPhase.Transfer;
            }
            else
            {
                m_phase = OpPhase.Download;
            }

            status.State = CoreSyncState.Preparing;
            // Key reads m_updates, so this must come after m_updates is assigned above.
            m_progress = new FileOpProgress { Key = Key };
            m_completedDownloads = new HashSet<string>();
        }

        #endregion

        #region IGOperation Members

        /// <summary>
        /// In the Download phase this only starts the downloads and returns. Flashing happens on a
        /// later call, once the status handler has switched the phase to Transfer.
        /// </summary>
        public void OnContinue()
        {
            switch (m_phase)
            {
                case OpPhase.Download:
                    Download();
                    break;
                case OpPhase.Transfer:
                    SendToDevice();
                    break;
            }
        }

        public void OnCancel()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Every update is requested at Required priority. The handlers are attached before
        /// StartUpdate, so status events raised once a download starts reach them. With no updates,
        /// nothing is subscribed or started, and the phase stays Download.
        /// </summary>
        private void Download()
        {
            var updateOptions = new CoreUpdateOptionsDto
                                    {
                                        Priority = CoreUpdatePriority.Required
                                    };

            if (m_updates.Any())
            {
                CoreUpdateManager.Instance.DownloadProgress += UpdateManagerDownloadProgress;
                CoreUpdateManager.Instance.UpdateStatusChanged += UpdateManagerStatusChanged;
            }

            foreach (CoreSoftwareUpdate update in m_updates)
            {
                CoreUpdateManager.Instance.StartUpdate(update.Key, updateOptions);
            }
        }

        /// <summary>
        /// Flashes the updates one at a time in FirmwareComparer order. It stops at the first
        /// failure, calling OnFinished with that file's status where there is one. If every update
        /// is sent, it finishes with no file and no exception.
        /// </summary>
        private void SendToDevice()
        {
            if (m_device.MountPoint == null)
            {
                string message = string.Format("Can not update firmware. Mount point is null for device {0}.",
                                               UnitID);

                GLog.Warning(message);
                OnFinished(null, new IOException(message));
                return;
            }

            // We need to prioritize which update is flashed onto the device first.
            // Firmware types are described below:
            //
            // 1. Primary Firmware - Always overwritten first. This is event time critical!
            // 2. Restart Required - Must occur after primary firmware!
            // 3. All other - Those which don't make your device turn off will be overwritten last.

            foreach (CoreSoftwareUpdate updateToSend in m_updates.OrderByDescending(x => x, new FirmwareComparer()))
            {
                IDeviceIO deviceIO = CoreDeviceIO.Instance;
                CoreSyncFileStatusDto fileStatus = m_updateKeyToFileStatus[updateToSend.Key];

                if (fileStatus == null)
                {
                    string message = string.Format("Failed to update firmware. FileStatusDto does not exist for key {0}.",
                        updateToSend.Key);
                    GLog.Warning(message);
                    OnFinished(null, new InvalidOperationException(message));
                    return;
                }

                if (updateToSend.SoftwareFile == null)
                {
                    string message = string.Format("Can not update firmware. Software update {0} has a null core file.",
                                                   updateToSend.Key);

                    GLog.Warning(message);
                    OnFinished(fileStatus, new IOException(message));
                    return;
                }

                // Path.Combine returns the second part unchanged when it is already rooted, so an
                // absolute LocalFullPath is used as is rather than being placed under the update
                // directory.
                string pathToFirmwareFile =
                    Path.Combine(updateToSend.GetUpdateDirectory(),
                                 updateToSend.SoftwareFile.LocalFullPath);

                if (!File.Exists(pathToFirmwareFile))
                {
                    string message = string.Format("Can not update firmware. Source firmware file does not exist at path {0} for device {1}.",
                        pathToFirmwareFile, UnitID);

                    GLog.Warning(message);
                    OnFinished(fileStatus, new IOException(message));
                    return;
                }

                // The overall state and this file's state are both marked active and pushed before
                // any file is read, so the caller sees the transfer begin even if header reading
                // fails.
                m_status.State = CoreSyncState.Transferring;
                fileStatus.State = CoreSyncFileState.Running;

                // Update sync status.
                CoreSyncManager.Instance.UpdateSyncStatus(UnitID, m_status, null);

                // Read in region number from older firmware.
                string firmwareFile;
                int regionNumber;
                try
                {
                    if (FirmwareHelper.FirmwareHasWrapper(pathToFirmwareFile))
                    {
                        FirmwareHelper.StripFirmwareHeader(pathToFirmwareFile,
                            m_device.IsAnt(), out firmwareFile, out regionNumber);
                    }
                    else
                    {
                        // An unwrapped file is sent as is. A region number of -1 marks "no
                        // header", which the ANT check below rejects.
                        firmwareFile = pathToFirmwareFile;
                        regionNumber = -1;
                    }
                }
                catch (IOException ioe)
                {
                    string message =
                        string.Format(
                            "Can not update firmware. Could not read region header for device {0}. Exception: {1}",
                            UnitID, ioe);

                    GLog.Warning(message);
                    OnFinished(fileStatus, ioe);
                    return;
                }

                string filePathOnDevice = null;

                // if is ant, then we need to use the region num from the file that's baked in.
                if (m_device.IsAnt())
                {
                    if (regionNumber == -1)
                    {
                        GLog.Warning("No region set on ANT firmware.");
                        OnFinished(fileStatus, new IOException("No region header on ANT firmware."));
                        return;
                    }

                    // The doubled backslash in this regular string is a single path separator, so
                    // region 3 gives firmware\3\filename.
                    filePathOnDevice = string.Format("firmware\\{0}\\filename", regionNumber);
                }
                else
                {
                    filePathOnDevice = updateToSend.FilePathOnDevice;
                }

                // The target is the device's internal storage, at the path chosen above.
                var transfer =
                    TransferObject.CreateFileTransferObject(firmwareFile,
                                                            filePathOnDevice, TransferObject.StorageLocation.Internal);

                try
                {
                    deviceIO.TransferFileToDevice(m_device.MountPoint, transfer, (sent, total) =>
                        {
                            // Speed comes from the change since the previous callback. For
                            // example, a callback with sent = 300000 after one with sent = 100000,
                            // 0.5 s earlier, gives 200000 / 0.5 = 400000 bytes per second.
                            long bytesTransferred = sent - m_lastBytesTransferred;
                            m_lastBytesTransferred = sent;

                            DateTime now = DateTime.UtcNow;
                            TimeSpan elapsed = now - m_lastTransferTime;
                            m_lastTransferTime = now;

                            double sentPerSec = bytesTransferred / elapsed.TotalSeconds;

                            // Add sample to speed buffer first, then compute average.
                            m_speedBuffer.AddSample(sentPerSec);

                            // A total of zero reports 0 so the division is never made. Otherwise,
                            // sent = 512000 of total = 2048000 gives 0.25.
                            double update = total == 0 ? 0 : ((double)sent / (double)total);

                            fileStatus.Progress = update;
                            // This is long division and truncates. For example, 2048000 bytes
                            // gives 2000 and 1500 bytes gives 1.
                            fileStatus.TotalKB = total / 1024;
                            fileStatus.SpeedKBPS = m_speedBuffer.Average / 1024d;
                            fileStatus.Phase = CoreSyncFilePhase.Transfer;

                            CoreSyncManager.Instance.UpdateSyncStatus(UnitID, m_status, null);
                        });

                    // Reached only when TransferFileToDevice returns without throwing. The update
                    // is then marked completed with the update manager and its directory is
                    // removed.
                    fileStatus.State = CoreSyncFileState.Finished;

                    // Update sync status.
                    CoreSyncManager.Instance.UpdateSyncStatus(UnitID, m_status, null);

                    // Remove the update from device after completed.
                    CoreUpdateManager.Instance.CompleteDeviceUpdate(updateToSend.Key);

                    // Remove the update directory when device transfer is completed successfully.
                    CoreUpdateManager.Instance.DeleteUpdate(updateToSend.Key, false);
                }
                catch (IOException ioe)
                {
                    // Only IOException is caught here. Other exception types leave SendToDevice
                    // without calling OnFinished.
                    string message = string.Format("Can not update firmware. Failed to write to device {0}. Exception: {1}", UnitID, ioe);
                    GLog.Warning(message);
                    OnFinished(fileStatus, ioe);
                    return;
                }
            }

            // All firmware updates sync'd successfully
            OnFinished(null, null);
        }

        /// <summary>
        /// Called by the update manager singleton for every update it tracks, so keys that do not
        /// belong to this operation are ignored by the first check.
        /// </summary>
        private void UpdateManagerStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status)
        {
            if (m_updateKeyToFileStatus.ContainsKey(update.Key) && status.Stage == CoreUpdateStage.Complete)
            {
                CoreSyncFileStatusDto fileStatus = m_updateKeyToFileStatus[update.Key];

                // When a download completes, its progress, size and speed are reset to zero so the
                // file starts the transfer phase from a clean state.
                m_progress.Progress = 0;
                m_progress.SpeedKB = 0;

                fileStatus.Progress = 0;
                fileStatus.TotalKB = 0;
                fileStatus.SpeedKBPS = 0;

                m_completedDownloads.Add(update.Key);
            }

            // all downloads completed, go to the transfer phase
            if (m_updates.Count() == m_completedDownloads.Count())
            {
                // The count check runs on every status event, including events for keys this
                // operation does not track. Once all downloads are done, both handlers are
                // detached so that later events no longer touch this operation.
                CoreUpdateManager.Instance.DownloadProgress -= UpdateManagerDownloadProgress;
                CoreUpdateManager.Instance.UpdateStatusChanged -= UpdateManagerStatusChanged;

                // The locks change with the phase, so the phase is set before ResourceLocksChanged
                // is raised.
                m_phase = OpPhase.Transfer;

                OnProgressChanged(m_progress);
                OnResourceLocksChanged();
            }
        }

        /// <summary>
        /// Copies the manager's download figures onto the file status and pushes the status. Only
        /// keys this operation tracks are used.
        /// </summary>
        private void UpdateManagerDownloadProgress(CoreUpdateDto update, CoreDownloadStatusDto status)
        {
            if (m_updateKeyToFileStatus.ContainsKey(update.Key))
            {
                CoreSyncFileStatusDto fileStatus = m_updateKeyToFileStatus[update.Key];

                fileStatus.Progress = status.Progress;
                fileStatus.TotalKB = status.TotalKB;
                fileStatus.SpeedKBPS = status.SpeedKB;
                fileStatus.State = CoreSyncFileState.Running;
                fileStatus.Phase = CoreSyncFilePhase.Download;

                // Update sync status.
                CoreSyncManager.Instance.UpdateSyncStatus(UnitID, m_status, null);
            }
        }

        /// <summary>
        /// Marks the overall sync Finished whether or not there was an error. fileStatus is null on
        /// success and for failures not tied to one file. On success, each file was already marked
        /// Finished in the SendToDevice loop.
        /// </summary>
        private void OnFinished(CoreSyncFileStatusDto fileStatus, Exception exception = null)
        {
            if (fileStatus != null)
            {
                if (exception != null)
                {
                    fileStatus.Error = new CoreException(exception);
                }

                fileStatus.State = CoreSyncFileState.Finished;
            }

            m_status.State = CoreSyncState.Finished;

            // Update sync status. The exception is passed on, as a failure not tied to one file is
            // stored on no file status.
            CoreSyncManager.Instance.UpdateSyncStatus(UnitID, m_status, exception);

            IGOperationFinishedHandler handler = Finished;
            if (handler != null)
            {
                handler(this, exception);
            }
        }

        #endregion

        // Class for comparing different types of firmware. Sorts firmware in the order described in SendToDevice.
        private class FirmwareComparer : IComparer<CoreSoftwareUpdate>
        {
            /// <summary>
            /// Used through OrderByDescending, so a positive result puts x before y. The flags are
            /// tested in this order, so an update that is both primary and restart-required ranks
            /// as primary. For example, with primary A and restart-required B, Compare(A, B) is 1,
            /// so A is flashed first.
            /// </summary>
            public int Compare(CoreSoftwareUpdate x, CoreSoftwareUpdate y)
            {
                // Put primary firmware first.
                if (x.IsPrimaryFirmware)
                {
                    // Primary firmware ranks above any non-primary update and ties with another
                    // primary.
                    return y.IsPrimaryFirmware ? 0 : 1;
                }
                // Next, put "restart required" firmware.
                else if (x.IsRestartRequired)
                {
                    // Restart-required firmware ranks below primary, ties with another
                    // restart-required update, and ranks above the rest.
                    return y.IsPrimaryFirmware ? -1 : y.IsRestartRequired ? 0 : 1;
                }
                // Next, put low-battery firmware.
                else if (x.ChangeSeverity == CoreSoftwareSeverity.LowBattery)
                {
                    // A low-battery update returns -1 against primary or restart-required firmware
                    // and 0 against any other update.
                    return (y.IsPrimaryFirmware || y.IsRestartRequired) ? -1 : 0;
                }
                // Put regular firmware last.
                else
                {
                    // A regular update returns -1 against primary, restart-required or low-battery
                    // updates and 0 against another regular update.
                    return (y.IsPrimaryFirmware || y.IsRestartRequired ||
                        y.ChangeSeverity == CoreSoftwareSeverity.LowBattery) ? -1 : 0;
                }
            }
        }
    }
}
