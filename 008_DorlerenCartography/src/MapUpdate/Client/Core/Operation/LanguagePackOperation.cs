/*
 * Downloads the map and software files of one language pack through the core service, one file at
 * a time, then copies them all to the device and records the pack there. Start queues the first
 * download on a worker task, which blocks until AllowDeviceAccess releases it. After that, the
 * core service's status events drive the rest: each completion starts the next Preparing file
 * until every file is Waiting. The last completion then runs the device wait, the file transfer
 * and the completion report on the event's thread. The shared DeviceOpProgress object carries
 * phase, barriers, error code and download or install figures, and OnOperationComplete clears the
 * barriers and notifies the base class when the operation ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Firmware;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    public class LanguagePackOperation : BaseDeviceOperation
    {
        /// <summary>
        /// Performs the final copy to the device mount point, and is passed to LanguagePackHelper
        /// on success so the pack can be recorded on the device.
        /// </summary>
        private readonly IDeviceIO m_deviceIO;

        /// <summary>
        /// Source of the downloads and of the DownloadProgress and UpdateStatusChanged events that
        /// the constructor subscribes to; Dispose detaches those handlers again.
        /// </summary>
        private readonly CoreService m_coreService;

        private readonly GLogWriter m_logger;
        /// <summary>
        /// Manual-reset gate set by AllowDeviceAccess; because it stays set, only the first
        /// TryDownloadNextFile call can block on it, and later calls from VerifyLanguagePackState
        /// pass straight through.
        /// </summary>
        private readonly ManualResetEventSlim m_accessAllowed;
        /// <summary>
        /// Set once every language file has reached Waiting, right before WaitAndInstall is called,
        /// so that method's wait on it does not hold up the install.
        /// </summary>
        private readonly ManualResetEventSlim m_downloadFinished;
        /// <summary>
        /// Cancelled by Cancel; its token aborts the access wait, the download wait and the device
        /// wait, and each of those turns the cancellation into a Canceled completion.
        /// </summary>
        private readonly CancellationTokenSource m_cancelSource;

        private readonly LanguagePack m_languagePack;
        /// <summary>
        /// Tracks the device copy in KB for ProgressDelegate; download progress does not use it.
        /// </summary>
        private readonly TransferRateCalculator m_rateCalc;

        /// <summary>
        /// Sum in KB of the files whose download already completed, added to the current file's
        /// live figure in ServiceDownloadProgressChanged.
        /// </summary>
        private long m_totalDownloaded;
        /// <summary>
        /// Guards Start so that a second call throws InvalidOperationException.
        /// </summary>
        private bool m_hasStarted;

        /// <summary>
        /// The file whose core service update was started most recently; Cancel stops it, and
        /// download progress events are ignored while it is null.
        /// </summary>
        private ILanguageFile m_currentlyDownloadingFile;
        private readonly DeviceOpProgress m_progress;

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguagePackOperation" /> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="coreService">The core service.</param>
        /// <param name="languagePack">The language pack.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="deviceIO">The device IO.</param>
        public LanguagePackOperation(IClientDevice device, CoreService coreService, LanguagePack languagePack, GLogWriter logger, IDeviceIO deviceIO)
            : base(device, false, true)
        {
            GAssert.ArgumentIsNotNull(() => coreService, "coreService");
            GAssert.ArgumentIsNotNull(() => languagePack, "languagePack");
            GAssert.ArgumentIsNotNull(() => logger, "logger");
            GAssert.ArgumentIsNotNull(() => deviceIO, "deviceIO");

            m_languagePack = languagePack;
            m_coreService = coreService;
            m_deviceIO = deviceIO;
            m_logger = logger;

            // Status completion events
            m_downloadFinished = new ManualResetEventSlim();
            m_accessAllowed = new ManualResetEventSlim();
            m_cancelSource = new CancellationTokenSource();

            m_rateCalc = new TransferRateCalculator();

            // Key is the locale and Version stays empty; the download and device-lock barriers
            // start raised and are lowered as WaitAndInstall and TryDownloadNextFile get past
            // their waits.
            m_progress = new DeviceOpProgress(logger)
            {
                Type = DeviceOpType.LanguagePack,
                Key = m_languagePack.Locale,
                Version = string.Empty,
                DisplayName = languagePack.DisplayName,
                Phase = OperationPhase.NotStarted,
                Barriers = OperationBarrier.WaitingForDownload | OperationBarrier.WaitingForDeviceLock,
                TotalDownloadSize = languagePack.TotalDownloadSize,
                TotalInstallSize = languagePack.TotalInstallSize,
            };

            // WaitingForDevice is raised here only for a device already disconnected at
            // construction; OnUpdateDevice keeps it current afterwards.
            if (device.IsConnected == false)
            {
                m_progress.Barriers = m_progress.Barriers | OperationBarrier.WaitingForDevice;
            }

            // These handlers run on whatever thread the core service raises its events on, and
            // they drive every step after the first download.
            m_coreService.DownloadProgress += ServiceDownloadProgressChanged;
            m_coreService.UpdateStatusChanged += ServiceUpdateStatusChanged;
        }

        public override void Dispose()
        {
            // Disposes the Service Events
            m_coreService.DownloadProgress -= ServiceDownloadProgressChanged;
            m_coreService.UpdateStatusChanged -= ServiceUpdateStatusChanged;
        }

        /// <summary>
        /// Builds a new list on each access, software files first and then map files, so callers
        /// get a snapshot of the pack's entries while each file's State stays live.
        /// </summary>
        private IEnumerable<ILanguageFile> LanguageFiles
        {
            get
            {
                List<ILanguageFile> files = new List<ILanguageFile>();
                files.AddRange(m_languagePack.Software);
                files.AddRange(m_languagePack.MapFiles);
                return files;
            }
        }

        public override void Start()
        {
            if (m_hasStarted)
            {
                throw new InvalidOperationException("operation has already been started");
            }
            // Set before any work is queued, so a repeated call fails even while the first
            // download is still waiting for access.
            m_hasStarted = true;

            m_logger.Info("LanguagePack {0} starting", m_languagePack.Locale);
            m_logger.Info("LanguagePack {0} waiting for access", m_languagePack.Locale);

            m_progress.Phase = OperationPhase.Preparing;
            // Runs on a pool thread because TryDownloadNextFile blocks on the access gate, so
            // Start returns at once.
            Task.Factory.StartNew(TryDownloadNextFile);
        }

        public override void AllowDeviceAccess()
        {
            m_logger.Info("LanguagePack {0} waiting for access - finished", m_languagePack.Locale);
            // Calling this before Start still works, because the manual-reset gate stays set until
            // the first TryDownloadNextFile reaches it.
            m_accessAllowed.Set();
        }

        public override void Cancel()
        {
            // Phase is set before the token is cancelled so progress reads Canceled even when no
            // wait is running to observe the token.
            m_progress.Phase = OperationPhase.Canceled;
            m_cancelSource.Cancel();

            try
            {
                // Stops the core service update already handed off, if any; a CoreException here
                // makes the result Failed instead of Canceled.
                if (m_currentlyDownloadingFile != null)
                {
                    m_coreService.StopUpdate(m_currentlyDownloadingFile.Key);
                }
            }
            catch (CoreException exception)
            {
                m_logger.Warning("LanguagePack {0} failed to cancel", m_languagePack.Locale);

                m_logger.Warning(exception);
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceErrorStartUpdateFailed;
            }
        }

        /// <summary>
        /// Each call starts at most one download: the first map file still in Preparing, or failing
        /// that, the first software file still in Preparing.
        /// </summary>
        private void TryDownloadNextFile()
        {
            // Wait for device access if necessary
            try
            {
                m_accessAllowed.Wait(m_cancelSource.Token);
                // Clears the lock barrier each time the gate is passed; after the first call this
                // changes nothing.
                m_progress.Barriers = m_progress.Barriers & ~OperationBarrier.WaitingForDeviceLock;
            }
            catch (OperationCanceledException)
            {
                m_progress.Phase = OperationPhase.Canceled;
                OnOperationComplete(null);
                return;
            }

            // Try to start one of the language pack map downloads
            MapLanguageFile mapFile =
                m_languagePack.MapFiles.FirstOrDefault(x => x.State == LanguageFileState.Preparing);

            if (mapFile != null)
            {
                m_currentlyDownloadingFile = mapFile;

                // The whitelist holds the remote path of every map file in the pack, not only this
                // one, and content is installed to the unit itself.
                CoreMapUpdateOptionsDto options = new CoreMapUpdateOptionsDto
                {
                    SelectedContentPartNumber = mapFile.RecommendedPartNumber,
                    InstallLocations = CoreInstallLocations.Unit,
                    ManifestWhiteList =
                        m_languagePack.MapFiles.Select(x => x.Dto.DeliverableFile.RemoteFullPath).ToList()
                };

                // State moves to Downloading before StartUpdate so a later call to this method
                // will not pick the same file again.
                mapFile.State = LanguageFileState.Downloading;

                m_logger.Info("LanguagePack {0} starting download: {1}", m_languagePack.Locale, mapFile.Key);
                try
                {
                    // The result of the download arrives later through ServiceUpdateStatusChanged,
                    // not when this call returns.
                    m_coreService.StartUpdate(mapFile.Key, options);
                }
                catch (CoreException exception)
                {
                    m_logger.Warning("LanguagePack {0} failed to start", m_languagePack.Locale);

                    m_logger.Warning(exception);
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceErrorStartUpdateFailed;
                    // A start failure ends the whole operation; the remaining Preparing files are
                    // not attempted.
                    OnOperationComplete(null);
                }
            }
            else // Path to software updates
            {
                // Try to start one of the language pack software downloads 
                SoftwareLanguageFile softwareFile =
                    m_languagePack.Software.FirstOrDefault(x => x.State == LanguageFileState.Preparing);

                // With no file left in Preparing nothing is started and this method returns
                // without completing the operation; the status handler and VerifyLanguagePackState
                // decide what comes next.
                if (softwareFile == null)
                {
                    m_currentlyDownloadingFile = null;
                    return;
                }

                m_currentlyDownloadingFile = softwareFile;
                softwareFile.State = LanguageFileState.Downloading;

                CoreUpdateOptionsDto options = new CoreUpdateOptionsDto
                {
                    Priority = CoreUpdatePriority.Required
                };

                m_logger.Info("LanguagePack {0} starting download: {1}", m_languagePack.Locale, softwareFile.Key);
                try
                {
                    // Software updates are started with the DTO's key, while map files are started
                    // with the language file's own key.
                    m_coreService.StartUpdate(softwareFile.Dto.Key, options);
                }
                catch (CoreException exception)
                {
                    m_logger.Warning("LanguagePack {0} failed to start", m_languagePack.Locale);

                    m_logger.Warning(exception);
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceErrorStartUpdateFailed;
                    OnOperationComplete(null);
                }
            }
        }

        /// <summary>
        /// Waits the and install.
        /// This is called from a different thread so all it can do is operation complete when done
        /// due to error or transfer
        /// </summary>
        private void WaitAndInstall()
        {
            // Reached from VerifyLanguagePackState inside a status event handler, so the device
            // wait and the whole transfer block the thread that raised that event.
            IClientDevice device = null;
            try
            {
                m_logger.Info("LanguagePack {0} waiting for download", m_languagePack.Locale);
                m_downloadFinished.Wait(m_cancelSource.Token);
                m_logger.Info("LanguagePack {0} waiting for download - finished", m_languagePack.Locale);
                m_progress.Barriers = m_progress.Barriers & ~OperationBarrier.WaitingForDownload;

                m_logger.Info("LanguagePack {0} waiting for device", m_languagePack.Locale);
                // WaitForDevice honours the same token, so a Cancel during this wait also ends as
                // Canceled.
                device = WaitForDevice(m_cancelSource.Token);
                m_logger.Info("LanguagePack {0} waiting for device - finished", m_languagePack.Locale);
                m_progress.Barriers = m_progress.Barriers & ~OperationBarrier.WaitingForDevice;
            }
            catch (OperationCanceledException)
            {
                m_progress.Phase = OperationPhase.Canceled;
                OnOperationComplete(null);
                return;
            }

            TransferLanguagePackFiles(device);

            // TransferLanguagePackFiles reports its own failures through OnOperationComplete and
            // leaves Phase at Failed, so this check keeps the operation from completing twice.
            if (m_progress.Phase != OperationPhase.Failed)
            {
                m_progress.Phase = OperationPhase.Succeeded;
                OnOperationComplete(device);
            }
        }

        /// <summary>
        /// Installs the language pack.
        /// </summary>
        /// <param name="device">The device.</param>
        private void TransferLanguagePackFiles(IClientDevice device)
        {
            m_progress.Phase = OperationPhase.Copying;

            m_logger.Info("LanguagePack {0} starting file transfer", m_languagePack.Locale);

            // All transfers are built first and sent in one call, so a problem with any single
            // file stops the copy before anything reaches the device.
            List<TransferObject> transfers = new List<TransferObject>();

            foreach (MapLanguageFile @file in m_languagePack.MapFiles)
            {
                // The destination folder comes from the first data type the device lists for the
                // map file's content type; none means ReadError.
                DeviceDataType type =
                    device.DataTypes[@file.Dto.ContentType].FirstOrDefault();

                if (type == null)
                {
                    m_progress.ErrorCode = DeviceOpErrorCode.ReadError;
                    m_progress.Phase = OperationPhase.Failed;
                    m_logger.Error("Error creating LanguagePack transfer object");
                    OnOperationComplete(null);
                    return;
                }

                // An empty destination name makes CreateTransferObject derive the name from the
                // data type.
                TransferObject transfer = CreateTransferObject(type, @file.Dto.DeliverableFile, string.Empty);

                if (transfer == null)
                {
                    m_progress.ErrorCode = DeviceOpErrorCode.ReadError;
                    m_progress.Phase = OperationPhase.Failed;
                    m_logger.Error("Error creating LanguagePack transfer object");
                    OnOperationComplete(null);
                    return;
                }

                transfers.Add(transfer);
            }

            foreach (SoftwareLanguageFile file in m_languagePack.Software)
            {
                string filePath;
                int blocksRemoved;

                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // they are caught before the general IOException clause to keep their own error
                // codes.
                try
                {
                    // Wrapped firmware is stripped to a separate output path that becomes the
                    // transfer source; unwrapped files are sent from their download location.
                    if (FirmwareHelper.FirmwareHasWrapper(file.Dto.SoftwareFile.LocalFullPath))
                    {
                        // Strip the wrapper
                        FirmwareHelper.StripFirmwareHeader(file.Dto.SoftwareFile.LocalFullPath, false, out filePath, out blocksRemoved);
                    }
                    else
                    {
                        filePath = file.Dto.SoftwareFile.LocalFullPath;
                    }
                }
                catch (FileFormatException exception)
                {
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.DownloadErrorVerificationFailed;
                    GLog.Error("Error validating firmware file");
                    GLog.Error(exception);
                    OnOperationComplete(null);
                    return;
                }
                catch (FileNotFoundException exception)
                {
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.WriteErrorFileNotFound;
                    GLog.Error("Error validating firmware file");
                    GLog.Error(exception);
                    OnOperationComplete(null);
                    return;
                }
                catch (DirectoryNotFoundException exception)
                {
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.WriteErrorDirectoryNotFound;
                    GLog.Error("Error validating firmware file");
                    GLog.Error(exception);
                    OnOperationComplete(null);
                    return;
                }
                catch (IOException exception)
                {
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.WriteError;
                    GLog.Error("Error validating firmware file");
                    GLog.Error(exception);
                    OnOperationComplete(null);
                    return;
                }

                // Software goes to the device path named in its DTO on internal storage, without
                // the data-type folder logic used for map files.
                TransferObject transfer = TransferObject.CreateFileTransferObject(
                    filePath, @file.Dto.FilePathOnDevice, TransferObject.StorageLocation.Internal);

                transfers.Add(transfer);
            }

            // Copy the files to the device
            try
            {
                // ProgressDelegate receives byte counts during the copy; only an IOException is
                // turned into a WriteError failure here.
                m_deviceIO.TransferFilesToDevice(device.MountPoint, transfers, ProgressDelegate);
            }
            catch (IOException exception)
            {
                m_progress.ErrorCode = DeviceOpErrorCode.WriteError;
                m_progress.Phase = OperationPhase.Failed;
                m_logger.Error("Error transferring LanguagePack to device");
                m_logger.Error(exception);
                OnOperationComplete(null);
                return;
            }
        }

        /// <summary>
        /// Determine if we can proceed with the installation.
        /// If all the downloads are complete, then install the language pack
        /// Called from the Service Main Thread
        /// </summary>
        private void VerifyLanguagePackState()
        {
            // Check to see if there were any failures before transferring to the device
            if (LanguageFiles.Any(x => x.State == LanguageFileState.Failed))
            {
                // A failed file ends the operation; the Failed phase and its error code were
                // already set by the status handler that marked the file.
                OnOperationComplete(null);
                return;
            }
            
            // Try to start a new download first if possible
            if (LanguageFiles.Any(x => x.State == LanguageFileState.Preparing))
            {
                // A file still in Preparing is started next, so downloads run one after another,
                // each started by the previous completion.
                TryDownloadNextFile();
                return;
            }

            // Check to see if all of the files are downloaded and ready to be installed to the device.
            if (LanguageFiles.All(x => x.State == LanguageFileState.Waiting))
            {
                // Reached only when every file is Waiting; if any file is still Downloading, this
                // method does nothing until that file's own status arrives.
                m_logger.Info("LanguagePack {0} downloads complete", m_languagePack.Locale);
                // Stop waiting for downloads and proceed with the installation.
                m_downloadFinished.Set();

                WaitAndInstall();
            }
        }

        /// <summary>
        /// Creates a transfer object for a file placed in the folder given by the device data type
        /// </summary>
        /// <param name="type"> The type.</param>
        /// <param name="file">The file.</param>
        /// <param name="destFileName">Name of the destination file.</param>
        /// <returns> Returns a transfer object, or null if no destination can be determined </returns>
        private TransferObject CreateTransferObject(DeviceDataType type, CoreFile file, string destFileName)
        {
            // For example, with an empty destFileName, FileBase "base", FileExtension ".dat" and
            // FilePath "Folder" the result is base.dat inside Folder; with an empty FileBase the
            // source name x.bin becomes x.dat instead.
            string sourceFile = file.LocalFullPath;

            if (string.IsNullOrWhiteSpace(destFileName))
            {
                destFileName = type.FileBase;

                if (string.IsNullOrWhiteSpace(destFileName))
                {
                    destFileName = Path.GetFileName(sourceFile);
                }

                if (!string.IsNullOrWhiteSpace(type.FileExtension))
                {
                    destFileName = Path.ChangeExtension(destFileName, type.FileExtension);
                }
            }

            // Without a FilePath there is no folder to place the file in, so null is returned and
            // the caller fails the operation with ReadError.
            if (!string.IsNullOrWhiteSpace(type.FilePath) && !string.IsNullOrWhiteSpace(destFileName))
            {
                string path = Path.Combine(type.FilePath, destFileName);

                return TransferObject.CreateFileTransferObject(sourceFile, path,
                                                               TransferObject.StorageLocation.Internal);
            }

            return null;
        }

        private void UpdateLanguagePackFiles(ILanguageFile file)
        {
            // Refreshes the DTOs of a file that just completed from the core service, so the
            // transfer step reads its paths from the service's current record.
            SoftwareLanguageFile softwareFile = file as SoftwareLanguageFile;

            if (softwareFile != null)
            {
                // The pack's own software entry with the matching key receives the refreshed DTO.
                var temp = m_languagePack.Software.First(x => x.Key.Equals(softwareFile.Key));
                temp.Dto = m_coreService.GetUpdate(temp.Key) as CoreSoftwareUpdateDto;
            }
            else
            {
                MapLanguageFile mapFile = file as MapLanguageFile;

                if (mapFile == null)
                    return;

                CoreMapUpdateDto dto = m_coreService.GetUpdate(mapFile.Key) as CoreMapUpdateDto;

                if (dto == null)
                    return;

                // Every map file sharing the completed key is refreshed, each matched to an
                // additional content entry of the recommended content by its current part number.
                foreach (var additionalFile in m_languagePack.MapFiles.Where(x => x.Key.Equals(mapFile.Key)))
                {
                    additionalFile.Dto = dto.RecommendedContent.AdditionalContent.First(x => x.PartNumber.Equals(additionalFile.Dto.PartNumber));
                }    
            }            
        }

        /// <summary>
        /// Sizes are in KB, matching the core service progress figures; any other kind of file
        /// counts as 0.
        /// </summary>
        private long GetLanguageFileSize(ILanguageFile file)
        {
            SoftwareLanguageFile softwareFile = file as SoftwareLanguageFile;

            if (softwareFile != null)
            {
                return softwareFile.Dto.SoftwareFile.ExpectedKB;
            }

            MapLanguageFile mapFile = file as MapLanguageFile;

            if (mapFile != null)
            {
                return mapFile.Dto.GetTotalDownloadKB();
            }

            return 0;
        }

        private void OnOperationComplete(IClientDevice device)
        {
            // All barriers are cleared whatever the phase, since nothing is left to wait for.
            m_progress.Barriers = OperationBarrier.None;

            switch (m_progress.Phase)
            {
                case OperationPhase.Succeeded:
                    // Only a successful run records the pack on the device, and this is the path
                    // that passes a non-null device.
                    LanguagePackHelper.AddLanguagePack(device, m_deviceIO, m_languagePack.Locale);
                    break;
                case OperationPhase.Canceled:
                    m_logger.Info("LanguagePack Operation - Cancel");
                    break;
            }

            m_logger.Info("LanguagePack {0} complete", m_languagePack.Locale);

            // The base class is notified for every phase, with the shared progress object as the
            // result.
            base.OnOperationComplete(new OperationCompleteArgs(Progress));
        }
        
        private void ServiceUpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status)
        {
            // Events for updates outside this pack are ignored, and stages other than Failed and
            // Complete change nothing.
            ILanguageFile file = LanguageFiles.FirstOrDefault(x => x.Key.Equals(update.Key));

            if (file == null)
            {
                return;
            }

            switch (status.Stage)
            {
                // Update has failed
                case CoreUpdateStage.Failed:
                    m_logger.Info("LanguagePack {0} file failed: {1}", m_languagePack.Locale, file.Key);
                    file.State = LanguageFileState.Failed;

                    // One failing file marks the whole operation Failed, with the error code and
                    // server message taken from that file's status.
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOperationUtilities.CoreServiceStatusToErrorCode(status);
                    m_progress.CustomServerMessage = DeviceOperationUtilities.GetCustomServerMessage(status);
                    VerifyLanguagePackState();
                    break;

                case CoreUpdateStage.Complete:
                    m_logger.Info("LanguagePack {0} file downloaded: {1}", m_languagePack.Locale, file.Key);
                    file.State = LanguageFileState.Waiting;
                    // The file's expected size, not the amount the service reported, is added to
                    // the completed total.
                    m_totalDownloaded += GetLanguageFileSize(file);
                    // DTOs are refreshed before VerifyLanguagePackState so an install started from
                    // there sees the updated records.
                    UpdateLanguagePackFiles(file);
                    VerifyLanguagePackState();
                    break;
            }
        }

        private void ServiceDownloadProgressChanged(CoreUpdateDto update, CoreDownloadStatusDto status)
        {
            ILanguageFile file = LanguageFiles.FirstOrDefault(x => x.Key.Equals(update.Key));

            if (file == null || m_currentlyDownloadingFile == null)
            {
                return;
            }

            // With 2000 KB of finished files and 500 KB of the current file transferred,
            // TotalDownloaded is 2500, and against a 5000 KB pack PercentComplete becomes 50.
            m_progress.TotalDownloaded = status.TransferredKB + m_totalDownloaded; 
            m_progress.TransferRate = status.SpeedKB;
            // Time remaining is computed from the finished files' total only, without the current
            // file's transferred amount.
            m_progress.TimeRemaining = TransferRateCalculator.CalculateTimeRemaining(m_progress.TotalDownloadSize,
                                                                                     m_totalDownloaded,
                                                                                     status.SpeedKB);

            // The guard checks the current file's reported total, while the percentage itself uses
            // the whole pack's download size.
            if (status.TotalKB > 0)
            {
                m_progress.PercentComplete = (double) m_progress.TotalDownloaded/m_progress.TotalDownloadSize*100;
            }

        }

        /// <summary>
        /// Our Progress Delegate called from the Device IO
        /// </summary>
        /// <param name="sent">How much we sent</param>
        /// <param name="total">Our total we sent</param>
        private void ProgressDelegate(long sent, long total)
        {
            // Integer division to KB truncates, so 1536000 bytes gives 1500 and anything under
            // 1024 bytes gives 0.
            long sentkb = sent / 1024;
            long totalkb = total / 1024;

            m_rateCalc.TotalSize = totalkb;
            m_rateCalc.TotalTransferred = sentkb;

            m_progress.TransferRate = m_rateCalc.TransferRate;
            // During the copy the install size and the percentage switch to device transfer
            // figures, replacing the download percentage.
            m_progress.TotalInstallSize = totalkb;
            m_progress.TotalInstalled = sentkb;
            m_progress.TimeRemaining = m_rateCalc.TimeRemaining;
            m_progress.PercentComplete = m_rateCalc.PercentComplete;
        }

        #region BaseDeviceOperation members

        /// <summary>
        /// Our Progress we hand out through events and other services
        /// </summary>
        public override IDeviceOpProgress Progress
        {
            get { return m_progress; }
        }
    
        /// <summary>
        /// Called when the device updates (polled) from the device service
        /// </summary>
        /// <param name="device">The current device</param>
        protected override void OnUpdateDevice(IClientDevice device)
        {
            // Once the operation is complete, the barriers stay as OnOperationComplete left them.
            if (m_progress.IsComplete == false)
            {
                if (device.IsConnected)
                {
                    m_progress.Barriers = m_progress.Barriers & ~OperationBarrier.WaitingForDevice;
                }
                else
                {
                    m_progress.Barriers = m_progress.Barriers | OperationBarrier.WaitingForDevice;
                }
            }
        }
        #endregion
    }
}
