/*
 * Downloads one firmware update through the core service and installs it on a device, reporting
 * progress, barriers and analytics along the way. Start asks the service to begin the update on a
 * background task. AwaitAndInstall then blocks in turn on the download-finished event, the
 * device-access grant and the device connection, and clears the matching barrier flag after each.
 * Before copying, it frees internal space where needed by backing up or deleting device files
 * chosen per market segment, and strips the firmware header under a lock shared by all instances.
 * Service events, the user prompt answer and Cancel feed the same events and cancellation token,
 * and failure, cancellation and success all end in OnOperationComplete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Firmware
{
    public class FirmwareDeviceOperation : BaseDeviceOperation
    {
        private readonly CoreService m_coreService;
        /// <summary>
        /// Set by AllowDeviceAccess once no required operation is left unsucceeded; the worker
        /// waits on it before it touches the device.
        /// </summary>
        private readonly ManualResetEventSlim m_accessAllowed;
        /// <summary>
        /// Set when the service reports this update as Complete; this is the first gate in
        /// AwaitAndInstall.
        /// </summary>
        private readonly ManualResetEventSlim m_downloadFinished;
        /// <summary>
        /// Set by ContinueFirmwareOperationAfterPrompt; only Recreation devices that are short on
        /// space wait on it, in BackupOrDeleteActivities.
        /// </summary>
        private readonly ManualResetEventSlim m_userPrompt;
        /// <summary>
        /// Its token is passed to every blocking wait, so Cancel wakes the worker with
        /// OperationCanceledException.
        /// </summary>
        private readonly CancellationTokenSource m_cancelSource;
        private readonly IDeviceIO m_deviceIo;
        private readonly TransferRateCalculator m_calculator;
        /// <summary>
        /// Not readonly: it is replaced with the service's fresh copy when the download completes,
        /// so later reads of the local path and sizes use that copy.
        /// </summary>
        private CoreSoftwareUpdateDto m_firmware;
        /// <summary>
        /// Guards Start against a second call and tells Cancel whether the worker will report
        /// completion itself.
        /// </summary>
        private bool m_isStarted;
        private readonly CoreAnalyticInstallInfo m_installInfo;
        /// <summary>
        /// Last exception behind a failure; OnOperationComplete wraps it into the analytics error
        /// and falls back to the error code text when it is null.
        /// </summary>
        private Exception m_fatalException;
        /// <summary>
        /// Other operations that must all have reached Succeeded before this one is allowed on the
        /// device; see AllowDeviceAccess.
        /// </summary>
        private readonly List<IDeviceOpProgress> m_requiredOperations;
        /// <summary>
        /// Version already on the device, formatted major.minor, for analytics; it stays null if
        /// the device lists no update file for this part number.
        /// </summary>
        private string m_oldVersion;
        /// <summary>
        /// When false, AwaitAndInstall may restart the device once to make room before installing.
        /// </summary>
        private readonly bool m_isFirstFirmware;
        private readonly DeviceOpProgress m_progress;
        /// <summary>
        /// Static, so header stripping is serialized across all instances in the process, not only
        /// within one operation.
        /// </summary>
        private static readonly object s_stripLock = new object();

        public override IDeviceOpProgress Progress
        {
            get { return m_progress; }
        }

        /// <summary>
        /// True when the update demands a restart or is Critical; either one makes
        /// BackupOrDeleteActivities check space even outside the Recreation segment.
        /// </summary>
        public bool NeedsRestartWithBackup
        {
            get { return m_firmware.IsRestartRequired || m_firmware.ChangeSeverity == CoreSoftwareSeverity.Critical; }
        }

        public FirmwareDeviceOperation(IClientDevice device,
                                       IDeviceIO deviceIo,
                                       CoreService coreService,
                                       CoreSoftwareUpdateDto firmware,
                                       List<IDeviceOpProgress> requiredOperations,
                                       bool isFirstFirmware)
            : base(device, false, true)
        {
            GAssert.ArgumentIsNotNull(() => device);
            GAssert.ArgumentIsNotNull(() => deviceIo);
            GAssert.ArgumentIsNotNull(() => coreService);
            GAssert.ArgumentIsNotNull(() => firmware);

            m_deviceIo = deviceIo;
            m_coreService = coreService;
            m_firmware = firmware;
            m_requiredOperations = requiredOperations;
            m_isFirstFirmware = isFirstFirmware;

            // Sizes are in KB, taken from the expected file size until live download and transfer
            // figures replace them. The operation starts blocked on both the download and the
            // device lock.
            m_progress = new DeviceOpProgress(null)
                             {
                                 Type = DeviceOpType.SoftwareUpdate,
                                 DisplayName = firmware.IsPrimaryFirmware ? Properties.Resources.Firmware : firmware.DisplayName,
                                 DisplayDescription = new List<string> { Properties.Resources.InstallingFirmware },
                                 Version = firmware.Version,
                                 Key = firmware.Key,
                                 TotalDownloadSize = firmware.SoftwareFile.ExpectedKB,
                                 TotalInstallSize = firmware.SoftwareFile.ExpectedKB,
                                 Phase = OperationPhase.NotStarted,
                                 Barriers = OperationBarrier.WaitingForDownload | OperationBarrier.WaitingForDeviceLock,
                                 NeedsRestart = firmware.IsRestartRequired
                             };

            // A device that is already offline adds a third barrier; OnUpdateDevice keeps this
            // flag in step with later connection changes.
            if (!device.IsConnected)
            {
                m_progress.Barriers |= OperationBarrier.WaitingForDevice;
            }

            m_accessAllowed = new ManualResetEventSlim();
            m_cancelSource = new CancellationTokenSource();
            m_downloadFinished = new ManualResetEventSlim();
            m_userPrompt = new ManualResetEventSlim();
            m_calculator = new TransferRateCalculator();
            m_installInfo = new CoreAnalyticInstallInfo();

            // Status changes drive the download gate and download failure, and progress events
            // feed the download figures. Both handlers filter on the firmware key, so one service
            // can serve several operations.
            m_coreService.UpdateStatusChanged += CoreServiceUpdateStatusChanged;
            m_coreService.DownloadProgress += CoreServiceDownloadProgress;
        }

        /// <summary>
        /// Either cancels the whole operation or releases the worker waiting in
        /// BackupOrDeleteActivities; the WaitingForUserInput barrier shows when this answer is
        /// awaited.
        /// </summary>
        public void ContinueFirmwareOperationAfterPrompt(bool cancel)
        {
            if (cancel)
            {
                Cancel();
                return;
            }
            m_userPrompt.Set();
        }

        /// <summary>
        /// Picks files to back up and delete so that firmwareSize bytes fit;
        /// BackupForFirmwareUpdate uses it for market segments not handled separately. Active voice
        /// files and prom images are never chosen.
        /// </summary>
        public List<string> GetFilesToBackup(IClientDevice device, long firmwareSize)
        {
            var filesToBackup = new List<string>();
            // If the firmware file already exists and is at least as large as the need,
            // overwriting it frees enough space, so nothing is backed up.
            if (m_deviceIo.FileExistsInternal(device.MountPoint, m_firmware.FilePathOnDevice)
                && GetSize(device, m_firmware.FilePathOnDevice) >= firmwareSize)
            {
                GLog.Info("Replacing firmware file, no need to backup");
                return filesToBackup;
            }
            var allFiles = m_deviceIo.EnumerateInternal(device.MountPoint, string.Empty, true).ToList();
            var promFiles = Utilities.GetPromFiles(device).ToList();
            var largeFiles = GetFilesLargerOrEqualToFirmware(device, allFiles, promFiles, firmwareSize);
            // The list is sorted smallest first. That file is taken alone if it is at most twice
            // the need, e.g. 18 MB for a 10 MB need; a 25 MB file is passed over for now.
            if (largeFiles.Any() && largeFiles.First().Bytes <= firmwareSize * 2)
            {
                filesToBackup.Add(largeFiles.First().Path);
                return filesToBackup;
            }
            var smallFiles = GetFilesSmallerThanFirmware(device, allFiles, promFiles, firmwareSize);
            var accumulatedSize = 0L;
            // Small files are taken largest first until their sum reaches the need: 6, 3 and 2 MB
            // against a 10 MB need stop at 11 MB.
            while (smallFiles.Any() && accumulatedSize < firmwareSize)
            {
                accumulatedSize += smallFiles.First().Bytes;
                filesToBackup.Add(smallFiles.First().Path);
                smallFiles.RemoveAt(0);
                if (accumulatedSize >= firmwareSize)
                {
                    return filesToBackup;
                }
            }
            // The small files together fell short, so the smallest large file is used after all,
            // even when it is over twice the need. With no large file either, IOException follows.
            if (largeFiles.Any())
            {
                filesToBackup.Clear();
                filesToBackup.Add(largeFiles.First().Path);
                return filesToBackup;
            }
            throw new IOException("Insufficient space for firmware install");
        }

        /// <summary>
        /// Used for Automotive devices. It picks one prom image to give up: the largest whose size
        /// is strictly above firmwareSize. Entries without a path or name, and those whose size
        /// cannot be read, are skipped; if nothing qualifies, IOException is thrown.
        /// </summary>
        public List<string> GetMapFilesToBackup(IClientDevice device, long firmwareSize)
        {
            var file = string.Empty;
            long deviceFileSize = 0;
            // get all the images
            var promFiles = Utilities.GetPromFiles(device).ToList();
            foreach (var promFile in promFiles)
            {
                if (string.IsNullOrWhiteSpace(promFile.FilePath) || string.IsNullOrWhiteSpace(promFile.FileName))
                {
                    continue;
                }
                var path = Path.Combine(promFile.FilePath, promFile.FileName);
                // if the size of the image is > firmware, replace the largest one
                try
                {
                    var curfilesize = m_deviceIo.FileSizeInternal(device.MountPoint, path);
                    if (curfilesize > firmwareSize
                        && curfilesize > deviceFileSize)
                    {
                        deviceFileSize = curfilesize;
                        file = path;
                    }
                }
                catch (IOException e)
                {
                    GLog.Warning("Unable to determine size of prom file: {0}", path);
                    GLog.Warning(e);
                }
            }
            if (string.IsNullOrWhiteSpace(file))
            {
                throw new IOException("Insufficient space for firmware install");
            }
            return new List<string> { file };
        }

        /// <summary>
        /// Detaches the status handler subscribed in the constructor, so later status events from
        /// the service no longer reach this operation.
        /// </summary>
        public override void Dispose()
        {
            m_coreService.UpdateStatusChanged -= CoreServiceUpdateStatusChanged;
        }

        /// <summary>
        /// Worker body that Start runs after StartUpdate succeeds. The three waits come in a fixed
        /// order, so the device is touched only after the download, the access grant and the
        /// connection. Failures before the copy complete with duringInstall false and send no
        /// install analytics; a copy that fails or succeeds completes with true.
        /// </summary>
        private void AwaitAndInstall()
        {
            try
            {
                var errorCode = DeviceOpErrorCode.None;

                GLog.Info("{0}: waiting for download", m_firmware.Key);
                m_downloadFinished.Wait(m_cancelSource.Token);
                m_progress.Barriers &= ~OperationBarrier.WaitingForDownload;

                GLog.Info("{0}: waiting for access", m_firmware.Key);
                m_accessAllowed.Wait(m_cancelSource.Token);
                m_progress.Barriers &= ~OperationBarrier.WaitingForDeviceLock;

                GLog.Info("{0}: waiting for device", m_firmware.Key);
                // WaitForDevice returns the connected device, and its MountPoint is used for every
                // device call below.
                var device = WaitForDevice(m_cancelSource.Token);
                m_progress.Barriers &= ~OperationBarrier.WaitingForDevice;
                m_progress.Phase = OperationPhase.Preparing;
                m_installInfo.Duration.TimeStarted = DateTime.UtcNow;

                // Pre-install free space is only for analytics; a read failure is logged and does
                // not stop the install.
                try
                {
                    m_installInfo.PreInstallFreeKB = m_deviceIo.FreeInternalSpace(device.MountPoint) / 1024;
                }
                catch (IOException e)
                {
                    GLog.Error(e);
                }

                // Frees space first. Any error fails the operation here, before the header is
                // stripped or anything is copied.
                errorCode = BackupOrDeleteActivities(device);
                if (errorCode != DeviceOpErrorCode.None)
                {
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = errorCode;
                    OnOperationComplete(false);
                    return;
                }

                // Applies only when this is not the first firmware and free bytes are still below
                // the expected size; e.g. ExpectedKB 20480 needs 20,971,520 bytes. The device is
                // restarted, or the user is asked to restart it when RestartDevice returns false,
                // and space is then freed again on the reconnected device.
                if (!m_isFirstFirmware
                    && m_deviceIo.FreeInternalSpace(device.MountPoint) < m_firmware.SoftwareFile.ExpectedKB * 1024)
                {
                    GLog.Info("Not enough space to fit firmware {0}, restarting to try to consume already transfered firmware.", m_firmware.PartNumber);

                    if (!RestartDevice(m_deviceIo))
                    {
                        m_progress.Barriers |= OperationBarrier.WaitingForUserRestart;
                    }

                    // wait for device
                    try
                    {
                        // Cancellation during this wait is caught here and ends the operation as
                        // Canceled, the same result the outer handler gives.
                        device = WaitForDevice(m_cancelSource.Token);
                        GLog.Info("Device reconnected");
                        m_progress.Barriers &= ~OperationBarrier.WaitingForDevice;
                        m_progress.Barriers &= ~OperationBarrier.WaitingForUserRestart;
                    }
                    catch (OperationCanceledException)
                    {
                        m_progress.Phase = OperationPhase.Canceled;
                        OnOperationComplete(false);
                        return;
                    }
                    errorCode = BackupOrDeleteActivities(device);
                    if (errorCode != DeviceOpErrorCode.None)
                    {
                        m_progress.Phase = OperationPhase.Failed;
                        m_progress.ErrorCode = errorCode;
                        OnOperationComplete(false);
                        return;
                    }
                }

                string devicePath;
                ushort firmwareRegion;
                // Catch order matters: FileNotFoundException and DirectoryNotFoundException derive
                // from IOException, so they must come first to get their own error codes. A format
                // failure maps to a verification failure.
                lock(s_stripLock)
                {
                    try
                    {
                        // Returns the firmware region number, which becomes the device path on
                        // some storage types below.
                        firmwareRegion = FirmwareHelper.StripFirmwareHeader(m_firmware.SoftwareFile.LocalFullPath);
                    }
                    catch (FileFormatException e)
                    {
                        m_progress.Phase = OperationPhase.Failed;
                        m_progress.ErrorCode = DeviceOpErrorCode.DownloadErrorVerificationFailed;
                        m_fatalException = e;
                        GLog.Error("Error validating firmware file");
                        GLog.Error(e);
                        OnOperationComplete(false);
                        return;
                    }
                    catch (FileNotFoundException e)
                    {
                        m_progress.Phase = OperationPhase.Failed;
                        m_progress.ErrorCode = DeviceOpErrorCode.WriteErrorFileNotFound;
                        m_fatalException = e;
                        GLog.Error("Error validating firmware file");
                        GLog.Error(e);
                        OnOperationComplete(false);
                        return;
                    }
                    catch (DirectoryNotFoundException e)
                    {
                        m_progress.Phase = OperationPhase.Failed;
                        m_progress.ErrorCode = DeviceOpErrorCode.WriteErrorDirectoryNotFound;
                        m_fatalException = e;
                        GLog.Error("Error validating firmware file");
                        GLog.Error(e);
                        OnOperationComplete(false);
                        return;
                    }
                    catch (IOException e)
                    {
                        m_progress.Phase = OperationPhase.Failed;
                        m_progress.ErrorCode = DeviceOpErrorCode.WriteError;
                        m_fatalException = e;
                        GLog.Error("Error validating firmware file");
                        GLog.Error(e);
                        OnOperationComplete(false);
                        return;
                    }
                }

                // For NonMountable, Mountable and DiskMode storage the target is the region number
                // as text, e.g. region 5 becomes "5". Other storage types write to the update's
                // own device path.
                if (device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.NonMountable
                    || device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.Mountable
                    || device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.DiskMode)
                {
                    devicePath = firmwareRegion.ToString();
                }
                else
                {
                    devicePath = m_firmware.FilePathOnDevice;
                }

                // Size of the file about to be replaced, in KB, recorded as removed for analytics.
                if (m_deviceIo.FileExistsInternal(device.MountPoint, devicePath))
                {
                    m_installInfo.RemovedFilesKB = m_deviceIo.FileSizeInternal(device.MountPoint, devicePath) / 1024;
                }

                // The first update file listed for this part number supplies the old version; e.g.
                // major 3 and minor 20 give 3.20.
                var existingUpdateFile = device.UpdateFiles[m_firmware.PartNumber].FirstOrDefault();
                if (existingUpdateFile != null)
                {
                    m_oldVersion = string.Format("{0}.{1}", existingUpdateFile.MajorVersion, existingUpdateFile.MinorVersion);
                }

                // Resets the figures so the install phase reports its own rate and percentage, not
                // those left over from the download.
                m_calculator.Reset();
                m_progress.ResetProgress();
                m_progress.Phase = OperationPhase.Copying;
                errorCode = InstallFirmware(device, m_firmware.SoftwareFile.LocalFullPath, devicePath);
                m_installInfo.Duration.TimeEnded = DateTime.UtcNow;

                // A failed copy completes with duringInstall true, so analytics record the
                // failure.
                if (errorCode != DeviceOpErrorCode.None)
                {
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = errorCode;
                    OnOperationComplete(true);
                    return;
                }
                m_progress.Phase = OperationPhase.Succeeded;
                // If marking the update complete fails, success is not undone; the failure is only
                // logged, and the downloaded update is deleted either way.
                try
                {
                    GLog.Info("FirmwareDeviceOperation ({0}): CompleteDeviceUpdate", m_firmware.Key);
                    m_coreService.CompleteDeviceUpdate(m_firmware.Key);
                }
                catch (Exception e)
                {
                    GLog.Warning("CoreService failed to mark the update as complete: {0}", m_firmware.Key);
                    GLog.Warning(e);
                }
                m_coreService.DeleteUpdate(m_firmware.Key);
                OnOperationComplete(true);
            }
            catch (OperationCanceledException)
            {
                m_progress.Phase = OperationPhase.Canceled;
                OnOperationComplete(false);
            }
            catch (IOException e)
            {
                // A device read error outside the handled steps, e.g. the free space check after
                // freeing files, still ends the operation.
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.ReadError;
                m_fatalException = e;
                GLog.Error(e);
                OnOperationComplete(false);
            }
        }

        /// <summary>
        /// Copies the local firmware file to devicePath in internal storage, streams progress
        /// through ProgressDelegate and saves the observed transfer rate for later estimates. Only
        /// an IOException is turned into WriteError. Free space after the attempt is recorded for
        /// analytics whether or not the copy worked.
        /// </summary>
        private DeviceOpErrorCode InstallFirmware(IClientDevice device, string computerPath, string devicePath)
        {
            var errorCode = DeviceOpErrorCode.None;

            try
            {
                // Captured before the copy: every part number on the device. LogAnalytics later
                // removes this firmware's own part number from it.
                m_installInfo.UnaffectedPartNumbers = device.UpdateFiles.Select(x => x.Key).ToList();
                var transferObject = TransferObject.CreateFileTransferObject(computerPath, devicePath, TransferObject.StorageLocation.Internal);
                m_deviceIo.TransferFileToDevice(device.MountPoint, transferObject, ProgressDelegate);
                m_calculator.SaveHistoricalTransferRate(m_coreService, UnitID);
            }
            catch (IOException e)
            {
                m_fatalException = e;
                GLog.Error("Error transferring firmware to device");
                GLog.Error(e);
                errorCode = DeviceOpErrorCode.WriteError;
            }
            try
            {
                m_installInfo.PostInstallFreeKB = m_deviceIo.FreeInternalSpace(device.MountPoint) / 1024;
            }
            catch (IOException e)
            {
                GLog.Error(e);
            }
            return errorCode;
        }

        /// <summary>
        /// Picks the oldest activity files, by creation date, whose sizes add up to strictly more
        /// than firmwareSize, which is the space still needed. With 7 MB still needed and files
        /// of 4 then 5 MB, both go (9 MB &gt; 7 MB). If all files together are not enough, this
        /// throws IOException.
        /// </summary>
        private List<string> GetActivityFilesToBackup(IClientDevice device, long firmwareSize)
        {
            var fileNames = new List<string>();
            // Only data types with these names are searched, and only those the device declares.
            var activityExtensions = new List<string>
                                         {
                                             "FIT_TYPE_4",
                                             "FitnessHistory"
                                         };
            foreach (var extension in activityExtensions.Where(x => device.DataTypes.Contains(x)))
            {
                var deviceDataType = device.DataTypes[extension].FirstOrDefault();
                if (deviceDataType == null)
                {
                    continue;
                }
                // Lists the type's folder without recursion and keeps the names that the data type
                // matches.
                var files = m_deviceIo.EnumerateInternal(device.MountPoint, deviceDataType.FilePath, false);
                foreach (var file in files)
                {
                    if (deviceDataType.MatchesFile(file))
                    {
                        fileNames.Add(file);
                    }
                }
            }
            // Reads each file's creation date from the device to put the oldest first.
            var sortedFiles = fileNames.OrderBy(x => m_deviceIo.GetFileAttributesInternal(device.MountPoint, x).CreationDate);
            var filesToBackup = new List<string>();
            var size = 0L;
            // The file that pushes the sum past the need is the last one taken.
            foreach (var file in sortedFiles)
            {
                size += m_deviceIo.FileSizeInternal(device.MountPoint, file);
                filesToBackup.Add(file);
                if (size > firmwareSize)
                {
                    break;
                }
            }
            // Also reached when no file matched: size stays 0, and since 0 is not above a positive
            // need, IOException follows.
            if (size > firmwareSize)
            {
                return filesToBackup;
            }
            throw new IOException("Insufficient space for firmware install");
        }

        /// <summary>
        /// Checks whether the firmware fits and frees space if it does not. Only Recreation devices
        /// or updates that need a restart with backup are checked; all others return None without
        /// measuring. A read error while measuring gives ReadError.
        /// </summary>
        private DeviceOpErrorCode BackupOrDeleteActivities(IClientDevice device)
        {
            // ANT and Dorleren-mode mount points skip all space handling.
            if (device.MountPoint.IsAnt()
                || device.MountPoint.IsDorlerenMode())
            {
                return DeviceOpErrorCode.None;
            }
            var errorCode = DeviceOpErrorCode.None;
            if (device.MarketSegment == CoreMarketSegment.Recreation
                || NeedsRestartWithBackup)
            {
                // get a guess at the remaining space
                long remainingSpace;
                try
                {
                    remainingSpace = m_deviceIo.FreeInternalSpace(device.MountPoint);
                    // An existing firmware file will be overwritten, so its size counts as
                    // available. Example: 15 MB free plus a 3 MB old file gives 18 MB; with 20 MB
                    // expected, 2 MB must be freed.
                    if (m_deviceIo.FileExistsInternal(device.MountPoint, m_firmware.FilePathOnDevice))
                    {
                        remainingSpace += m_deviceIo.FileSizeInternal(device.MountPoint, m_firmware.FilePathOnDevice);
                    }
                }
                catch (IOException e)
                {
                    GLog.Warning("Unable to calculate available internal space");
                    GLog.Warning(e);
                    return DeviceOpErrorCode.ReadError;
                }
                var spaceNeeded = (m_firmware.SoftwareFile.ExpectedKB * 1024) - remainingSpace;
                // A result of zero or less means the firmware already fits, and no file is
                // touched.
                if (spaceNeeded > 0)
                {
                    // Recreation devices lose activity files, so the worker blocks until the user
                    // confirms through ContinueFirmwareOperationAfterPrompt or cancels.
                    if (device.MarketSegment == CoreMarketSegment.Recreation)
                    {
                        m_progress.Barriers |= OperationBarrier.WaitingForUserInput;
                        m_userPrompt.Wait(m_cancelSource.Token);
                        m_progress.Barriers &= ~OperationBarrier.WaitingForUserInput;
                    }
                    errorCode = BackupForFirmwareUpdate(device, spaceNeeded);
                }
            }
            return errorCode;
        }

        /// <summary>
        /// firmwareSize is the shortfall in bytes passed from BackupOrDeleteActivities. The files
        /// chosen depend on the market segment. Automotive gives up one map image, and the default
        /// segments use GetFilesToBackup; both copy the files to the backup folder and flag a
        /// restart. Recreation and OutdoorRecreationSmartWatch delete old activity files without
        /// copying them.
        /// </summary>
        private DeviceOpErrorCode BackupForFirmwareUpdate(IClientDevice device, long firmwareSize)
        {
            long spaceNeeded;
            try
            {
                // Free space in KB. The firmwareSize argument is already the shortfall beyond it.
                spaceNeeded = (m_deviceIo.FreeInternalSpace(device.MountPoint) / 1024); // KB
            }
            catch (IOException e)
            {
                GLog.Warning("Unable to calculate available internal space");
                GLog.Warning(e);
                return DeviceOpErrorCode.ReadError;
            }
            if (firmwareSize > 0)
            {
                GLog.Info("Backing up for firmware update");
                // Backups are grouped per unit under the firmware backup folder.
                var backupDestinationFolder = Path.Combine(Constants.FirmwareBackupFolder, UnitID.ToString());
                var shouldBackup = true;
                try
                {
                    List<string> filesToBackup;
                    switch(device.MarketSegment)
                    {
                        case CoreMarketSegment.Automotive:
                            filesToBackup = GetMapFilesToBackup(device, firmwareSize);
                            m_progress.NeedsRestart = true;
                            break;
                        case CoreMarketSegment.Recreation:
                        case CoreMarketSegment.OutdoorRecreationSmartWatch:
                            filesToBackup = GetActivityFilesToBackup(device, firmwareSize);
                            shouldBackup = false;
                            break;
                        default:
                            filesToBackup = GetFilesToBackup(device, firmwareSize);
                            m_progress.NeedsRestart = true;
                            break;
                    }

                    foreach (var file in filesToBackup)
                    {
                        if (shouldBackup)
                        {
                            GLog.Info("Backing up {0} at {1}", file, backupDestinationFolder);
                            // The file's folder part is found by removing its name from the path,
                            // and that folder is recreated under the backup folder before the
                            // copy.
                            var filename = Path.GetFileName(file);
                            var path = file.Replace(filename, string.Empty);
                            var newFolder = Path.Combine(backupDestinationFolder, path);
                            Directory.CreateDirectory(newFolder);
                            var fileFullPath = Path.Combine(newFolder, filename);
                            DeviceRestorer.CopyDeviceFileToComputer(m_deviceIo, device, file, fileFullPath);
                        }
                        else
                        {
                            GLog.Info("Removing file {0}", file, backupDestinationFolder);
                        }
                        // Deletion follows the copy, so if a copy throws, that file and every file
                        // after it stay on the device.
                        m_deviceIo.DeleteFileInternal(device.MountPoint, file);
                    }
                    GLog.Info("Firmware backup successful");
                }
                catch (FileNotFoundException e)
                {
                    m_fatalException = e;
                    GLog.Error("Error backing up for firmware update");
                    GLog.Error(e);
                    return DeviceOpErrorCode.WriteErrorFileNotFound;
                }
                catch (DirectoryNotFoundException e)
                {
                    m_fatalException = e;
                    GLog.Error("Error backing up for firmware update");
                    GLog.Error(e);
                    return DeviceOpErrorCode.WriteErrorDirectoryNotFound;
                }
                catch (IOException e)
                {
                    m_fatalException = e;
                    GLog.Error("Error backing up for firmware update");
                    GLog.Error(e);
                    return DeviceOpErrorCode.WriteError;
                }
            }
            return DeviceOpErrorCode.None;
        }

        /// <summary>
        /// Transfer callback in bytes. Integer division to KB drops the remainder, so 1,500 bytes
        /// shows as 1 KB.
        /// </summary>
        private void ProgressDelegate(long sent, long total)
        {
            var sentKB = sent / 1024;
            var totalKB = total / 1024;
            m_progress.TotalInstallSize = totalKB;
            m_progress.TotalInstalled = sentKB;
            UpdateProgress(sentKB, totalKB);
        }

        /// <summary>
        /// Shared by download and install progress. A rate of exactly 0.0 means no rate was
        /// supplied, and the calculator's own estimate is used; the download path passes the
        /// service's speed instead. Time left and percentage always come from the calculator.
        /// </summary>
        private void UpdateProgress(long sent, long total, double rate = 0.0)
        {
            m_calculator.TotalTransferred = sent;
            m_calculator.TotalSize = total;

            m_progress.TransferRate = rate.Equals(0.0) ? m_calculator.TransferRate : rate;
            m_progress.TimeRemaining = m_calculator.TimeRemaining;
            m_progress.PercentComplete = m_calculator.PercentComplete;
        }

        private long GetSize(IClientDevice device, string path)
        {
            return m_deviceIo.FileSizeInternal(device.MountPoint, path);
        }

        // returns list from smallest to largest size
        private List<DeviceFile> GetFilesLargerOrEqualToFirmware(IClientDevice device, List<string> allFiles, List<DeviceUpdateFile> promFiles, long firmwareSize)
        {
            var allFilesWithSizes = new List<DeviceFile>();
            foreach (var file in allFiles)
            {
                var fileSize = GetSize(device, file);
                if (fileSize >= firmwareSize)
                {
                    if (!device.ActiveVoices.Any(x => Path.GetFullPath(x).Equals(Path.GetFullPath(file), StringComparison.InvariantCultureIgnoreCase)))
                    {
                        if (!promFiles.Any(x => Path.GetFullPath(Path.Combine(x.FilePath, x.FileName)).Equals(Path.GetFullPath(file), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            allFilesWithSizes.Add(new DeviceFile(file, fileSize));
                        }
                    }
                }
            }
            return allFilesWithSizes.OrderBy(x => x.Bytes).ToList();
        }

        // returns list from largest to smallest size
        private List<DeviceFile> GetFilesSmallerThanFirmware(IClientDevice device, List<string> allFiles, List<DeviceUpdateFile> promFiles, long firmwareSize)
        {
            var allFilesWithSizes = new List<DeviceFile>();
            foreach (var file in allFiles)
            {
                var fileSize = GetSize(device, file);
                if (fileSize < firmwareSize)
                {
                    if (!device.ActiveVoices.Any(x => Path.GetFullPath(x).Equals(Path.GetFullPath(file), StringComparison.InvariantCultureIgnoreCase)))
                    {
                        if (!promFiles.Any(x => Path.GetFullPath(Path.Combine(x.FilePath, x.FileName)).Equals(Path.GetFullPath(file), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            allFilesWithSizes.Add(new DeviceFile(file, fileSize));
                        }
                    }
                }
            }
            return allFilesWithSizes.OrderByDescending(x => x.Bytes).ToList();
        }

        /// <summary>
        /// Can be called only once; a second call throws. The work runs on a background task: the
        /// service is asked to start the update with Required priority, and a CoreException there
        /// ends the operation as Failed before any waiting.
        /// </summary>
        public override void Start()
        {
            if (m_isStarted)
            {
                throw new InvalidOperationException("operation has already been started");
            }
            m_isStarted = true;

            // don't wait for the task to complete
            Task.Factory.StartNew(() =>
            {
                var opts = new CoreUpdateOptionsDto { Priority = CoreUpdatePriority.Required };
                m_progress.ResetProgress();
                try
                {
                    m_coreService.StartUpdate(m_firmware.Key, opts);
                }
                catch (CoreException e)
                {
                    GLog.Warning("Firmware update ({0}): Failed to start", m_firmware.Key);
                    GLog.Warning(e);
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceErrorStartUpdateFailed;
                    m_fatalException = e;
                    OnOperationComplete(false);
                    return;
                }
                AwaitAndInstall();
            });
        }

        /// <summary>
        /// Grants device access only when every required operation has Succeeded, which an empty
        /// list also passes. Otherwise this operation is cancelled instead of left waiting.
        /// </summary>
        public override void AllowDeviceAccess()
        {
            if (m_requiredOperations.Any(x => x.Phase != OperationPhase.Succeeded))
            {
                Cancel();
                return;
            }
            m_accessAllowed.Set();
        }

        public override void Cancel()
        {
            GLog.Info("Firmware install canceled");
            // Wakes any blocked Wait with OperationCanceledException. Once started, the worker
            // reports completion; before that it is reported here.
            m_cancelSource.Cancel();
            if (!m_isStarted)
            {
                OnOperationComplete(false);
            }
        }

        /// <summary>
        /// Keeps the WaitingForDevice barrier in step with connection changes for display; the
        /// worker itself waits through WaitForDevice.
        /// </summary>
        protected override void OnUpdateDevice(IClientDevice device)
        {
            if (device.IsConnected)
            {
                m_progress.Barriers &= ~OperationBarrier.WaitingForDevice;
                return;
            }
            m_progress.Barriers |= OperationBarrier.WaitingForDevice;
        }

        /// <summary>
        /// On Complete, the update is fetched again from the service so later steps use its current
        /// details, and the download gate opens. On Failed, the operation ends with a download
        /// error. Other stages and other keys are ignored.
        /// </summary>
        private void CoreServiceUpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status)
        {
            if (update.Key == m_firmware.Key && status.Stage == CoreUpdateStage.Complete)
            {
                m_firmware = m_coreService.GetUpdate(m_firmware.Key) as CoreSoftwareUpdateDto;
                m_progress.Barriers &= ~OperationBarrier.WaitingForDownload;
                m_downloadFinished.Set();
            }
            else if (update.Key == m_firmware.Key && status.Stage == CoreUpdateStage.Failed)
            {
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.DownloadError;
                OnOperationComplete(false);
            }
        }

        /// <summary>
        /// Download figures arrive from the service in KB, and the service's speed is passed
        /// through to UpdateProgress.
        /// </summary>
        private void CoreServiceDownloadProgress(CoreUpdateDto update, CoreDownloadStatusDto status)
        {
            if (update.Key != m_firmware.Key)
            {
                return;
            }
            m_progress.TotalDownloaded = status.TransferredKB;
            m_progress.TotalDownloadSize = status.TotalKB;
            UpdateProgress(status.TransferredKB, status.TotalKB, status.SpeedKB);
        }

        /// <summary>
        /// Common exit for the outcomes in this class. Barriers are cleared first so nothing still
        /// looks blocked. Install analytics are sent only when duringInstall is true, and a failure
        /// to send them is logged and reported, not thrown. Any phase other than Succeeded stops
        /// the update in the service before the completion event is raised.
        /// </summary>
        private void OnOperationComplete(bool duringInstall)
        {
            m_progress.Barriers = OperationBarrier.None;

            if (duringInstall)
            {
                if (Progress.Phase == OperationPhase.Succeeded)
                {
                    m_installInfo.Result = CoreResult.Success;
                }
                else
                {
                    m_installInfo.Result = CoreResult.Failure;
                    // Prefers the stored exception; otherwise the error code's name becomes the
                    // message.
                    m_installInfo.Error = m_fatalException != null ? new CoreException(m_fatalException) : new CoreException(Progress.ErrorCode.ToString());
                    GLog.Error("FirmwareDeviceOperation ({0}): OperationComplete: Failed", m_firmware.Key);
                    GLog.Error(m_installInfo.Error);
                }
                try
                {
                    LogAnalytics();
                }
                catch(Exception e)
                {
                    GLog.Warning("Unable to send analytics for update: {0}", m_firmware.Key);
                    GLog.Warning(e);
                    CoreEventReporter.LogHandledExceptionEvent("Caught exception sending analytics", e);
                }

            }
            if (Progress.Phase != OperationPhase.Succeeded)
            {
                m_coreService.StopUpdate(m_firmware.Key);
            }
            OnOperationComplete(new OperationCompleteArgs(Progress));
        }

        /// <summary>
        /// Builds the install-stage event. Installed and removed part numbers are both this
        /// firmware's own part and share one list, and the transferred size is the expected KB, not
        /// the measured count.
        /// </summary>
        private void LogAnalytics()
        {
            var firmwareInfo = new CoreAnalyticSoftwareUpdateInfo
                                   {
                                       DisplayName = m_firmware.DisplayName,
                                       NewVersion = m_firmware.Version,
                                       OldVersion = m_oldVersion,
                                       PartNumber = m_firmware.PartNumber
                                   };
            m_installInfo.InstalledPartNumbers = new List<string> { m_firmware.PartNumber };
            m_installInfo.RemovedPartNumbers = m_installInfo.InstalledPartNumbers;
            m_installInfo.SelectedInstallLocations = CoreInstallLocations.Unit;
            m_installInfo.SupportedInstallLocations = CoreInstallLocations.Unit;
            m_installInfo.TransferredKB = m_firmware.SoftwareFile.ExpectedKB;
            // Removing this part leaves only the other parts captured in InstallFirmware as
            // unaffected.
            m_installInfo.UnaffectedPartNumbers.Remove(m_firmware.PartNumber);

            var updateStageEndedEvent = new CoreUpdateStageEndedEvent
                                            {
                                                Stage = CoreAnalyticUpdateStage.Install,
                                                UpdateKey = m_firmware.Key,
                                                UpdateType = CoreUpdateType.Software,
                                                SoftwareUpdateInfo = firmwareInfo,
                                                DeviceInfo = AnalyticDeviceInfo,
                                                InstallInfo = m_installInfo
                                            };

            CoreEventReporter.LogAnalyticEvent(updateStageEndedEvent);
        }
    }
}
