/*
 * Runs the chain of checks that comes before starting a set of device updates, then starts them.
 * The order is: new EULAs, the USB do-not-disconnect confirmation, free space at the download
 * path, starting the updates (with an optional backup), and for Golf devices a possible map
 * choice. Each check either moves on to the next one directly, or raises a barrier flag on the
 * progress object and returns. In the second case, the chain resumes only when a caller invokes
 * the matching On...Result method, and a negative answer there cancels. The Golf steps run as
 * background task chains gated by m_deviceAccess. Every outcome ends in OnOperationComplete
 * carrying the same progress object.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using GalaSoft.MvvmLight.Threading;

using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.Core.Services;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

#endregion

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    public class PrepareUpdatesOperation : BaseDeviceOperation
    {
        #region Fields

        /// <summary>
        /// Not readonly because the Golf steps replace it with the instance returned by
        /// WaitForDevice once the device is reconnected.
        /// </summary>
        private IClientDevice m_device;
        private IDeviceIO m_deviceIO;

        private readonly IOperationQueueRepository m_opQueueRepo;
        private readonly IUpdateRepository m_updateRepo;
        private readonly IEulaServiceAgent m_eulaService;

        /// <summary>
        /// Holds the caller's list reference itself, so ContinueGolfMaps clearing and refilling it
        /// is visible to whoever passed it in.
        /// </summary>
        private readonly List<UpdateModel> m_updatesToStart;
        /// <summary>
        /// Only its CoreMapUpdateDto entries are ever used: for AvailableMapUpdates and for the
        /// count in CheckGolfMaps.
        /// </summary>
        private readonly List<UpdateModel> m_availableUpdates;

        private readonly string m_downloadPath;
        /// <summary>
        /// May be null, since the constructor parameter defaults to null; it is passed as-is to the
        /// backup transfer or the application update.
        /// </summary>
        private readonly string m_backupPath;

        /// <summary>
        /// Gate for the Golf device read: Start resets it, AllowDeviceAccess sets it, and the
        /// background task in CheckGolfMaps blocks on it.
        /// </summary>
        private ManualResetEventSlim m_deviceAccess;
        /// <summary>
        /// Cancel fires this token, which aborts the pending device waits and marks the Golf tasks
        /// started with it as canceled rather than faulted.
        /// </summary>
        private CancellationTokenSource m_cancelSource;

        /// <summary>
        /// Its Barriers flags tell the caller what the operation is waiting for; its Phase decides
        /// whether Cancel still has any effect.
        /// </summary>
        private readonly DeviceOpProgress m_progress;

        #endregion

        #region Properties

        public override IDeviceOpProgress Progress
        {
            get
            {
                return m_progress;
            }
        }

        public IEnumerable<UpdateModel> UpdatesToStart
        {
            get
            {
                return m_updatesToStart;
            }
        }

        public IEnumerable<UpdateModel> AvailableMapUpdates
        {
            get
            {
                // Filters lazily, so each enumeration reflects the list's current contents.
                return m_availableUpdates.Where(x => x.Dto is CoreMapUpdateDto);
            }
        }

        public IEnumerable<string> EulaUrls
        {
            // Set only when CheckEulas finds EULAs to show; otherwise it keeps its previous value.
            get; private set;
        }

        public long TotalInstallSizeKB
        {
            // Set only when the space check fails, giving the caller the required total to
            // display.
            get; private set;
        }

        #endregion

        #region Events

        private void OnOperationComplete()
        {
            // Every completion path goes through here, so listeners always receive the current
            // progress with its final Phase.
            OnOperationComplete(new OperationCompleteArgs(Progress));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The two update lists are not null-checked here; a null list would fail later when the
        /// chain first enumerates it.
        /// </summary>
        public PrepareUpdatesOperation(IClientDevice device, IDeviceIO deviceIO, IOperationQueueRepository opQueueRepo, IUpdateRepository updateRepo,
            IEulaServiceAgent eulaService, List<UpdateModel> updatesToStart, List<UpdateModel> availableUpdates, string downloadPath, string backupPath = null)
            : base(device, false, false)
        {
            GAssert.ArgumentIsNotNull(() => device);
            GAssert.ArgumentIsNotNull(() => deviceIO);
            GAssert.ArgumentIsNotNull(() => opQueueRepo);
            GAssert.ArgumentIsNotNull(() => updateRepo);
            GAssert.ArgumentIsNotNull(() => eulaService);
            GAssert.IsNotNullOrWhiteSpace(() => downloadPath);

            m_device = device;
            m_deviceIO = deviceIO;
            m_opQueueRepo = opQueueRepo;
            m_updateRepo = updateRepo;
            m_eulaService = eulaService;
            m_updatesToStart = updatesToStart;
            m_availableUpdates = availableUpdates;
            m_downloadPath = downloadPath;
            m_backupPath = backupPath;

            m_deviceAccess = new ManualResetEventSlim();
            m_cancelSource = new CancellationTokenSource();
            // The GUID suffix makes each instance's Key unique, while DisplayName stays the fixed
            // text.
            m_progress = new DeviceOpProgress(null)
            {
                Type = DeviceOpType.PrepareUpdates,
                Phase = OperationPhase.NotStarted,
                DisplayName = "PrepareUpdates",
                Key = "PrepareUpdates" + Guid.NewGuid().ToString(),
                IsUserVisible = false
            };
        }

        #endregion

        #region Methods

        public override void Start()
        {
            // Resetting first means a later Golf read waits for an AllowDeviceAccess call made
            // after this start; CheckEulas may then run the whole chain synchronously until the
            // first barrier.
            m_deviceAccess.Reset();
            CheckEulas();
        }

        public override void AllowDeviceAccess()
        {
            // Because the event stays set, a call made before the Golf task starts waiting still
            // lets that wait return at once.
            m_deviceAccess.Set();
        }

        public override void Cancel()
        {
            // Once copying has begun, or the operation has already ended as canceled or succeeded,
            // the request is only logged, so completion is not raised a second time.
            if ((m_progress.Phase == OperationPhase.Copying) || (m_progress.Phase == OperationPhase.Canceled) || (m_progress.Phase == OperationPhase.Succeeded))
            {
                GLog.Info("Attempt to cancel PrepareUpdatesOperation when it is copying/canceled/complete.");
                return;
            }

            GLog.Info("Canceling PrepareUpdatesOperation.");
            // Firing the token before changing Phase lets background waits abort; each pending
            // update is then canceled and completion is raised with Phase Canceled.
            m_cancelSource.Cancel();
            m_progress.Phase = OperationPhase.Canceled;
            m_updatesToStart.ForEach(x => x.Cancel());
            OnOperationComplete();
        }

        public override void Dispose()
        {
        }

        public void OnEulasResult(bool didAccept)
        {
            // Each result handler first clears only its own barrier bit, then either cancels or
            // moves to the next check in the chain.
            m_progress.Barriers &= ~OperationBarrier.WaitingForUserEulas;

            if (!didAccept)
            {
                Cancel();
                return;
            }

            CheckUsbDorlerenMode();
        }

        public void OnUsbDorlerenModeResult(bool didAccept)
        {
            // Reached only after CheckUsbDorlerenMode raised this barrier; acceptance continues
            // with the space check.
            m_progress.Barriers &= ~OperationBarrier.WaitingForDoNotDisconnectConfirmation;

            if (!didAccept)
            {
                Cancel();
                return;
            }

            CheckDriveSpace();
        }

        public void OnDriveSpaceResult(bool isOkay)
        {
            // A false answer cancels; true starts the updates even when the measured space was
            // short.
            m_progress.Barriers &= ~OperationBarrier.WaitingForUserDriveSpace;

            if (!isOkay)
            {
                Cancel();
                return;
            }

            StartUpdates();
        }

        public void OnGolfMapChoiceResult(List<UpdateModel> chosenMaps, List<UpdateModel> mapsToDelete, bool didCancel)
        {
            // The chosen and rejected lists come from the caller and are used as-is by
            // ContinueGolfMaps.
            m_progress.Barriers &= ~OperationBarrier.WaitingForUserGolfMapChoice;

            if (didCancel)
            {
                Cancel();
                return;
            }

            ContinueGolfMaps(chosenMaps, mapsToDelete);
        }

        #endregion

        #region Private Methods

        private void CheckEulas()
        {
            // Blank URLs are dropped and duplicates merged before asking the service; whatever
            // non-empty set it returns is what the user must answer through OnEulasResult.
            var eulaURLs = m_eulaService.GetNewEulas(
                m_updatesToStart
                    .Where(x => !string.IsNullOrWhiteSpace(x.EulaUrl))
                    .Select(update => update.EulaUrl).Distinct());

            if (eulaURLs.Any())
            {
                EulaUrls = eulaURLs;
                m_progress.Barriers |= OperationBarrier.WaitingForUserEulas;
            }
            else
            {
                CheckUsbDorlerenMode();
            }
        }

        private void CheckUsbDorlerenMode()
        {
            // Only devices mounted in USB Dorleren mode need the do-not-disconnect confirmation.
            if (m_device.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeUsb)
            {
                // The chain pauses here until OnUsbDorlerenModeResult is called.
                m_progress.Barriers |= OperationBarrier.WaitingForDoNotDisconnectConfirmation;
            }
            else
            {
                CheckDriveSpace();
            }
        }

        private void CheckDriveSpace()
        {
            // Summed values are compared against kilobytes below. For example, with 2,097,152 free
            // bytes (2048 KB) and updates of 1500 and 700, the total of 2200 exceeds the space and
            // raises the barrier.
            long totalInstallSizeKB = m_updatesToStart.Sum(x => x.InstallSize);

            // The free space is measured on the root of the download path, for example the drive
            // root for a path on that drive.
            DriveInfo driveInfo = new DriveInfo(Directory.GetDirectoryRoot(m_downloadPath));
            long availableDriveSpaceKb = 0;

            try
            {
                availableDriveSpaceKb = driveInfo.AvailableFreeSpace / 1024;
            }
            catch (IOException e)
            {
                // On an IOException the available space stays 0, so any positive total raises the
                // space barrier, while a total of 0 still proceeds.
                GLog.Warning("Unable to determine available free space of download path: {0}", m_downloadPath);
                GLog.Warning(e);
            }

            if (totalInstallSizeKB > availableDriveSpaceKb)
            {
                TotalInstallSizeKB = totalInstallSizeKB;
                m_progress.Barriers |= OperationBarrier.WaitingForUserDriveSpace;
            }
            else
            {
                StartUpdates();
            }
        }

        private void StartUpdates()
        {
            GLog.Info("StartUpdates()");
            try
            {
                // Queue up a backup operation if the user has gone through this expensive process.
                var opQueue = m_opQueueRepo.GetOperationQueue(UnitID);
                // A backup is queued only when the device asks for one, is not automotive, no
                // backup operation is already running, and at least one update is not installed
                // only to the card.
                if (m_device.ShouldAlwaysBackup && m_device.MarketSegment != CoreMarketSegment.Automotive)
                {
                    var showBackup = m_updateRepo.RunningOperations.All(x => x.Type != DeviceOpType.Backup);
                    if (showBackup)
                    {
                        var backupUpdates = m_updatesToStart
                            .Where(x => x.MapInstallLocations != CoreInstallLocations.Card);
                        if (backupUpdates.Any())
                        {
                            GLog.Info("Queueing backup");
                            // Uses the first entry of the whole list, whatever its install
                            // location, to decide between the two backup forms.
                            var backupUpdate = m_updatesToStart[0];
                            if(backupUpdate.UpdateType == CoreUpdateType.Application)
                            {
                                //for application type updates, there only single entry in the user selected business. that is the update which has to be downloaded.
                                backupUpdate.BackupPath = m_backupPath;
                            }
                            else
                            {
                                // For non-application updates the backup is a separate queued
                                // device file transfer to the backup path.
                                opQueue.QueueDeviceFileTransfer(m_device, DeviceFileTransferType.Backup, m_backupPath, true);
                            }

                        }
                    }
                }

                // In this flow, most updates will be queued here...
                m_updatesToStart.Where(x => x.CanStart || x.IsFailed).ForEach(x => x.Start());
            }
            catch(Exception e)
            {
                GLog.Warning("StartUpdates() failed.");
                GLog.Warning(e);
                // Any exception from queueing or starting marks the operation failed and skips the
                // Golf check entirely.
                m_progress.Phase = OperationPhase.Failed;
                OnOperationComplete();
                return;
            }

            CheckGolfMaps();
        }

        private void CheckGolfMaps()
        {
            var numAvailableUpdates = m_availableUpdates.Count(x => x.Dto is CoreMapUpdateDto);

            // The map choice is offered only on Golf devices with something to start and exactly
            // three available map updates; every other case completes here.
            if ((m_device.MarketSegment != CoreMarketSegment.Golf) || !m_updatesToStart.Any() || (numAvailableUpdates != 3))
            {
                // No Golf Map choices necessary.
                Complete();
                return;
            }

            GLog.Info("CheckGolfMaps()");

            // Unfortunately we need to reread the device to determine its existing maps.
            var checkMapsTask = Task.Factory.StartNew(() =>
                {
                    m_progress.Barriers |= OperationBarrier.WaitingForDeviceLock;
                    // If Cancel fires the token, this throws an OperationCanceledException for the
                    // task's own token, so the task ends canceled and neither continuation below
                    // runs.
                    m_deviceAccess.Wait(m_cancelSource.Token);
                    m_progress.Barriers &= ~OperationBarrier.WaitingForDeviceLock;

                    // Wait for device to be plugged back in after Cancel Updates phase.
                    if(!m_device.IsConnected)
                    {
                        m_progress.Barriers |= OperationBarrier.WaitingForDevice;
                    }
                    m_device = WaitForDevice(m_cancelSource.Token);
                    m_progress.Barriers &= ~OperationBarrier.WaitingForDevice;

                }, m_cancelSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            // Free internal space is credited with the size of existing files each update would
            // replace. For example, 3,000,000 free plus 145,728 in replaced files gives 3,145,728,
            // which divided by 1024 is 3072; that is compared against the summed image sizes.
            var readMapsTask =
                checkMapsTask.ContinueWith(task =>
                    {
                        // A fault in the wait step is passed on so the failure handler below runs.
                        task.Wait();
                        var mountPoint = m_device.MountPoint;
                        long availableQuickAccessSpaceKB = m_deviceIO.FreeInternalSpace(mountPoint);
                        long totalImageSizeKB = 0;

                        foreach (var update in m_updatesToStart)
                        {
                            var mapDto = update.Dto as CoreMapUpdateDto;
                            if (mapDto != null)
                            {
                                totalImageSizeKB += mapDto.RecommendedContent.GetTotalInstallKB();

                                // Was this image already on the device? If so, count as "freed" space that
                                // the user can choose to use for other maps.
                                string replacePartNum = mapDto.RecommendedContent.PartNumberToReplace;
                                // Files with a blank name are skipped because they cannot form a
                                // path on the device.
                                var updateFiles = m_device.UpdateFiles[replacePartNum]
                                    .Where(x => !string.IsNullOrWhiteSpace(x.FileName));

                                foreach (var updateFile in updateFiles)
                                {
                                    var fullAppgenPath = GPath.SafeCombine(updateFile.FilePath, updateFile.FileName);
                                    if (m_deviceIO.FileExistsInternal(mountPoint, fullAppgenPath))
                                    {
                                        availableQuickAccessSpaceKB += m_deviceIO.FileSizeInternal(mountPoint, fullAppgenPath);
                                    }
                                }
                            }

                            // Software updates are counted the same way as maps, using the
                            // software file's expected size and its own part number.
                            var swUpdate = update.Dto as CoreSoftwareUpdateDto;
                            if(swUpdate != null)
                            {
                                totalImageSizeKB += swUpdate.SoftwareFile.ExpectedKB;
                                // Was this image already on the device? If so, count as "freed" space that
                                // the user can choose to use for other maps.
                            
                                string replacePartNum = swUpdate.PartNumber;
                                var updateFiles = m_device.UpdateFiles[replacePartNum].Where(x => !string.IsNullOrWhiteSpace(x.FileName));

                                foreach (var updateFile in updateFiles)
                                {
                                    var fullAppgenPath = GPath.SafeCombine(updateFile.FilePath, updateFile.FileName);
                                    if (m_deviceIO.FileExistsInternal(mountPoint, fullAppgenPath))
                                    {
                                        availableQuickAccessSpaceKB += m_deviceIO.FileSizeInternal(mountPoint, fullAppgenPath);
                                    }
                                }
                            }
                        }

                        long availableQuickAccessSpaceAsKB = availableQuickAccessSpaceKB / 1024;
                        if (availableQuickAccessSpaceAsKB >= totalImageSizeKB)
                        {
                            // No Golf Map choices necessary.
                            DispatcherHelper.CheckBeginInvokeOnUI(Complete);
                            return;
                        }

                        // Set from the background thread; the flow resumes only when
                        // OnGolfMapChoiceResult is called.
                        m_progress.Barriers |= OperationBarrier.WaitingForUserGolfMapChoice;

                    }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);

            // Runs on the UI scheduler only when the wait or read step throws.
            readMapsTask.ContinueWith(task =>
                {
                    GLog.Warning("CheckGolfMaps() failed.");
                    GLog.Warning(task.Exception.Flatten().GetBaseException());
                    // Also reached when the wait step faults, because the read continuation
                    // rethrows that fault through task.Wait.
                    m_progress.Phase = OperationPhase.Failed;
                    OnOperationComplete();

                }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskHelper.Instance.UITaskScheduler);
        }

        /// <summary>
        /// Chains four steps: wait for the device on a pool thread, cancel the rejected updates on
        /// the UI scheduler, delete their files and report them on a pool thread, then start the
        /// chosen maps on the UI scheduler.
        /// </summary>
        private void ContinueGolfMaps(List<UpdateModel> chosenMaps, List<UpdateModel> mapsToDelete)
        {
            GLog.Info("ContinueGolfMaps()");
            
            var waitForDeviceTask = Task.Factory.StartNew(() =>
            {
                m_device = WaitForDevice(m_cancelSource.Token);
                // The WaitingForDevice bit is cleared here without being set first in this method;
                // it may still be set from the earlier Golf check.
                m_progress.Barriers &= ~OperationBarrier.WaitingForDevice;
            }, m_cancelSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            var cancelUpdatesTask = waitForDeviceTask.ContinueWith(task =>
                {
                    // A fault in the wait step is passed on so the failure handler below runs.
                    task.Wait();
                    // Rejected updates are canceled on the UI scheduler before any of their files
                    // are deleted from the device.
                    mapsToDelete.ForEach(x => x.Cancel());
                }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled,
                    TaskHelper.Instance.UITaskScheduler
            );

            var deleteMapsTask = cancelUpdatesTask.ContinueWith(task =>
                {
                    // Rethrows a fault from the cancel step, so that failure reaches the
                    // OnlyOnFaulted handler instead of deleting anything.
                    task.Wait();
                    var mountPoint = m_device.MountPoint;

                    foreach (var updateToDelete in mapsToDelete)
                    {
                        // Direct cast: an entry without a CoreMapUpdateDto throws here, faults the
                        // task, and triggers the failure handler.
                        var mapDto = (CoreMapUpdateDto)updateToDelete.Dto;

                        var replacePartNum = mapDto.RecommendedContent.PartNumberToReplace;
                        var updateFiles = m_device.UpdateFiles[replacePartNum].Where(x =>
                            !string.IsNullOrWhiteSpace(x.FileName));

                        foreach (var updateFile in updateFiles)
                        {
                            var fullAppgenPath = GPath.SafeCombine(updateFile.FilePath, updateFile.FileName);
                            if (m_deviceIO.FileExistsInternal(mountPoint, fullAppgenPath))
                            {
                                // Only files that exist on the device are deleted; missing ones
                                // are skipped silently.
                                m_deviceIO.DeleteFileInternal(mountPoint, fullAppgenPath);
                            }
                        }
                    }

                    // Tell the server that user rejected this golf image, so it does not offer it in the future.
                    var rejectedMapsList = mapsToDelete.Select(x => ((CoreMapUpdateDto)x.Dto).GroupCode).ToList();
                    try
                    {
                        // A failure to report the rejected maps is only logged, so deletion and
                        // starting still go ahead.
                        CoreService.Instance.SetDeviceRejectedMaps(m_device.UnitID, rejectedMapsList);
                    }
                    catch (Exception e)
                    {
                        GLog.Warning("Failed to set device's rejected maps");
                        GLog.Warning(e);
                    }

                    // Cleared and refilled in place rather than replaced, so every holder of the
                    // list sees exactly the chosen maps.
                    this.m_updatesToStart.Clear();
                    this.m_updatesToStart.AddRange(chosenMaps);
                }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);

            // At most one of this and the next continuation runs, depending on whether the delete
            // step faulted; neither runs once the flow is cancelled.
            deleteMapsTask.ContinueWith(task =>
                    {
                        // Applies the same start filter as StartUpdates, now to the user's chosen
                        // maps only.
                        m_updatesToStart.Where(x => x.CanStart || x.IsFailed).ForEach(x => x.Start());
                        Complete();

                    }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskHelper.Instance.UITaskScheduler);

            deleteMapsTask.ContinueWith(task =>
                {
                    GLog.Warning("ContinueGolfMaps() failed.");
                    GLog.Warning(task.Exception.Flatten().GetBaseException());
                    // Any fault from the wait, cancel or delete step ends the operation as failed,
                    // without starting the chosen maps.
                    m_progress.Phase = OperationPhase.Failed;
                    OnOperationComplete();

                }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskHelper.Instance.UITaskScheduler);
        }

        private void Complete()
        {
            // Clears every barrier at once, because success can be reached while a bit such as
            // WaitingForDevice is still set.
            m_progress.Barriers = OperationBarrier.None;
            m_progress.Phase = OperationPhase.Succeeded;
            OnOperationComplete();
        }

        #endregion
    }
}
