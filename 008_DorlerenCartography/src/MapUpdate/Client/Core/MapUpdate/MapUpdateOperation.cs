using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    /// Represents a process of installing a map update, with the option to change the part
    /// number to install after the map build started.  
    /// </summary>
    public class MapUpdateOperation : IDeviceOperation, IDisposable
    {
        /// <summary>
        /// Gets or sets the map update reference.
        /// </summary>
        private CoreMapUpdateDto InitialMapUpdate { get; set; }

        /// <summary>
        /// Gets or sets the downloaded map update reference.
        /// </summary>
        private CoreMapUpdateDto DownloadedMapUpdate { get; set; }

        /// <summary>
        /// Gets or sets the device that is being updated.
        /// </summary>
        private IClientDevice Device { get; set; }

        /// <summary>
        /// Gets or sets the device io instance.
        /// </summary>
        private IDeviceIO DeviceIO { get; set; }

        /// <summary>
        /// Gets or sets the core service used for installation.
        /// </summary>
        private CoreService Service { get; set; }

        /// <summary>
        /// Gets or sets a value indicating how to configure the device.
        /// </summary>
        private MapInstallConfiguration InitialConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the reset event that signals that the map is done downloading.
        /// </summary>
        private ManualResetEventSlim DownloadingComplete { get; set; }

        /// <summary>
        /// Gets or sets the reset event that signals that the device is ready for updates.
        /// </summary>
        private ManualResetEventSlim DeviceAttached { get; set; }

        /// <summary>
        /// Gets or sets the part number of the map update to install.
        /// </summary>
        private string MapPartNumber { get; set; }

        /// <summary>
        /// Gets or sets the source that indicates whether the operation has been cancelled.
        /// </summary>
        private CancellationTokenSource CancelSource { get; set; }

        /// <summary>
        /// An event fired when a complete event of the operation completes.
        /// </summary>
        public event EventHandler<OperationCompleteArgs> OperationComplete;

        private readonly List<IDeviceOpProgress> m_requiredOperations;
        private readonly GLogWriter m_logger;
        private readonly DeviceOpProgress m_progress;
        private readonly bool m_performBackup;
        private readonly string m_deviceBackupPath;
        private readonly IEnumerable<CoreSoftwareUpdateDto> m_installedSoftwareUpdates;
        private Exception m_fatalException;
        private MapInstallProjection m_projection;
        private readonly Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreAnalyticInstallInfo m_installInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public MapUpdateOperation(CoreMapUpdateDto mapUpdate, IClientDevice device, IDeviceIO deviceIO, CoreService service, string partNumber, CancellationTokenSource cancelSource, List<IDeviceOpProgress> requiredOperations, GLogWriter logger, bool performBackupFirst, string deviceBackupPath, IEnumerable<CoreSoftwareUpdateDto> installedSoftwareUpdates)
        {
            GAssert.ArgumentIsNotNull(() => mapUpdate, "mapUpdate");
            GAssert.ArgumentIsNotNull(() => device, "device");
            GAssert.ArgumentIsNotNull(() => deviceIO, "deviceIO");
            GAssert.ArgumentIsNotNull(() => service, "service");
            GAssert.IsNotNullOrWhiteSpace(() => partNumber, "partNumber");
            GAssert.ArgumentIsNotNull(() => cancelSource, "cancelSource");
            GAssert.ArgumentIsNotNull(() => logger, "logger");

            InitialMapUpdate = mapUpdate;
            Device = device;
            DeviceIO = deviceIO;
            Service = service;
            CancelSource = cancelSource;

            m_requiredOperations = requiredOperations;
            DownloadingComplete = new ManualResetEventSlim();
            // Starts already signalled when the device is connected, so the wait in
            // AllowDeviceAccess returns at once. Otherwise UpdateDevice sets it when the device
            // attaches.
            DeviceAttached = new ManualResetEventSlim(device.IsConnected);
            MapPartNumber = partNumber;
            m_logger = logger;
            m_performBackup = performBackupFirst;
            m_deviceBackupPath = deviceBackupPath;
            m_installedSoftwareUpdates = installedSoftwareUpdates;

            // Create progress for the operation
            var contentDto = mapUpdate.AvailableContent.FirstOrDefault(x => x.PartNumber == partNumber);
            // The three starting barriers are cleared separately. Download is cleared on the
            // Stopped status, build on Built or Stopped, and device lock in AllowDeviceAccess.
            m_progress = new DeviceOpProgress(logger)
            {
                Type = DeviceOpType.MapUpdate,
                Key = mapUpdate.Key,
                Version = mapUpdate.Version.ToString(),
                DisplayName = contentDto != null ? contentDto.DisplayName : mapUpdate.DisplayName,
                Phase = OperationPhase.NotStarted,
                Barriers =
                    OperationBarrier.WaitingForDownload | OperationBarrier.WaitingForBuild | OperationBarrier.WaitingForDeviceLock,
                TotalDownloadSize = GetUpdateSize(mapUpdate, partNumber, true),
                TotalInstallSize = GetUpdateSize(mapUpdate, partNumber, false)
            };

            // WaitingForDevice is added only while disconnected. UpdateDevice and the
            // AllowDeviceAccess continuation clear it.
            if (!device.IsConnected)
            {
                m_progress.Barriers |= OperationBarrier.WaitingForDevice;
            }

            m_installInfo = new Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreAnalyticInstallInfo();

            // Dispose removes these handlers. Both handlers ignore updates whose key differs from
            // InitialMapUpdate.Key.
            Service.DownloadProgress += Service_DownloadProgress;
            Service.UpdateStatusChanged += Service_UpdateStatusChanged;
        }

        /// <summary>
        /// Returns null when the data type has no folder for the requested location, or when ten
        /// candidate names all collide with paths. The paths set holds lower-cased destinations,
        /// and the caller adds each returned path to it.
        /// </summary>
        private static TransferObject CreateTransferObject(DeviceDataType type, CoreFile file, bool sd, string destFileName, HashSet<string> paths)
        {
            string sourcePath = file.LocalFullPath;

            // Select a friendlier file name if necessary
            string friendlyName;
            string friendlyExt;
            // An explicit destination name takes priority over the data type's FileBase and
            // FileExtension.
            if (!string.IsNullOrWhiteSpace(destFileName))
            {
                friendlyName = Path.GetFileNameWithoutExtension(destFileName);
                friendlyExt = Path.GetExtension(destFileName);
            }
            else
            {
                friendlyName = type.FileBase;
                friendlyExt = string.Empty;

                // With no FileBase, the name and extension come from the source file.
                if (string.IsNullOrWhiteSpace(friendlyName))
                {
                    friendlyName = Path.GetFileNameWithoutExtension(sourcePath);
                    friendlyExt = Path.GetExtension(sourcePath);
                }

                // ASR is weird -- XBL has it as .ART, but the electron does .ASR so input .ASR
                // Other uses of Asr.ExpectedName depend on the extension not changing!!!!
                if (!"ASR".EqualsIgnoreCase(type.Name) && !string.IsNullOrWhiteSpace(type.FileExtension))
                {
                    // This only runs when no destination name was given. It replaces whatever
                    // extension was chosen above.
                    friendlyExt = type.FileExtension;
                }
            }

            // Build the destination folder and optionally friendly file name
            string destFolder = null;
            TransferObject.StorageLocation? location = null;
            // An SD request with no DtlxFilePath returns null. It never falls back to internal
            // storage, and the same holds for internal with no FilePath.
            if (sd && !string.IsNullOrWhiteSpace(type.DtlxFilePath))
            {
                destFolder = type.DtlxFilePath;
                location = TransferObject.StorageLocation.Sd;
            }
            else if (!sd && !string.IsNullOrWhiteSpace(type.FilePath))
            {
                destFolder = type.FilePath;
                location = TransferObject.StorageLocation.Internal;
            }
            else
            {
                // Not able to store on SD or Internal
                return null;
            }
            string destPath = GPath.SafeCombine(destFolder, Path.ChangeExtension(friendlyName, friendlyExt));
            int counter = 0;
            // The check is case-insensitive because paths holds lower-cased entries. The counter
            // is pre-incremented, so suffixes run from 1 to 9 before the loop gives up at 10.
            while ((paths.Contains(destPath.ToLowerInvariant())) && ((++counter) < 10))
            {
                string sub = friendlyName + counter;
                destPath = GPath.SafeCombine(destFolder, Path.ChangeExtension(sub, friendlyExt));
            }
            // Example: with friendlyName "gmap3d" and ext ".img", the tries are gmap3d.img, then
            // gmap3d1.img through gmap3d9.img. If all ten are taken, counter ends at 10 and null
            // is returned.
            if (counter < 10)
            {
                return TransferObject.CreateFileTransferObject(sourcePath, destPath, location.Value);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the progress of this operation to display in the UI
        /// </summary>
        public IDeviceOpProgress Progress
        {
            get
            {
                return m_progress;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this operation should be hidden from the user. Hidden 
        /// operations are not shown in the Updates Tab.
        /// </summary>
        public bool Hidden
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this operation should only be removed when the device
        /// is removed.
        /// </summary>
        public bool Sticky
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the unit id of the corresponding device for this operation.
        /// </summary>
        public long UnitID
        {
            get
            {
                return Device.UnitID;
            }
        }

        /// <summary>
        /// Gets the install options determined for the map.
        /// </summary>
        public IMapInstallOptions MapInstallOptions
        {
            get
            {
                return InitialConfiguration;
            }
        }
        
        /// <summary>
        /// Determines if this operation needs the cross process lock.
        /// </summary>
        public bool NeedsCrossProcessLock
        {
            get
            {
                return Device.IsSupportedByConnect;
            }
        }

        /// <summary>
        /// Start the operation.
        /// </summary>
        public void Start()
        {
            m_logger.Info("MapUpdateOperation ({0}): Start Update with PN: {1}", InitialMapUpdate.Key, MapPartNumber);
            var options = new CoreMapUpdateOptionsDto()
            {
                SelectedContentPartNumber = MapPartNumber,
                InstallLocations = CoreInstallLocations.Unit
            };

            m_progress.ResetProgress(); // This progress i reused after being canceled and potentially reinstalled
            try
            { 
                // If the service already has an active update for this key, it is stopped and
                // restarted with Internal added to its existing locations. OnOperationComplete
                // later removes Internal again and restarts only if other locations remain.
                var updateDto = CoreService.Instance.GetUpdateStatus(InitialMapUpdate.Key);
                if (updateDto.IsActive)
                {
                    var mapUpdateOptions = (CoreMapUpdateOptionsDto)CoreService.Instance.GetUpdateOptions(InitialMapUpdate.Key);
                    CoreService.Instance.StopUpdate(InitialMapUpdate.Key);
                    options.InstallLocations = mapUpdateOptions.InstallLocations | CoreInstallLocations.Unit;
                }
                Service.StartUpdate(InitialMapUpdate.Key, options);
            }
            catch (CoreServiceUnavailableException err)
            {
                GLog.Warning("MapUpdateOperation ({0}): Failed to start", InitialMapUpdate.Key);
                GLog.Warning(err);
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceErrorStartUpdateFailed;
                m_fatalException = err;
                // Completion is queued on the UI dispatcher rather than raised inline from Start.
                DispatcherHelper.RunAsync(() =>
                {
                    OnOperationComplete(false);
                });
                return;
            }
            catch (CoreException err)
            {
                GLog.Warning("MapUpdateOperation ({0}): Failed to start", InitialMapUpdate.Key);
                GLog.Warning(err);
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceErrorStartUpdateFailed;
                m_fatalException = err;
                DispatcherHelper.RunAsync(() =>
                {
                    OnOperationComplete(false);
                });
                return;
            }
            m_logger.Info("MapUpdateOperation ({0}): Downloading and Waiting for Device Access", InitialMapUpdate.Key);
        }

        /// <summary>
        /// Allow the device to be written.
        /// </summary>
        public void AllowDeviceAccess()
        {
            // An empty list of required operations lets the install proceed. Cancel raises
            // OperationComplete itself.
            if (m_requiredOperations.Any(x => x.Phase != OperationPhase.Succeeded))
            {
                // The software update didn't finish, we don't want to install this
                Cancel();
                return;
            }

            m_logger.Info("MapUpdateOperation ({0}): Has Device Access", InitialMapUpdate.Key);

            // Update Progress with new state
            m_progress.Barriers &= ~OperationBarrier.WaitingForDeviceLock;
            // This stays true until CompleteInstall clears it before waiting for the download.
            m_progress.RequiresUserAttention = true;

            // The token is observed only inside Wait and is not passed to StartNew. A cancellation
            // therefore leaves this task Faulted with an OperationCanceledException rather than
            // Canceled, which is why the faulted continuation checks for it.
            var task = Task.Factory.StartNew(
                    () => DeviceAttached.Wait(CancelSource.Token));

            // On Cancelled, let install finish and move onto the rest of the operations
            // On Error, cancel the update and finish it up
            task.ContinueWith(
                result =>
                {
                    // After a cancellation, the NotOnFaulted continuations below do not run.
                    var flat = result.Exception.Flatten().GetBaseException() as OperationCanceledException;
                    if (flat != null)
                    {
                        m_logger.Info("MapUpdateOperation ({0}): Canceled while waiting for device to attach.", InitialMapUpdate.Key);
                    }
                    else
                    {
                        result.Exception.Handle(ExceptionHandler);
                        OnOperationComplete(true);
                    }
                },
                TaskContinuationOptions.OnlyOnFaulted);

            // This runs on the UI scheduler because m_progress is what the UI shows.
            task.ContinueWith(
                    result =>
                    {
                        m_progress.Phase = OperationPhase.Preparing;
                        m_progress.Barriers &= ~OperationBarrier.WaitingForDevice;
                    }, CancellationToken.None, TaskContinuationOptions.NotOnFaulted, TaskHelper.Instance.UITaskScheduler);

            // This runs on the thread pool because it does device IO. It and the UI continuation
            // above share an antecedent, so their order is not fixed.
            Task<MapInstallConfiguration> installProjectionTask = task.ContinueWith(
                    result =>
                    {
                        DateTime beforeTime = System.DateTime.Now;

                        // Get free space before activating files
                        m_installInfo.PreInstallFreeKB = DeviceIO.FreeInternalSpace(Device.MountPoint) / 1024;
                        m_logger.Info("MapUpdateOperation ({0}): Internal Free Space {1}KB  before map update install.", InitialMapUpdate.Key, m_installInfo.PreInstallFreeKB);

                        string selectedPartNumber = MapPartNumber;
                        bool installOnlyOnSD = false;

                        // A sub-region is swapped for its parent region, installed to SD only,
                        // when four things hold: an SD directory exists, the
                        // Dorleren\gmappupdate.gsd file is absent there, and SD install is
                        // supported. SupportsSDInstall is checked with the originally selected
                        // part number, before the swap.
                        if (InitialMapUpdate.RecommendedContent.IsSubRegion == true &&
                            DeviceIO.DirectoryExistsSD(Device.MountPoint, string.Empty) && !DeviceIO.FileExistsSD(Device.MountPoint, "Dorleren\\gmappupdate.gsd") && SupportsSDInstall(selectedPartNumber))
                        {
                            selectedPartNumber = InitialMapUpdate.RecommendedContent.ParentRegionPartNumber;
                            installOnlyOnSD = true;
                        }
                        
                        // The configuration's Prerequisites decide below whether the user must be
                        // asked before installing.
                        MapInstallConfiguration installConfig = MapInstallConfiguration.CreateConfiguration(InitialMapUpdate, selectedPartNumber, m_installedSoftwareUpdates, Device, DeviceIO, installOnlyOnSD);

                        DateTime afterTime = DateTime.Now;
                        TimeSpan duration = afterTime.Subtract(beforeTime);
                        m_logger.Info("MapUpdateOperation ({0}): Free Space and MapInstallConfiguration took {1} sec", InitialMapUpdate.Key, duration.TotalSeconds);

                        return installConfig;
                    }, CancellationToken.None, TaskContinuationOptions.NotOnFaulted, TaskScheduler.Default);

            // Result rethrows any failure of the projection task as an AggregateException. The
            // projection task's own cancellation, when the device wait did not succeed, is left
            // to the faulted continuation above.
            installProjectionTask.ContinueWith(
                    result =>
                    {
                        try
                        {
                            InitialConfiguration = result.Result;
                        }
                        catch (AggregateException aggregateException)
                        {
                            if (result.IsCanceled)
                            {
                                return;
                            }
                            aggregateException.Handle(ExceptionHandler);
                            OnOperationComplete(true);
                            return;
                        }

                        // Check if any configuration options need to be prompted.
                        if (InitialConfiguration.Prerequisites.Any())
                        {
                            // Assuming the UI badge is still on
                            // Set InterrogatorOptionShown from InitialConfiguration.Prerequisites here
                            if (InitialConfiguration.Prerequisites.Contains(MapInstallPrerequisite.FileRemovalRequired))
                            {
                                m_installInfo.InterrogatorOptionsShown |= Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreInterrogatorOptions.FreeUpSpace;
                            }

                            if (InitialConfiguration.Prerequisites.Contains(MapInstallPrerequisite.SDConfirmationRequired) || InitialConfiguration.Prerequisites.Contains(MapInstallPrerequisite.SDRequired))
                            {
                                m_installInfo.InterrogatorOptionsShown |= Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreInterrogatorOptions.AddSdCard;
                            }

                            if (InitialConfiguration.Prerequisites.Contains(MapInstallPrerequisite.SmallerRegionRequired) ||
                                InitialConfiguration.Prerequisites.Contains(MapInstallPrerequisite.Under2GBMapRequired))
                            {
                                m_installInfo.InterrogatorOptionsShown |= Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreInterrogatorOptions.ChangeRegion;
                            }

                            // Update Progress with new state
                            m_progress.Barriers |= OperationBarrier.WaitingForUserInput;

                            m_logger.Info("MapUpdateOperation ({0}): Waiting for Install Options", InitialMapUpdate.Key);
                        }
                        else
                        {
                            //assuming no badge, setting to null state (no selection)
                            m_installInfo.InterrogatorOptionSelected = Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreInterrogatorOptions.None;
                            // With no prompt, both analytics fields are reset to NONE.
                            m_installInfo.InterrogatorOptionsShown = Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreInterrogatorOptions.None;

                            //do we have an SD card available to use?
                            bool enableSDCheckAccepted = DeviceIO.DirectoryExistsSD(Device.MountPoint, string.Empty);

                            // Proceed with install
                            Task.Factory.StartNew(
                                () => CompleteInstall(InitialConfiguration.Projection, enableSDCheckAccepted, null),
                                CancellationToken.None,
                                TaskCreationOptions.None,
                                TaskScheduler.Default);
                        }
                    },
                    TaskHelper.Instance.UITaskScheduler);
        }

        /// <summary>
        /// Update the device attached to this operation.  When the device becomes connected,
        /// the install can continue.
        /// </summary>
        /// <param name="device"> The new device to install to.</param>
        public void UpdateDevice(IClientDevice device)
        {
            // The device reference is replaced only while waiting for the device, so a new device
            // object cannot displace the one being installed to.
            if (Progress.Barriers.HasFlag(OperationBarrier.WaitingForDevice))
            {
                this.Device = device;
            }

            // Only real transitions toggle the event. A Reset makes later waits on DeviceAttached
            // block again until the device returns.
            if (device.IsConnected && !DeviceAttached.IsSet)
            {
                m_progress.Barriers &= ~OperationBarrier.WaitingForDevice;
                DeviceAttached.Set();
            }
            else if (!device.IsConnected && DeviceAttached.IsSet)
            {
                m_progress.Barriers |= OperationBarrier.WaitingForDevice;
                DeviceAttached.Reset();
            }
        }

        /// <summary>
        /// Continue the map installation with user input.
        /// </summary>
        /// <param name="strategy">Object containing the part number and options for install.</param>
        public void ContinueMapInstall(MapInstallStrategy strategy)
        {
            m_progress.Phase = OperationPhase.Preparing;
            m_progress.Barriers &= ~OperationBarrier.WaitingForUserInput;
            // A blank part number, or the current one, keeps the current map and takes the else
            // branch.
            if (!string.IsNullOrWhiteSpace(strategy.MapPartNumber) && strategy.MapPartNumber != MapPartNumber)
            {
                m_logger.Info("MapUpdateOperation ({0}): ContinueMapInstall, Map changed", InitialMapUpdate.Key);

                // Swap out the map they have selected -- the selected map will then be redisplayed in the UI
                m_installInfo.InterrogatorOptionSelected = Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreInterrogatorOptions.ChangeRegion;
                // Resetting here makes CompleteInstall wait for the new download.
                // DownloadedMapUpdate is cleared so the old content cannot be installed.
                DownloadingComplete.Reset();
                DownloadedMapUpdate = null;
                Service.StopUpdate(InitialMapUpdate.Key);
                m_logger.Info("MapUpdateOperation ({0}): Old: {1} New: {2}", InitialMapUpdate.Key, MapPartNumber, strategy.MapPartNumber);

                // Reset the progress block
                var newContent = InitialMapUpdate.AvailableContent.First(x => x.PartNumber.EqualsIgnoreCase(strategy.MapPartNumber));
                m_progress.DisplayName = newContent.DisplayName;
                MapPartNumber = strategy.MapPartNumber;

                var options = new CoreMapUpdateOptionsDto()
                {
                    SelectedContentPartNumber = MapPartNumber,
                    InstallLocations = CoreInstallLocations.Unit
                };

                m_progress.TotalDownloadSize = GetUpdateSize(InitialMapUpdate, MapPartNumber, true);
                m_progress.TotalInstallSize = GetUpdateSize(InitialMapUpdate, MapPartNumber, false);
                m_logger.Info("MapUpdateOperation ({0}): Start Update with New PN: {1}", InitialMapUpdate.Key, MapPartNumber);
                // The download barrier is restored and the progress is reset, because the Stopped
                // status for the new download clears it again.
                m_progress.Barriers |= OperationBarrier.WaitingForDownload;
                m_progress.ResetProgress();

                try
                {
                    Service.StartUpdate(InitialMapUpdate.Key, options);
                }
                catch (CoreException err)
                {
                    GLog.Warning("MapUpdateOperation ({0}): Failed to start", InitialMapUpdate.Key);
                    GLog.Warning(err);
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceErrorStartUpdateFailed;
                    m_fatalException = err;
                    OnOperationComplete(false);
                    return;
                }

                // The projection is rebuilt for the new part number after the language packs are
                // cleared. No language packs are removed on this path, since null is passed on.
                var continuation = Task.Factory.StartNew(
                    () =>
                    {
                        // This is the easiest way to get an accurate list of showing languages
                        LanguagePackHelper.ClearLanguagePacks(Device, DeviceIO);

                        MapInstallProjection projection;
                        try
                        {
                            projection = MapInstallProjection.CreateProjection(InitialMapUpdate, strategy.MapPartNumber, Device, DeviceIO);
                        }
                        catch (IOException exception)
                        {
                            m_logger.Warning("Unable to create projection");
                            m_logger.Warning(exception);
                            m_progress.Phase = OperationPhase.Failed;
                            m_progress.ErrorCode = DeviceOpErrorCode.ReadError;
                            m_fatalException = exception;
                            OnOperationComplete(true);
                            return;
                        }

                        CompleteInstall(projection, strategy.SDAllowed, null);
                    });

                // Faults from the background install are handled on the UI scheduler.
                continuation.ContinueWith(t => { t.Exception.Handle(ExceptionHandler); }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskHelper.Instance.UITaskScheduler);
            }
            else
            {
                // If Map hasn't changed, directly proceed to complete install.
                m_logger.Info("MapUpdateOperation ({0}): ContinueMapInstall, Map didn't change", InitialMapUpdate.Key);
                var continuation = Task.Factory.StartNew(
                    () =>
                    {
                        // This overload applies the user's SD and language-pack choices before
                        // installing.
                        CompleteInstall(InitialConfiguration.Projection, strategy);
                    }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);

                continuation.ContinueWith(t => { t.Exception.Handle(ExceptionHandler); }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskHelper.Instance.UITaskScheduler);
            }
        }

        /// <summary>
        /// Send a cancel command to stop the operation.
        /// </summary>
        public void Cancel()
        {
            m_logger.Info("MapUpdateOperation ({0}): Operation Canceled", InitialMapUpdate.Key);
            // The token is always cancelled, but it is observed only by the waits. Once the phase
            // is Copying or Succeeded, the phase is left as is and no completion is raised here.
            CancelSource.Cancel();
            if (m_progress.Phase != OperationPhase.Copying && m_progress.Phase != OperationPhase.Succeeded)
            {
                m_progress.Phase = OperationPhase.Canceled;
                OnOperationComplete(false);
            }
        }

        /// <summary>
        /// Dispose this instance
        /// </summary>
        public void Dispose()
        {
            // Only the service subscriptions are released here.
            Service.DownloadProgress -= Service_DownloadProgress;
            Service.UpdateStatusChanged -= Service_UpdateStatusChanged;
        }

        /// <summary>
        /// Completes the install, assuming that SD is allowed at this time and that available language packs have been refreshed.
        /// </summary>
        /// <param name="projection">Projection for the install.</param>
        /// <param name="strategy">User configuration for the install</param>
        private void CompleteInstall(MapInstallProjection projection, MapInstallStrategy strategy)
        {
            GAssert.ArgumentIsNotNull(() => strategy, "strategy");

            // Get language packs for this projection
            IEnumerable<LanguagePack> langPacksToDelete = Enumerable.Empty<LanguagePack>();
            // With SD allowed, the language packs are cleared and nothing is deleted. With neither
            // option set, langPacksToDelete stays empty.
            if (strategy.SDAllowed)
            {
                m_installInfo.InterrogatorOptionSelected = Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreInterrogatorOptions.AddSdCard;
                LanguagePackHelper.ClearLanguagePacks(Device, DeviceIO);
            }
            else if (strategy.RemoveExtraneousFiles)
            {
                m_installInfo.InterrogatorOptionSelected = Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreInterrogatorOptions.FreeUpSpace;
                
                if (!String.IsNullOrEmpty(strategy.SelectedLocale))
                {
                    LanguagePackHelper.SetLanguagePack(Device, DeviceIO, strategy.SelectedLocale);
    }

                // RemoveLanguageFiles skips any of these whose locale is still selected on the
                // device.
                langPacksToDelete = InitialConfiguration.LanguagePacks;
}

            CompleteInstall(projection, strategy.SDAllowed, langPacksToDelete);
        }
        
        /// <summary>
        /// Completes the install, performs the activation, backup, reset, fill operations.
        /// </summary>
        /// <param name="projection">Projection to use for the install.</param>
        /// <param name="sdAllowed">Whether or not to use the SD card.</param>
        /// <param name="languagePacksToRemove">If specified, these language packs need to be removed from the device.</param>
        private void CompleteInstall(MapInstallProjection projection, bool sdAllowed, IEnumerable<LanguagePack> languagePacksToRemove)
        {
            // InitialConfiguration is set by the projection continuation in AllowDeviceAccess. Its
            // InstallSDParts and Projection are used during transfer even when a new map was
            // chosen.
            if (InitialConfiguration == null)
            {
                throw new InvalidOperationException("Configuration must be set first");
            }

            // Wait for map download
            m_progress.RequiresUserAttention = false;
            try
            {
                // This blocks until the Stopped status sets the event, or until Cancel fires the
                // token.
                DownloadingComplete.Wait(CancelSource.Token);
            }
            catch (OperationCanceledException)
            {
                m_logger.Info("MapUpdateOperation canceled");
                m_progress.Phase = OperationPhase.Canceled;
                OnOperationComplete(false);
                return;
            }

            // The part number is matched case-insensitively against the downloaded update, not the
            // initial one.
            var chosenDownload = DownloadedMapUpdate.AvailableContent.FirstOrDefault(x => x.PartNumber.EqualsIgnoreCase(projection.MapPartNumber));
            // It is stored before the checks below so that LogAnalytics can report the chosen map
            // even on failure.
            m_projection = projection;

            if (chosenDownload == null)
            {
                m_logger.Warning("Invalid map part number {0}", projection.MapPartNumber);
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.MapErrorInvalidPartNumber;
                OnOperationComplete(true);
                return;
            }

            // Sanity check: Don't install to SD if SD is not present!
            if (sdAllowed)
            {
                // The SD state is refreshed before the check, because the card may have been
                // removed since the configuration was built.
                DeviceIO.RefreshSD(Device.MountPoint);

                if (!DeviceIO.DirectoryExistsSD(Device.MountPoint, string.Empty))
                {
                    m_logger.Error("MapUpdateOperation SD card is required but missing");
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.WriteErrorDirectoryNotFound;
                    m_fatalException = new DirectoryNotFoundException("SD card is required but missing.");
                    OnOperationComplete(true);
                    return;
                }
            }

            // Activate the map
            m_logger.Info("MapUpdateOperation ({0}): Activating Map", DownloadedMapUpdate.Key);
            ILookup<string, CoreUnlockDto> unlocks;
            // TryActivateMap sets the failure state and raises completion itself.
            if (!TryActivateMap(projection.MapPartNumber, out unlocks))
            {
                return;
            }
            // The backup runs after activation succeeds and before any file is deleted or written.
            if (m_performBackup)
            {
                m_progress.Phase = OperationPhase.Backup;
                m_logger.Info("MapUpdateOperation ({0}): Backing up files", DownloadedMapUpdate.Key);
                DeviceRestorer.BackupDevice(DeviceIO, Device, m_deviceBackupPath, null, true);
            }
            // Language files are removed before the transfer. A failure has already been reported.
            if (!RemoveLanguageFiles(languagePacksToRemove))
            {
                return;
            }

            m_logger.Info("MapUpdateOperation ({0}): TransferFiles", DownloadedMapUpdate.Key);
            try
            {
                // TransferFiles reports its own IOException failures. This catch handles only
                // NullReferenceException.
                if (!TransferFiles(chosenDownload, unlocks, projection, sdAllowed))
                {
                    return;
                }
            }
            catch (NullReferenceException exception)
            {
                m_logger.Error("MapUpdateOperation transfer files failed: {0}", exception.ToString());
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.WriteError;
                m_fatalException = exception;
                GetPostInstallFreeSpace();
                OnOperationComplete(true);
                CoreLibrary.EventReporting.CoreEventReporter.LogHandledExceptionEvent("Caught exception sending analytics", exception);
                return;
            }

            // Succeeded is set before CompleteDeviceUpdate. A failure there is only logged and
            // does not change the outcome.
            m_progress.Phase = OperationPhase.Succeeded;
            
            try
            {
                // Call service method that will remove the flash file that caused the reset.
                m_logger.Info("MapUpdateOperation ({0}): CompleteDeviceUpdate", DownloadedMapUpdate.Key);
                Service.CompleteDeviceUpdate(DownloadedMapUpdate.Key);
            }
            catch (Exception e)
            {
                m_logger.Warning("CoreService failed to mark the update as complete: {0}", DownloadedMapUpdate.Key);
                m_logger.Warning(e);
            }

            GetPostInstallFreeSpace();
            OnOperationComplete(true);
        }

        /// <summary>
        /// Sends the request to the core service to activate the map and stores the unlock files in the unlocks param.
        /// If an error occurs, false is returned and the progress is updated to failed.
        /// </summary>
        /// <param name="partNumber">Part number that identifies the map to activate.</param>
        /// <param name="unlocks">The unlock dtos that were returned from the request</param>
        /// <returns>False on error.</returns>
        private bool TryActivateMap(string partNumber, out ILookup<string, CoreUnlockDto> unlocks)
        {
            try
            {
                m_progress.Phase = OperationPhase.Activating;
                // Null entries are dropped. In the lookup, several unlocks can share a part
                // number, and a missing part number yields an empty sequence.
                IEnumerable<CoreUnlockDto> installFiles = Service.ActivateMapUpdate(DownloadedMapUpdate.Key, partNumber);
                unlocks = installFiles.Where(x => x != null).ToLookup(x => x.PartNumber);
                return true;
            }
            catch (CoreWebException exception)
            {
                GLog.Error("MapUpdateOperation activation failed: {0}", exception.ToString());
                m_progress.Phase = OperationPhase.Failed;

                // If the custom server message exists, then display it instead of a generic error message.
                if (string.IsNullOrWhiteSpace(exception.CustomServerMessage))
                {
                    m_progress.ErrorCode = DeviceOpErrorCode.MapErrorActivationFailed;
                }
                else
                {
                    m_progress.ErrorCode = DeviceOpErrorCode.DownloadErrorCustomServerError;
                    m_progress.CustomServerMessage = exception.CustomServerMessage;
                }

                unlocks = null;
                m_fatalException = exception;
                OnOperationComplete(true);
                return false;
            }
            catch (CoreException exception)
            {
                m_logger.Error("MapUpdateOperation activation failed: {0}", exception.ToString());
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.MapErrorActivationFailed;
                unlocks = null;
                m_fatalException = exception;
                OnOperationComplete(true);
                return false;
            }
        }

        /// <summary>
        /// Transfers the content from the client to the device.
        /// If an error occurs, false is returned, and the progress class is updated with the error.
        /// </summary>
        /// <param name="mapDto">The content dto to use for the install</param>
        /// <param name="unlocks">A list of unlock dtos from the service</param>
        /// <param name="projection">Projection to use for the install.</param>
        /// <param name="sdAllowed">Whether or not to use the SD card.</param>
        /// <returns>False on error.</returns>
        private bool TransferFiles(CoreContentDto mapDto, ILookup<string, CoreUnlockDto> unlocks, MapInstallProjection projection, bool sdAllowed)
        {
            // The reset lets install figures replace the download figures shown so far.
            m_progress.ResetProgress();
            m_progress.Phase = OperationPhase.Copying;
            // The start time is in UTC. LogAnalytics sets the end time the same way.
            m_installInfo.Duration.TimeStarted = DateTime.UtcNow;

            var mp = Device.MountPoint;

            // Delete files first, so they can be replaced
            try
            {
                long removedInternal = 0;
                long removedSD = 0;

                // All deletions happen before any write. One failed delete aborts the install
                // before anything is copied. The removed sizes are only logged.
                projection.InternalFilesToRemove.ForEach(
                    x =>
                    {
                        long fileSize = DeviceIO.FileSizeInternal(mp, x);
                        removedInternal += fileSize;
                        GLog.Info("Deleting internal file: {0} size = {1}", x, fileSize);
                        DeviceIO.DeleteFileInternal(mp, x);
                    });

                projection.SDFilesToRemove.ForEach(
                    x =>
                    {
                        long fileSize = DeviceIO.FileSizeSD(mp, x);
                        removedSD += fileSize;
                        GLog.Info("Deleting SD file: {0}, size = {1}", x, fileSize);
                        DeviceIO.DeleteFileSD(mp, x);
                    });

                GLog.Info("TransferFiles removedInternal = {0}", removedInternal);
                GLog.Info("TransferFiles removedSD = {0}", removedSD);
            }
            catch (IOException ex)
            {
                m_logger.Error("MapUpdateOperation remove files failed: {0}", ex.ToString());
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.WriteError;
                m_fatalException = ex;
                GetPostInstallFreeSpace();
                OnOperationComplete(true);
                return false;
            }

            // Stream the files out to the device
            // First we create a projection by activating the content
            // Then stream the bytes for the content
            // Finally, stream the data for the activations to complete the process
            var transferObjects = new List<TransferObject>();

            var contentFile = mapDto.DeliverableFile;
            // A missing unlock is only logged. The map is still written, just without .unl or .gma
            // files.
            if (!unlocks[mapDto.PartNumber].Any())
            {
                m_logger.Warning("Could not find unlock for map {0}.", mapDto.PartNumber);
            }
            var unlock = unlocks[mapDto.PartNumber].FirstOrDefault();

            // SD is used only when allowed and when the initial configuration lists this part for
            // SD. Otherwise the map goes to internal storage.
            if (sdAllowed && InitialConfiguration.InstallSDParts.Contains(mapDto.PartNumber))
            {
                string sourcePath = contentFile.LocalFullPath;
                // The destination comes from InitialConfiguration.Projection, not from the
                // projection argument.
                string destPath = InitialConfiguration.Projection.SDMapInstallPath;
                // The unlock files precede the map file in the transfer list.
                transferObjects.AddRange(CreateUnlocks(unlock, destPath, TransferObject.StorageLocation.Sd));
                transferObjects.Add(TransferObject.CreateFileTransferObject(sourcePath, destPath, TransferObject.StorageLocation.Sd));

                try
                {
                    // The file length is read only for the log. A failure here does not stop the
                    // install.
                    FileInfo file = new FileInfo(sourcePath);
                    m_logger.Info("Write File to SD: {0} ({1} bytes)", destPath, file.Length);
                }
                catch (IOException ex)
                {
                    m_logger.Warning("Error getting length of file {0}", sourcePath);
                    m_logger.Warning(ex);
                }
            }
            else
            {
                string sourcePath = contentFile.LocalFullPath;
                string destPath = InitialConfiguration.Projection.InternalMapInstallPath;
                transferObjects.AddRange(CreateUnlocks(unlock, destPath, TransferObject.StorageLocation.Internal));
                transferObjects.Add(TransferObject.CreateFileTransferObject(sourcePath, destPath, TransferObject.StorageLocation.Internal));
                try
                {
                    FileInfo file = new FileInfo(sourcePath);
                    m_logger.Info("Write File to Internal: {0} ({1} bytes)", destPath, file.Length);
                }
                catch (IOException ex)
                {
                    m_logger.Warning("Error getting length of file {0}", sourcePath);
                    m_logger.Warning(ex);
                }
            }

            // Add all 'additional files'
            transferObjects.AddRange(
                GetTransferObjects(
                    mapDto.AdditionalContent.Where(x => x.ShouldInstall),
                    unlocks,
                    InitialConfiguration.InstallSDParts,
                    sdAllowed));

            // Create preprogrammed maps content if the firmware supports it
            var preProgDataTypes = Device.DataTypes["PreProgrammedMaps"];
            var preProgDataType = preProgDataTypes.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.FilePath));
            // The marker file is written only when a PreProgrammedMaps data type has a non-blank
            // internal FilePath.
            if (preProgDataType != null)
            {
                string expressString = string.Format("Dorleren Express v{0}", Utilities.GetClientVersion());
                string expressPath = GPath.SafeCombine(preProgDataType.FilePath, ".express");
                transferObjects.Add(TransferObject.CreateDataTransferObject(expressString, expressPath, TransferObject.StorageLocation.Internal));

                GLog.Info("Write File to Internal: {0} ({1} bytes)", expressPath, expressString.Length);
            }

            // Transfer all the data
            var calculator = new TransferRateCalculator();
            
            try
            {
                // Log device update files if successful/failed transfer
                m_installInfo.UnaffectedPartNumbers = Device.UpdateFiles.Select(x => x.Key).ToList();

                GLog.Info("Transferring {0} dtos", transferObjects.Count);
                // The callback reports bytes, which are stored as KB. For example, sent 5,242,880
                // of 10,485,760 gives 5120 of 10240 KB. TotalInstallSize is overwritten with the
                // real total.
                DeviceIO.TransferFilesToDevice(mp, transferObjects, (sent, total) =>
                {
                    long transferredKB = sent / 1024;
                    long totalKB = total / 1024;
                    calculator.TotalSize = totalKB;
                    calculator.TotalTransferred = transferredKB;

                    m_progress.TotalInstallSize = totalKB;
                    m_progress.TotalInstalled = transferredKB;
                    m_progress.TransferRate = calculator.TransferRate;
                    m_progress.TimeRemaining = calculator.TimeRemaining;
                    m_progress.PercentComplete = calculator.PercentComplete;
                });

                GLog.Info("Transfer complete, {0} KB transferred", calculator.TotalTransferred);
                // Transferring more than projected is only logged with the per-file list. The
                // install still counts as successful.
                if (InitialConfiguration.Projection.MapContent.GetTotalInstallKB() < calculator.TotalTransferred)
                {
                    GLog.Error(
                        "Projected to transfer {0} KB but actually transferred {1} KB)",
                        InitialConfiguration.Projection.MapContent.GetTotalInstallKB(),
                        calculator.TotalTransferred);
                    LogTransfers(transferObjects);
                }

                // The transfer rate is saved only after a successful transfer.
                calculator.SaveHistoricalTransferRate(Service, UnitID);
                
                return true;
            }
            catch (IOException ex)
            {
                m_logger.Error("MapUpdateOperation transfer failed: {0}", ex.ToString());
                LogTransfers(transferObjects);
                m_progress.Phase = OperationPhase.Failed;

                // Check the HRESULT code stored in the exception for the specific error.
                const int FunctionalTestEnum = 0x7FF8FFFF;

                // The exception's HResult is masked. A masked value of 19 is reported as
                // WriteErrorDeviceIsFull, and any other as WriteError.
                int hResultForExcep = (Marshal.GetHRForException(ex) & FunctionalTestEnum);
                m_progress.ErrorCode = (hResultForExcep == 19) ? DeviceOpErrorCode.WriteErrorDeviceFull : DeviceOpErrorCode.WriteError;
                
                m_fatalException = ex;
                GetPostInstallFreeSpace();
                OnOperationComplete(true);
                return false;
            }
        }

        /// <summary>
        /// Creates the on-device transfer objects that contains the given unlock's unlock data.
        /// Returns an empty collection if the unlock file is empty.
        /// </summary>
        /// <param name="unlock">The unlock object from the core service to stream.</param>
        /// <param name="unlockableFile">Filename of the file being unlocked on the device -- the unl file will be created with the same name.</param>
        /// <param name="location">The location to create the unlock in, internal or SD.</param>
        /// <returns>Transfer objects that contain the unlock data, or an empty collection if no unlock is required.</returns>
        private IEnumerable<TransferObject> CreateUnlocks(CoreUnlockDto unlock, string unlockableFile, TransferObject.StorageLocation location)
        {
            // Returns nothing when there is no unlock, or when both UnlockCode and Gma are null.
            if (unlock == null || (unlock.UnlockCode == null && unlock.Gma == null))
            {
                return Enumerable.Empty<TransferObject>();
            }
            List<TransferObject> dtos = new List<TransferObject>();

            if (!string.IsNullOrWhiteSpace(unlock.UnlockCode))
            {
                // The extension is replaced, e.g. Map\gmapprom.img gives Map\gmapprom.unl. The
                // .gma file below is named the same way.
                string unlFile = Path.ChangeExtension(unlockableFile, "unl");
                dtos.Add(TransferObject.CreateDataTransferObject(unlock.UnlockCode, unlFile, location));

                string locationName = location == TransferObject.StorageLocation.Sd ? "SD" : "Internal";
                m_logger.Info("Write File to {0}: {1} ({2} bytes)", locationName, unlFile, unlock.UnlockCode.Length);
            }

            if ((unlock.Gma != null) && (unlock.Gma.Length > 0))
            {
                string gmaFile = Path.ChangeExtension(unlockableFile, "gma");
                dtos.Add(TransferObject.CreateDataTransferObject(unlock.Gma, gmaFile, location));

                string locationName = location == TransferObject.StorageLocation.Sd ? "SD" : "Internal";
                m_logger.Info("Write File to {0}: {1} ({2} bytes)", locationName, gmaFile, unlock.Gma.Length);
            }

            return dtos;
        }

        /// <summary>
        /// Removes all unchecked language files from the given languages (all of them).
        /// </summary>
        /// <param name="languagePacks">The language packs to remove</param>
        /// <returns>True on success, false on failure</returns>
        private bool RemoveLanguageFiles(IEnumerable<LanguagePack> languagePacks)
        {
            // Null or empty input is treated as success with nothing removed.
            if (languagePacks == null || !languagePacks.Any())
            {
                return true;
            }

            // Only need to delete files that weren't selected by default
            HashSet<string> localesToKeep = LanguagePackHelper.GetLanguagePacks(Device, DeviceIO);
            long totalRemoved = 0L;

            var mp = Device.MountPoint;
            try
            {
                foreach (LanguagePack langPack in languagePacks.Where(pack => !localesToKeep.Contains(pack.Locale)))
                {
                    // The total counts a pack's full install size even if some of its files are
                    // missing. It is only logged.
                    totalRemoved += langPack.TotalInstallSize;
                    GLog.Info("Removing files for language pack {0} size = {1}", langPack.DisplayName, langPack.TotalInstallSize);
                    foreach (MapLanguageFile file in langPack.MapFiles)
                    {
                        var updateFiles = Device.UpdateFiles[file.Dto.PartNumber];
                        foreach (DeviceUpdateFile updateFile in updateFiles)
                        {
                            if (updateFile.FilePath != null && updateFile.FileName != null)
                            {
                                // Update File
                                var lPath = Path.Combine(updateFile.FilePath, updateFile.FileName);
                                // Per-file failures are logged and skipped, so one bad file does
                                // not stop the rest.
                                try
                                {
                                    if (DeviceIO.FileExistsInternal(mp, lPath))
                                    {
                                        GLog.Info("Deleting language pack map file: {0}", lPath);
                                        DeviceIO.DeleteFileInternal(mp, lPath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GLog.Info("exception {0} deleting language pack map file {1}", ex.Message, lPath);
                                }
                            }
                        }
                    }

                    foreach (SoftwareLanguageFile file in langPack.Software)
                    {
                        var updateFiles = Device.UpdateFiles[file.Dto.PartNumber];
                        foreach (DeviceUpdateFile updateFile in updateFiles)
                        {
                            if (updateFile.FilePath != null && updateFile.FileName != null)
                            {
                                // Update File
                                var lPath = Path.Combine(updateFile.FilePath, updateFile.FileName);
                                try
                                {
                                    if (DeviceIO.FileExistsInternal(mp, lPath))
                                    {
                                        GLog.Info("Deleting language pack software file: {0}", lPath);
                                        DeviceIO.DeleteFileInternal(mp, lPath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GLog.Info("exception {0} deleting language pack software file {1}", ex.Message, lPath);
                                }

                            }
                        }
                    }
                }

                GLog.Info("Removing language files; totalRemoved = {0}", totalRemoved);
            }
            catch (IOException ex)
            {
                m_logger.Warning("MapUpdateOperation remove language packs failed: {0}", ex.ToString());
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.WriteError;
                m_fatalException = ex;
                OnOperationComplete(true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the installation transfer objects for the given content dtos.
        /// Will skip content that the device does not support, however if content cannot be installed, it will try.
        /// </summary>
        /// <param name="dtos">Content to attempt installing</param>
        /// <param name="unlocks">The unlocks used by the content (mapped by part number)</param>
        /// <param name="sdPartNumbers">Part numbers to install to SD, if not allowed this section will be ignored</param>
        /// <param name="sdAllowed">Whether or not SD install is permitted.</param>
        /// <returns>Tranfer objects that would install the content</returns>
        private IEnumerable<TransferObject> GetTransferObjects(IEnumerable<CoreContentDto> dtos, ILookup<string, CoreUnlockDto> unlocks, IEnumerable<string> sdPartNumbers, bool sdAllowed)
        {
            HashSet<string> langPacks = LanguagePackHelper.GetLanguagePacks(Device, DeviceIO);
            HashSet<string> installed = new HashSet<string>();
            MapInstallProjection projection = InitialConfiguration.Projection;

            // The map's own path is seeded into the collision set so no additional file is given
            // the same destination.
            string mapFolder = projection.InternalMapInstallPath ?? projection.SDMapInstallPath;
            if (!string.IsNullOrWhiteSpace(mapFolder))
            {
                installed.Add(mapFolder.ToLowerInvariant());
            }

            List<TransferObject> transferObjects = new List<TransferObject>();
            List<string> sdPartNumbersList = sdPartNumbers.ToList();

            foreach (CoreContentDto dto in dtos)
            {
                // Content types the device does not list, or lists with no entries, are skipped.
                if (!Device.DataTypes.Contains(dto.ContentType) || !Device.DataTypes[dto.ContentType].Any())
                {
                    m_logger.Warning("Ignoring unsupported data type {0}", dto.ContentType);
                    continue;
                }

                // Localized content is skipped only when the device reports language packs and
                // this locale is not among them. Content with no locale is always kept.
                if (langPacks.Any() && (!string.IsNullOrEmpty(dto.Locale) && !langPacks.Contains(dto.Locale)))
                {
                    m_logger.Info("Ignoring not installed Language ({0}): {1} ({2} KB)", dto.Locale, dto.DeliverableFile.LocalRelativePath, dto.GetTotalInstallKB());
                    continue;
                }

                // Only the first data type for the content type is used.
                DeviceDataType type = Device.DataTypes[dto.ContentType].First();
                CoreFile file = dto.DeliverableFile;

                // GMAP3D and GMAPPROM1 need to be reversed -- just easier to do it now
                string destOverrideFileName = null;
                if ("gmap3d.img" == file.LocalFileName && !string.IsNullOrWhiteSpace(mapFolder) && "gmapprom1.img" == Path.GetFileName(mapFolder))
                {
                    // The rename applies only when the map destination's file name is
                    // gmapprom1.img.
                    destOverrideFileName = "gmap3d1.img";
                }

                if (dto.ShouldInstall)
                {
                    bool installToSD = sdPartNumbersList.Contains(dto.PartNumber) && sdAllowed;
                    TransferObject transferObject = CreateTransferObject(type, file, installToSD, destOverrideFileName, installed);
                    // Null means the type has no folder for that location, or all name variants
                    // were taken.
                    if (transferObject == null)
                    {
                        GLog.Info("Unable to create transfer object for file: {0}", file.LocalFileName);
                        continue;
                    }

                    if (unlocks[dto.PartNumber].Any())
                    {
                        CoreUnlockDto unlockDto = unlocks[dto.PartNumber].First();
                        // Unlock files are named after the final destination, including any number
                        // suffix added for a collision.
                        transferObjects.AddRange(CreateUnlocks(unlockDto, transferObject.DestinationPath, transferObject.Location));
                    }

                    transferObjects.Add(transferObject);
                    // The path is recorded lower-cased so later content cannot reuse it.
                    installed.Add(transferObject.DestinationPath.ToLowerInvariant());

                    try
                    {
                        FileInfo fileInfo = new FileInfo(transferObject.SourcePath);
                        string locationName = transferObject.Location == TransferObject.StorageLocation.Internal ? "Internal" : "SD";
                        m_logger.Info("Write File to {0}: {1} ({2} bytes)", locationName, transferObject.DestinationPath, fileInfo.Length);
                    }
                    catch (IOException ex)
                    {
                        m_logger.Warning("Error getting length of file {0}", transferObject.SourcePath);
                        m_logger.Warning(ex);
                    }
                }
                else
                {
                    m_logger.Info("Skipping reinstall only file: {0}", file.LocalFileName);
                }
            }

            return transferObjects;
        }
        
        /// <summary>
        /// Helper method to handle the cleanup of this operation.
        /// </summary>
        private void OnOperationComplete(bool duringInstall)
        {
            try
            {
                // The options are read before stopping, then restarted without Internal. For
                // example, Internal|SD is restarted as SD, while Internal alone leaves
                // NotInstalled and the update stays stopped.
                var options = Service.GetUpdateOptions(InitialMapUpdate.Key) as CoreMapUpdateOptionsDto;
                Service.StopUpdate(InitialMapUpdate.Key);

                if (options != null)
                {
                    options.InstallLocations &= ~CoreInstallLocations.Unit;
                    if (options.InstallLocations != CoreInstallLocations.None)
                    {
                        Service.StartUpdate(InitialMapUpdate.Key, options);
                    }
                }
            }
            catch (CoreServiceUnavailableException exception)
            {
                GLog.Warning("Unable to get update options during operation complete");
                GLog.Warning(exception);
            }
            catch (CoreServiceCallFailedException exception)
            {
                GLog.Warning("Unable to get update options during operation complete");
                GLog.Warning(exception);
            }
            catch (CoreException exception)
            {
                GLog.Warning("Unable to get update options during operation complete");
                GLog.Warning(exception);
            }

            // All barriers are cleared on any completion, success or not.
            m_progress.Barriers = OperationBarrier.None;

            // For Canceled, Result and Error are left unset.
            if (m_progress.Phase == OperationPhase.Succeeded)
            {
                m_installInfo.Result = CoreLibrary.EventReporting.CoreResult.Success;
            }
            else if (m_progress.Phase != OperationPhase.Canceled)
            {
                m_installInfo.Result = CoreLibrary.EventReporting.CoreResult.Failure;
                // Without a captured exception, the error code's name becomes the error text.
                m_installInfo.Error = m_fatalException != null ? new CoreException(m_fatalException) : new CoreException(m_progress.ErrorCode.ToString());
            }

            // Analytics are sent only for completions raised during the install stage. Analytics
            // failures are logged and never stop completion.
            if (duringInstall)
            {
                // Log analytics event
                try
                {
                    LogAnalytics();
                }
                catch (Exception ex)
                {
                    GLog.Warning("Unable to send analytics for update: {0}", InitialMapUpdate.Key);
                    GLog.Warning(ex);
                    CoreLibrary.EventReporting.CoreEventReporter.LogHandledExceptionEvent("Caught exception sending analytics", ex);
                }
            }
            // Copying to a local keeps a handler removed between the null check and the call from
            // causing a null invocation.
            EventHandler<OperationCompleteArgs> evt = OperationComplete;
            if (evt != null)
            {
                evt(this, new OperationCompleteArgs(Progress));
            }
        }

        /// <summary>
        /// Common exception handler for exceptions in aggregate exceptions.
        /// </summary>
        /// <param name="exception">Exception that was thrown.</param>
        /// <returns>Returns true</returns>
        private bool ExceptionHandler(Exception exception)
        {
            // Always returning true makes AggregateException.Handle treat every exception as
            // handled. A TaskCanceledException also counts as a cancellation here.
            if (exception is OperationCanceledException)
            {
                m_progress.Phase = OperationPhase.Canceled;
            }
            else if (exception is InvalidMapInstallException)
            {
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.MapErrorConfigurationFailed;
                m_fatalException = exception;
                m_logger.Error(exception);
            }
            else if (exception is IOException)
            {
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.ReadError;
                m_fatalException = exception;
                m_logger.Error(exception);
            }
            else
            {
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.WriteError;
                m_fatalException = exception;
                m_logger.Error(exception);
            }
            return true;
        }

        /// <summary>
        /// Logs the analytics event appropriately.
        /// </summary>
        private void LogAnalytics()
        {
            CoreContentDto contentDto = null;
            // Falls back to the initial update when completion came before the download finished.
            var updateDto = DownloadedMapUpdate ?? InitialMapUpdate;
            if (m_projection != null)
            {
                // The chosen map is used when a projection was recorded. Otherwise the recommended
                // content is used.
                contentDto = updateDto.AvailableContent.FirstOrDefault(x => x.PartNumber.EqualsIgnoreCase(this.m_projection.MapPartNumber));
            }
            if (contentDto == null)
            {
                contentDto = updateDto.RecommendedContent;
            }

            //// Setup analytics event
            var mapUpdateInfo = new Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreAnalyticMapUpdateInfo();

            // Shared props :  
            mapUpdateInfo.GroupCode = updateDto.GroupCode;
            mapUpdateInfo.IsReinstall = updateDto.IsReinstall;
            mapUpdateInfo.Version = updateDto.Version;
            mapUpdateInfo.MapUpdateType = updateDto.MapUpdateType;
            
            mapUpdateInfo.PartNumber = "Unknown";   // part number is not used, but an artifact of the native object, it's always unknown
            
            // Recommended content
            mapUpdateInfo.RecommendedContentDisplayName = updateDto.RecommendedContent != null ? updateDto.RecommendedContent.DisplayName : string.Empty;
            mapUpdateInfo.RecommendedContentPartNumber = updateDto.RecommendedContent != null ? updateDto.RecommendedContent.PartNumber : string.Empty;

            // Selected content
            mapUpdateInfo.SelectedContentDisplayName = contentDto.DisplayName;
            mapUpdateInfo.SelectedContentPartNumber = contentDto.PartNumber;
            
            m_installInfo.InstalledPartNumbers = new List<string>() { contentDto.PartNumber };
            m_installInfo.InstalledPartNumbers.AddRange(contentDto.AdditionalContent.Select(x => x.PartNumber));
            m_installInfo.RemovedPartNumbers = updateDto.PartNumbersToRemove.Select(x => x.Identifier).ToList();

            // The selected location is always recorded as Internal.
            m_installInfo.SelectedInstallLocations = CoreInstallLocations.Unit;
            m_installInfo.SupportedInstallLocations = updateDto.SupportedInstallLocations;
            m_installInfo.Duration.TimeEnded = DateTime.UtcNow;
            
            m_installInfo.TransferredKB = contentDto.GetTotalInstallKB();
            // With no projection recorded, no removed space is reported.
            m_installInfo.RemovedFilesKB = m_projection == null ? 0L : m_projection.InternalFilesToRemoveKB + m_projection.SDFilesToRemoveKB;

            // If the install list contains anything not in m_installedPartNumbers or m_installedRemovePartNumbers, 
            //  it moves to an 'unaffectedPartNumbers' 
            var innerList = new List<String>(updateDto.PartNumbersToRemove.Select(x => x.Identifier).ToList());
            innerList.Add(contentDto.PartNumberToReplace); //also filter out the content that was replaced
            m_installInfo.UnaffectedPartNumbers = m_installInfo.UnaffectedPartNumbers.Except(innerList).ToList();

            // Send Event
            CoreLibrary.EventReporting.CoreEventReporter.LogAnalyticEvent(new CoreLibrary.EventReporting.CoreUpdateStageEndedEvent()
            {
                Stage = CoreLibrary.EventReporting.CoreAnalyticUpdateStage.Install,
                UpdateKey = updateDto.Key,
                UpdateType = CoreUpdateType.Map,
                MapUpdateInfo = mapUpdateInfo,
                DeviceInfo = new CoreLibrary.EventReporting.CoreAnalyticDeviceInfo()
                {
                    UnitId = Device.UnitID,
                    SoftwareVersion = Device.FirmwareVersion,
                    SoftwarePartNumber = Device.FirmwarePartNumber
                },
                InstallInfo = m_installInfo
            });
        }

        /// <summary>
        /// Gets the download or install size of the given part number in the update.
        /// </summary>
        /// <param name="update">The map update dto to find the content in.</param>
        /// <param name="partNumber">The part number to find in the update.</param>
        /// <param name="download">True to get download size, false for install.</param>
        /// <returns>The total size in KB, or -1 if the part number is not found</returns>
        private static long GetUpdateSize(CoreMapUpdateDto update, string partNumber, bool download)
        {
            // Exact, case-sensitive match. For example, a part number absent from AvailableContent
            // returns -1 for both download and install sizes.
            var availableContentDto = update.AvailableContent.FirstOrDefault(x => x.PartNumber == partNumber);

            if (availableContentDto == null)
            {
                return -1L;
            }

            return download ? availableContentDto.GetTotalDownloadKB() : availableContentDto.GetTotalInstallKB();
        }

        /// <summary>
        /// Adds the free space metric on device to the install properties.
        /// </summary>
        private void GetPostInstallFreeSpace()
        {
            try
            {
                // Free bytes are stored as KB. A failure to read them is only logged.
                m_installInfo.PostInstallFreeKB = DeviceIO.FreeInternalSpace(Device.MountPoint) / 1024;
            }
            catch (IOException e)
            {
                GLog.Error(e);
            }
        }

        /// <summary>
        /// True when any device data type for the map's content type has a DtlxFilePath. Otherwise
        /// true only when the device has an NMaps or SupplementalMaps1 type. Asserts when the part
        /// number is not in AvailableContent.
        /// </summary>
        private bool SupportsSDInstall(string configMapPartNumber)
        {
            var deviceDataTypes = Device.DataTypes;
            var mapDto = InitialMapUpdate.AvailableContent.FirstOrDefault(x=> x.PartNumber.EqualsIgnoreCase(configMapPartNumber));
            GAssert.IsNotNull(() => mapDto, "Invalid map part number");
            var selectedContentDataTypes = deviceDataTypes.Where(x => x.Key == mapDto.ContentType).SelectMany(x => x);

            //NMaps or SupplementalMaps1
            bool hasDTLX = selectedContentDataTypes.Any(x => x.DtlxFilePath != null);
            bool hasDTLXDevice = Device.DataTypes.Any(x => x.Key.EqualsIgnoreCase("NMaps") || x.Key.EqualsIgnoreCase("SupplementalMaps1")) ;

            if (!hasDTLX) return hasDTLXDevice;
            return true;
        }

        /// <summary>
        /// Logs the transfers after an exception has happened.
        /// </summary>
        /// <param name="transferObjects">Transfer objects from the original transfer</param>
        private void LogTransfers(List<TransferObject> transferObjects)
        {
            double totalTransferred = 0.0D;
            GLog.Info("Transferring {0} objects", transferObjects.Count);
            foreach (TransferObject dto in transferObjects)
            {
                string locationName = dto.Location == TransferObject.StorageLocation.Internal ? "Internal" : "SD";
                // Separators are trimmed only so the log line reads cleanly.
                string path = dto.DestinationPath.Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                string type;
                double sizeInKb;
                // File sizes are read from disk and data sizes from their length, both in
                // fractional KB.
                if (dto.Type == TransferObject.SourceType.File)
                {
                    type = "file";
                    sizeInKb = new FileInfo(dto.SourcePath).Length / 1024.0D;
                }
                else
                {
                    type = "bytes";
                    sizeInKb = dto.SourceData.Length / 1024.0D;
                }

                totalTransferred += sizeInKb;
                GLog.Info("Transfer of {0} to: {1} {2}, size {3,0:0.000} KB", type, locationName, path, sizeInKb);
            }
            GLog.Info("Transfer of {0,0:0.000} KB total", totalTransferred);
        }

        /// <summary>
        /// Event handler for when the update status changes.
        /// </summary>
        /// <param name="update">Update dto that is changing</param>
        /// <param name="coreUpdateStatusDto">New map update status</param>
        private void Service_UpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto coreUpdateStatusDto)
        {
            if (update.Key != InitialMapUpdate.Key)
            {
                return;  // not this pass
            }

            switch (coreUpdateStatusDto.Stage)
            {
                // A Failed status fails the operation without sending install analytics.
                case CoreUpdateStage.Failed:

                    // Set state of operation as failed
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOperationUtilities.CoreServiceStatusToErrorCode(coreUpdateStatusDto);
                    m_progress.CustomServerMessage = DeviceOperationUtilities.GetCustomServerMessage(coreUpdateStatusDto);
                    OnOperationComplete(false);
                    break;

                case CoreUpdateStage.Complete:

                    // The request is complete
                    m_progress.Barriers &= ~OperationBarrier.WaitingForDownload;
                    m_progress.Barriers &= ~OperationBarrier.WaitingForBuild;

                    // Complete marks the download (and build) as finished. The downloaded dto is stored before
                    // the event is set, so CompleteInstall never sees it as null after waking.
                    DownloadedMapUpdate = (CoreMapUpdateDto)update;
                    DownloadingComplete.Set();
                    m_logger.Info("MapUpdateOperation ({0}): Download Complete", InitialMapUpdate.Key);
                    break;

                case CoreUpdateStage.Built:

                    // The mid functionality build is complete
                    m_progress.Barriers &= ~OperationBarrier.WaitingForBuild;
                    // Built clears only the build barrier. The download barrier waits for Stopped.
                    break;
            }
        }

        /// <summary>
        /// Event handler for when the core service has downloaded more data about the update
        /// </summary>
        /// <param name="update">Update that is downloading</param>
        /// <param name="status">Download status object</param>
        private void Service_DownloadProgress(CoreUpdateDto update, CoreDownloadStatusDto status)
        {
            if (update.Key != InitialMapUpdate.Key)
            {
                return; // not this pass
            }

            // Progress is ignored once the operation has succeeded or failed, so late updates do
            // not overwrite final figures.
            if (m_progress.Phase == OperationPhase.Succeeded || m_progress.Phase == OperationPhase.Failed)
            {
                return; // not necessary
            }

            m_progress.TotalDownloadSize = status.TotalKB;
            m_progress.TotalDownloaded = status.TransferredKB;
            m_progress.TransferRate = status.SpeedKB;
            m_progress.TimeRemaining = TransferRateCalculator.CalculateTimeRemaining(status.TotalKB, status.TransferredKB, status.SpeedKB);
            // The percentage is updated only when the total is known. Progress is a fraction, e.g.
            // 0.25 becomes 25.
            if (status.TotalKB > 0)
            {
                m_progress.PercentComplete = status.Progress * 100;
            }
        }
    }
}
