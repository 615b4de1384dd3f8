/*
 * Runs one garage content update from download through to the copy onto a device. Start hooks
 * CoreService events and asks the service to start the update. When OnUpdateStatusChanged sees
 * this key reach Complete, it calls AwaitAndTransfer on the event's thread. That method blocks
 * until AllowDeviceAccess is called and the device is present, builds the transfer list (unzipping
 * collection bundles), copies the files through IDeviceIO and records the phase. The shared
 * m_progress object carries phase, error code, barrier flags and transfer figures for all
 * handlers. OnOperationComplete ends every path: it reports analytics for install attempts, stops
 * the update unless it succeeded, raises completion and unhooks the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

using GalaSoft.MvvmLight.Threading;

using Ionic.Zip;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Garage {
    internal class GarageDeviceOperation : BaseDeviceOperation {
        private readonly IDeviceIO m_deviceIo;
        /// <summary>
        /// Not readonly because the Complete status handler replaces it with the finished update's
        /// DTO, whose ContentFile is then used for the copy.
        /// </summary>
        private CoreGarageUpdateDto m_garageUpdate;
        private readonly IUpdateRepository m_updateRepo;

        /// <summary>
        /// Its token is passed only to the device-lock wait and the device wait, so Cancel has an
        /// effect only before copying begins.
        /// </summary>
        private readonly CancellationTokenSource m_cancelSource;
        /// <summary>
        /// Set once by AllowDeviceAccess and never reset, so a wait after that returns at once.
        /// </summary>
        private readonly ManualResetEventSlim m_accessAllowed;

        private readonly CoreAnalyticInstallInfo m_installInfo;
        /// <summary>
        /// Holds the exception from a failed start or copy. The analytics error is built from it
        /// when it is present.
        /// </summary>
        private Exception m_fatalException;

        private readonly DeviceOpProgress m_progress;
        public override IDeviceOpProgress Progress {
            get {
                return m_progress;
            }
        }

        private readonly TransferRateCalculator m_rateCalc = new TransferRateCalculator();

        public GarageDeviceOperation(IClientDevice device, IDeviceIO deviceIO, CoreGarageUpdateDto garageUpdate, IUpdateRepository updateRepo) : base(device, false, true) {
            GAssert.ArgumentIsNotNull(() => device, "device");
            GAssert.ArgumentIsNotNull(() => deviceIO, "deviceIO");
            GAssert.ArgumentIsNotNull(() => garageUpdate, "garageUpdate");
            GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");

            m_deviceIo = deviceIO;
            m_garageUpdate = garageUpdate;
            m_updateRepo = updateRepo;

            // Both sizes start at the expected KB of the content file. TransferProgress later
            // overwrites the install size with the real byte total. The description falls back to
            // the content type name when the update has none.
            m_progress = new DeviceOpProgress(null) {
                Type = DeviceOpType.GarageUpdate,
                DisplayName = m_garageUpdate.DisplayName,
                DisplayDescription = new List<String>() { (String.IsNullOrWhiteSpace(m_garageUpdate.Description)) ? m_garageUpdate.ContentType.ToString() : m_garageUpdate.Description },
                Key = garageUpdate.Key,
                Phase = OperationPhase.NotStarted,
                Barriers = OperationBarrier.WaitingForDownload | OperationBarrier.WaitingForDeviceLock,
                TotalDownloadSize = garageUpdate.ContentFile.ExpectedKB,
                TotalInstallSize = garageUpdate.ContentFile.ExpectedKB
            };

            // A device that is already connected skips the WaitingForDevice barrier. WaitForDevice
            // still runs later and clears the flag either way.
            if (!device.IsConnected) {
                m_progress.Barriers |= OperationBarrier.WaitingForDevice;
            }

            m_accessAllowed = new ManualResetEventSlim();
            m_cancelSource = new CancellationTokenSource();
            m_installInfo = new CoreAnalyticInstallInfo();
        }

        public override void Start() {
            // Handlers are attached before StartUpdate so status and progress events for this key
            // reach them from the start.
            CoreService.Instance.DownloadProgress += OnDownloadProgressChanged;
            CoreService.Instance.UpdateStatusChanged += OnUpdateStatusChanged;

            GLog.Info("Starting update: {0}", m_garageUpdate.Key);

            CoreUpdateOptionsDto options = new CoreUpdateOptionsDto() { Priority = CoreUpdatePriority.Required };

            try {
                CoreService.Instance.StartUpdate(m_garageUpdate.Key, options);
            } catch (CoreException e) {
                GLog.Warning("Garage update ({0}): Failed to start", m_garageUpdate.Key);
                GLog.Warning(e);

                // Only a CoreException is caught here. Completion is queued through the dispatcher
                // so it is raised after Start returns, with duringInstall false, so no analytics
                // are sent and StopUpdate is called because the phase is Failed.
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceErrorStartUpdateFailed;
                m_fatalException = e;

                DispatcherHelper.RunAsync(() => OnOperationComplete(false));
                return;
            }

            GLog.Info("Started update: {0}", m_garageUpdate.Key);
        }

        public override void AllowDeviceAccess() {
            // Clearing the flag and setting the event together release the first wait in
            // AwaitAndTransfer.
            m_progress.Barriers &= ~OperationBarrier.WaitingForDeviceLock;
            m_accessAllowed.Set();
        }

        public override void Cancel() {
            m_cancelSource.Cancel();
        }

        public override void Dispose() {
            // Only unhooks the CoreService events. It does not cancel a pending wait.
            Unregister();
        }

        private void AwaitAndTransfer() {
            IClientDevice device;
            try {
                // The device lock is awaited before the device itself. A cancel during either wait
                // marks the operation Canceled and completes it without analytics.
                m_accessAllowed.Wait(m_cancelSource.Token);
                device = WaitForDevice(m_cancelSource.Token);
                m_progress.Barriers &= ~OperationBarrier.WaitingForDevice;
            } catch (OperationCanceledException) {
                GLog.Info("GarageDeviceOperation canceled");
                m_progress.Phase = OperationPhase.Canceled;
                OnOperationComplete(false);
                return;
            }

            GLog.Info("Installing garage content {0}", m_garageUpdate.ContentKey);
            m_progress.Phase = OperationPhase.Copying;

            List<TransferObject> files;

            if (m_garageUpdate.ContentType == CoreGarageContentType.Collection) {
                GLog.Info("Garage content is a collection");
                files = UnzipCollectionFiles(device);
            } else {
                //Any content that isn't a collection is expected to have a 1:1 correspondence between file and data type.
                String contentTypePath = GetDeviceFilePath(device, m_garageUpdate.ContentType.ToString());
                String devicePath = GPath.SafeCombine(contentTypePath, m_garageUpdate.ContentFile.LocalFileName);
                files = new List<TransferObject>() {
                    TransferObject.CreateFileTransferObject(m_garageUpdate.ContentFile.LocalFullPath, devicePath, TransferObject.StorageLocation.Internal)
                };
            }

            DeviceOpErrorCode err = TryTransfer(device, files);
            if (err != DeviceOpErrorCode.None) {
                GLog.Error("GarageDeviceOperation failed with error code {0}", err);
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = err;
            } else {
                m_progress.Phase = OperationPhase.Succeeded;
            }

            // Passes true on both success and failure, so every copy attempt is reported to
            // analytics.
            OnOperationComplete(true);
        }

        private String GetDeviceFilePath(IClientDevice device, String contentType) {
            // Device data types are looked up by the content type's enum name. First throws when
            // none of them has a FilePath.
            IEnumerable<DeviceDataType> dataTypes = device.DataTypes[contentType];
            return dataTypes.First(x => x.FilePath != null).FilePath;
        }

        private List<TransferObject> UnzipCollectionFiles(IClientDevice device) {
            // Bundle entries are extracted next to the downloaded bundle file, and the extracted
            // copies are the sources for the transfer.
            String appSharePath = System.IO.Path.GetDirectoryName(m_garageUpdate.ContentFile.LocalFullPath);

            List<TransferObject> files = new List<TransferObject>();
            // Join keeps each garage update whose Key appears in RelatedKeys, in the order of the
            // repository list.
            List<CoreGarageUpdateDto> availableUpdates = m_updateRepo.GarageUpdates //We can't bundle sub-FWs, so we can just use garage updates. 
                .Join(m_garageUpdate.RelatedKeys, up => up.Key, rel => rel, (update, related) => update)
                .ToList();

            try {
                using (ZipFile zf = ZipFile.Read(m_garageUpdate.ContentFile.LocalFullPath)) {
                    foreach (ZipEntry entry in zf) {
                        // Checked before Extract so that no entry whose name resolves outside
                        // appSharePath is written to disk.
                        if (!IsWithinFolder(appSharePath, entry.FileName)) {
                            GLog.Warning("Skipping garage bundle entry outside of the extraction folder: {0}", entry.FileName);
                            continue;
                        }
                        entry.Extract(appSharePath, ExtractExistingFileAction.OverwriteSilently);
                        // Directory entries are extracted but never added to the transfer list.
                        if (!entry.IsDirectory) {
                            // An entry is matched to a related update by that update's remote file
                            // name, ignoring case.
                            CoreGarageUpdateDto relatedUpdate = availableUpdates.FirstOrDefault(x => x.ContentFile.RemoteFileName.Equals(entry.FileName, StringComparison.InvariantCultureIgnoreCase));
                            // An entry that matches no related update has no content type, so it
                            // is skipped and the other entries go on.
                            if (relatedUpdate == null) {
                                GLog.Warning("Skipping garage bundle entry that matches no related update: {0}", entry.FileName);
                                continue;
                            }
                            // The device folder comes from the related update's content type, not
                            // from the bundle's Collection type.
                            String contentTypePath = GetDeviceFilePath(device, relatedUpdate.ContentType.ToString());
                            String devicePath = GPath.SafeCombine(contentTypePath, entry.FileName);
                            files.Add(TransferObject.CreateFileTransferObject(
                                GPath.SafeCombine(appSharePath, entry.FileName),
                                devicePath, TransferObject.StorageLocation.Internal));
                        }
                    }
                }
            } catch (Exception e) {
                // Any failure while reading, extracting or resolving a path ends the loop. The
                // files gathered so far, possibly none, are still returned and transferred.
                GLog.Error("Unable to extract garage content from bundle");
                GLog.Error(e);
            }

            return files;
        }

        private static Boolean IsWithinFolder(String baseFolder, String entryName) {
            // An empty base folder means the current directory.
            String root = System.IO.Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator stops a sibling such as "C:\shareX" from passing as inside
            // "C:\share".
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
                root += System.IO.Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses ".." segments, and Combine returns a rooted entry name
            // unchanged, so both are caught by the prefix test. For example, base "C:\share" with
            // entry "..\x.img" resolves to "C:\x.img", which fails the test.
            String target = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps copy failures to error codes. The two narrower IOException subclasses are caught
        /// before IOException so they keep their own codes. Exceptions of other types are not
        /// caught here.
        /// </summary>
        private DeviceOpErrorCode TryTransfer(IClientDevice device, List<TransferObject> files) {
            DeviceOpErrorCode resultCode = DeviceOpErrorCode.None;
            try {
                m_deviceIo.TransferFilesToDevice(device.MountPoint, files, TransferProgress);
            } catch (System.IO.FileNotFoundException e) {
                GLog.Error("Error copying garage update to device");
                GLog.Error(e);
                m_fatalException = e;
                resultCode = DeviceOpErrorCode.WriteErrorFileNotFound;
            } catch (System.IO.DirectoryNotFoundException e) {
                GLog.Error("Error copying garage update to device");
                GLog.Error(e);
                m_fatalException = e;
                resultCode = DeviceOpErrorCode.WriteErrorDirectoryNotFound;
            } catch (System.IO.IOException e) {
                GLog.Error("Error copying garage update to device");
                GLog.Error(e);
                m_fatalException = e;
                resultCode = DeviceOpErrorCode.WriteError;
            }
            return resultCode;
        }

        private void OnOperationComplete(Boolean duringInstall) {
            if (duringInstall) {
                if (Progress.Phase == OperationPhase.Succeeded) {
                    m_installInfo.Result = CoreResult.Success;
                } else {
                    m_installInfo.Result = CoreResult.Failure;
                    // The captured exception is preferred. Otherwise the error code's name becomes
                    // the message, as for a Canceled or download failure that has no exception.
                    m_installInfo.Error = m_fatalException != null ? new CoreException(m_fatalException) : new CoreException(Progress.ErrorCode.ToString());
                }

                // A failure to send analytics is logged and reported but does not stop completion.
                try {
                    LogAnalytics();
                } catch (Exception e) {
                    GLog.Warning("Unable to send analytics for update: {0}", m_garageUpdate.Key);
                    GLog.Warning(e);
                    CoreEventReporter.LogHandledExceptionEvent("Caught exception sending analytics", e);
                }
            }

            // Any outcome other than success, including cancellation, tells CoreService to stop
            // the update for this key.
            if (Progress.Phase != OperationPhase.Succeeded) {
                CoreService.Instance.StopUpdate(m_garageUpdate.Key);
            }

            GLog.Info("GarageDeviceOperation completed with error code {0}", m_progress.ErrorCode);
            OnOperationComplete(new OperationCompleteArgs(Progress));
            // Unhooking last means no further CoreService event can reach this operation after
            // completion is raised.
            Unregister();
        }

        private void Unregister() {
            CoreService.Instance.DownloadProgress -= OnDownloadProgressChanged;
            CoreService.Instance.UpdateStatusChanged -= OnUpdateStatusChanged;
        }

        private void LogAnalytics() {
            CoreAnalyticGarageUpdateInfo updateInfo = new CoreAnalyticGarageUpdateInfo();
            updateInfo.ContentType = m_garageUpdate.ContentType;
            updateInfo.DisplayName = m_garageUpdate.DisplayName;
            updateInfo.Id = m_garageUpdate.Id;
            updateInfo.IsFeatured = m_garageUpdate.IsFeatured;

            m_installInfo.InstalledPartNumbers = new List<String>();
            // Both lists are the same empty instance.
            m_installInfo.RemovedPartNumbers = m_installInfo.InstalledPartNumbers;
            m_installInfo.SelectedInstallLocations = CoreInstallLocations.Unit;
            m_installInfo.SupportedInstallLocations = CoreInstallLocations.Unit;
            // Reports the expected size of the content file rather than the bytes the copy
            // counted.
            m_installInfo.TransferredKB = m_garageUpdate.ContentFile.ExpectedKB;
            m_installInfo.Duration.TimeEnded = DateTime.UtcNow;

            CoreEventReporter.LogAnalyticEvent(new CoreUpdateStageEndedEvent() {
                Stage = CoreAnalyticUpdateStage.Install,
                UpdateKey = m_garageUpdate.Key,
                UpdateType = CoreUpdateType.Garage,
                GarageUpdateInfo = updateInfo,
                DeviceInfo = AnalyticDeviceInfo,
                InstallInfo = m_installInfo,
            });
        }

        #region Event Handlers
        /// <summary>
        /// Bytes are turned into whole KB by integer division. For example, 1,572,864 of 3,145,728
        /// bytes gives 1536 of 3072 KB, and a count under 1024 bytes gives 0.
        /// </summary>
        private void TransferProgress(Int64 bytesSent, Int64 total) {
            Int64 kBSent = bytesSent / 1024;
            Int64 kB = total / 1024;

            m_rateCalc.TotalSize = kB;
            m_rateCalc.TotalTransferred = kBSent;
            m_progress.PercentComplete = m_rateCalc.PercentComplete;
            m_progress.TimeRemaining = m_rateCalc.TimeRemaining;
            m_progress.TransferRate = m_rateCalc.TransferRate;
            m_progress.TotalInstallSize = kB;
            m_progress.TotalInstalled = kBSent;
        }

        /// <summary>
        /// Events for other update keys and statuses that are not download statuses are ignored.
        /// </summary>
        private void OnDownloadProgressChanged(CoreUpdateDto update, CoreUpdateStageStatusDto status) {
            if (update.Key.Equals(m_garageUpdate.Key)) {
                if (status is CoreDownloadStatusDto) {
                    CoreDownloadStatusDto dlStatus = status as CoreDownloadStatusDto;
                    // Progress is a fraction, so 0.25 becomes 25 percent.
                    m_progress.PercentComplete = (dlStatus.Progress * 100);
                    m_progress.TransferRate = dlStatus.SpeedKB;
                    m_progress.TimeRemaining = TransferRateCalculator.CalculateTimeRemaining(dlStatus.TotalKB, dlStatus.TransferredKB, dlStatus.SpeedKB);
                    m_progress.TotalDownloadSize = dlStatus.TotalKB;
                    m_progress.TotalDownloaded = dlStatus.TransferredKB;
                }
            }
        }

        /// <summary>
        /// Downloading and Complete both show Preparing, and other stages are ignored. On Complete,
        /// the copy runs on this handler's own thread and blocks it until device access is allowed
        /// and the device is found.
        /// </summary>
        void OnUpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status) {
            if (update.Key.Equals(m_garageUpdate.Key)) {
                if (status.Stage == CoreUpdateStage.Downloading) {
                    m_progress.Phase = OperationPhase.Preparing;
                } else if (status.Stage == CoreUpdateStage.Complete) {
                    m_garageUpdate = update as CoreGarageUpdateDto;
                    m_progress.Phase = OperationPhase.Preparing;
                    m_progress.Barriers &= ~OperationBarrier.WaitingForDownload;
                    AwaitAndTransfer();
                } else if (status.Stage == CoreUpdateStage.Failed) {
                    // A failed download completes with duringInstall false, so no install
                    // analytics are sent.
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.DownloadError;
                    OnOperationComplete(false);
                }
            }

        }
        #endregion
    }
}
