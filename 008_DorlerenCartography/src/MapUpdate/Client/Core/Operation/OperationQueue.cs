/*
 * Keeps one device's operations (map, firmware, garage, backup and restore, sync, language pack,
 * prepare-updates, computer install, restart) so that at most one of them, the lock holder, has
 * device access at a time. Each public Queue method builds its operation on the UI dispatcher,
 * drops a finished operation with the same key, and hands it to QueueOperation. QueueOperation
 * either makes the operation the lock holder or adds it to the waiting list.
 * DeviceOperationOnOperationComplete then files finished operations and promotes the head of the
 * list. Operations that need a cross-process lock first wait on a named system semaphore in a
 * background task before AllowDeviceAccess is dispatched. The lists, the lock holder and the
 * system-lock map are guarded by m_lock, and user answers to prompts are routed to the lock holder
 * or the first matching waiting operation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset;
using Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Firmware;
using Dorleren.Cartography.MapUpdate.Client.Core.Garage;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.Core.Services;
using Dorleren.Cartography.MapUpdate.Client.Core.Sync;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    public class OperationQueue : IOperationQueue
    {
        private readonly IDeviceRepository m_deviceRepo;
        private readonly CoreService m_coreService;
        private readonly IDeviceIO m_deviceIo;
        private readonly ElevatedInstallerProxy m_elevatedInstaller;
        /// <summary>
        /// Operations waiting for device access, in the order they will be promoted; the current
        /// lock holder is never in this list.
        /// </summary>
        private readonly List<IDeviceOperation> m_operationQueue;
        /// <summary>
        /// Finished operations whose Sticky flag is set, kept so their progress still appears in
        /// GetDeviceOpProgresses and RestartOperationHistory until removed by key or by ResetQueue.
        /// </summary>
        private readonly List<IDeviceOperation> m_completedQueue;
        private readonly GLogWriter m_logger;

        /// <summary>
        /// The single operation currently allowed device access; null when nothing holds the
        /// device.
        /// </summary>
        private IDeviceOperation m_deviceLockOperation;
        /// <summary>
        /// Tracks whether SetThreadExecutionState was last called with ES_SYSTEM_REQUIRED, so
        /// entering and leaving sleep prevention each happen once per busy period.
        /// </summary>
        private bool m_isPreventingSleep;
        private readonly OperationQueueProgress m_queueProgress;

        /// <summary>
        /// Returns null whenever no operation holds the lock, even if operations are waiting; a
        /// visible lock holder always wins over waiting operations.
        /// </summary>
        public IDeviceOpProgress CurrentOperation
        {
            get
            {
                if (m_deviceLockOperation != null)
                {
                    // If the lock op is a "hidden" op, check if we have a visible op and show that progress instead.
                    if (!m_deviceLockOperation.Hidden)
                        return m_deviceLockOperation.Progress;

                    IDeviceOperation visibleOp = m_operationQueue.FirstOrDefault(x => !x.Hidden);

                    if (visibleOp != null)
                        return visibleOp.Progress;
                }
                return null;
            }
        }

        public IOperationQueueProgress QueueProgress
        {
            get
            {
                return m_queueProgress;
            }
        }

        /// <summary>
        /// True while any sticky finished operation is retained in the completed list.
        /// </summary>
        public bool HasCompletedUpdates
        {
            get
            {
                lock (m_lock)
                {
                    return m_completedQueue.Count > 0;
                }
            }
        }

        /// <summary>
        /// Builds a new list on each call: waiting firmware operations that need a restart with
        /// backup come first, then the lock holder if it is such an operation. The result is passed
        /// as a snapshot into new map and firmware operations.
        /// </summary>
        public List<IDeviceOpProgress> RequiredOperations
        {
            get
            {
                List<IDeviceOpProgress> progresses =
                    m_operationQueue.OfType<FirmwareDeviceOperation>()
                        .Where(x => x.NeedsRestartWithBackup)
                        .Select(x => x.Progress)
                        .ToList();

                FirmwareDeviceOperation firmwareOp = m_deviceLockOperation as FirmwareDeviceOperation;

                if (firmwareOp != null && firmwareOp.NeedsRestartWithBackup)
                    progresses.Add(m_deviceLockOperation.Progress);

                return progresses;
            }
        }

        /// <summary>
        /// Ordered as completed, then lock holder, then waiting, and keeps restart operations plus
        /// firmware operations needing a restart with backup. A null lock holder is skipped because
        /// IsOpRequiredForRestart returns false for null.
        /// </summary>
        public List<IDeviceOpProgress> RestartOperationHistory
        {
            get
            {
                List<IDeviceOpProgress> progresses = new List<IDeviceOpProgress>();
                foreach (IDeviceOperation op in m_completedQueue)
                {
                    if (IsOpRequiredForRestart(op))
                        progresses.Add(op.Progress);
                }

                if (IsOpRequiredForRestart(m_deviceLockOperation))
                    progresses.Add(m_deviceLockOperation.Progress);

                foreach (IDeviceOperation op in m_operationQueue)
                {
                    if (IsOpRequiredForRestart(op))
                        progresses.Add(op.Progress);
                }

                return progresses;
            }
        }

        /// <summary>
        /// Device this queue serves; sync events and the system semaphore name are both keyed on
        /// it.
        /// </summary>
        public long UnitID { get; private set; }

        /// <summary>
        /// Raised from DeviceOperationOnOperationComplete when only hidden operations remain, after
        /// marking queue progress as not running.
        /// </summary>
        public event EventHandler OperationsFinished;

        /// <summary>
        /// Raised when a visible operation is queued and after ResetQueue; hidden operations never
        /// raise it.
        /// </summary>
        public event EventHandler QueueChanged;

        /// <summary>
        /// Raised only for visible operations that completed while holding the device lock.
        /// </summary>
        public event EventHandler<OperationCompleteArgs> OperationComplete;

        /// <summary>
        /// Per-operation state for the cross-process semaphore. HeldSemaphore is set once the
        /// semaphore exists, IsHeld only after the wait actually obtained it, and IsCanceled and
        /// CancelSource let cancel paths end a pending wait early.
        /// </summary>
        private class SystemLock
        {
            public Semaphore HeldSemaphore;
            public bool IsHeld;
            public bool IsCanceled;
            public CancellationTokenSource CancelSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Keys of sync statuses already queued from SyncStatusChanged events, used to avoid
        /// queuing the same sync twice.
        /// </summary>
        private HashSet<string> m_syncKeys = new HashSet<string>();
        /// <summary>
        /// Serializes semaphore acquisition across this queue's background tasks, so only one of
        /// them is creating or waiting on the semaphore at a time.
        /// </summary>
        private readonly object m_semaphoreLock = new object();
        /// <summary>
        /// Maps operation key to its SystemLock. It is written on the UI thread and read from
        /// background tasks, hence the concurrent dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<string, SystemLock> m_opKeysToSystemLocks = new ConcurrentDictionary<string, SystemLock>();
        /// <summary>
        /// Guards the two operation lists, the lock holder and m_syncKeys. Monitor locks are
        /// reentrant, so nested calls on the same thread do not block.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Validates dependencies, sets up empty lists and queue progress, seeds sync operations
        /// for syncs already in progress on the device, and only then subscribes to live sync
        /// status changes.
        /// </summary>
        public OperationQueue(long unitID, IDeviceIO deviceIo, IDeviceRepository deviceRepository,
            CoreService coreService, ElevatedInstallerProxy elevatedInstaller, GLogWriter logger)
        {        
            GAssert.ArgumentIsNotNull(() => deviceIo, "deviceIo");
            GAssert.ArgumentIsNotNull(() => deviceRepository, "deviceRepository");
            GAssert.ArgumentIsNotNull(() => coreService, "coreService");
            GAssert.ArgumentIsNotNull(() => elevatedInstaller, "elevatedInstaller");
            GAssert.ArgumentIsNotNull(() => logger, "logger");
            
            m_coreService = coreService;
            m_deviceRepo = deviceRepository;
            m_deviceIo = deviceIo;
            m_elevatedInstaller = elevatedInstaller;
            UnitID = unitID;
            m_operationQueue = new List<IDeviceOperation>();
            m_completedQueue = new List<IDeviceOperation>();
            m_queueProgress = new OperationQueueProgress(unitID, m_coreService, logger);
            m_logger = logger;

            List<CoreSyncStatusDto> syncStatuses = new List<CoreSyncStatusDto>();
            try
            {
                // A finished sync is left out: its operation would complete before this queue
                // listens to it, and would then hold the device lock for ever.
                syncStatuses.AddRange(coreService.GetSyncStatusesForDevice(unitID).Where(x => x.State != CoreSyncState.Finished));
            }                
            catch (Exception e)
            {
                // On failure the status list stays empty, so no sync operations are seeded and
                // construction still succeeds.
                GLog.Warning("Unable to get sync statuses for device: {0}", unitID);
                GLog.Warning(e);
            }

            // Together with the earlier filter, only statuses that are neither Finished nor Failed
            // get a sync operation.
            foreach (CoreSyncStatusDto syncStatus in syncStatuses.Where(x => x.State != CoreSyncState.Failed))
            {
                // First throws InvalidOperationException if the device repository has no device
                // with this unit ID.
                QueueSyncOperation(deviceRepository.AllDevices.First(x => x.UnitID == unitID), syncStatus);
            }

            // Unsubscribed again in CleanUp.
            coreService.SyncStatusChanged += OnCoreServiceSyncStatusChanged;            
        }

        /// <summary>
        /// Queues a map update on the UI dispatcher; off the UI thread the call returns before the
        /// operation is queued. A non-null backupPath marks the update as automatic, and the
        /// current RequiredOperations snapshot is handed to the operation.
        /// </summary>
        public void QueueMapUpdate(IClientDevice device, CoreMapUpdateDto dto, string partNumber, 
                                   IEnumerable<CoreSoftwareUpdateDto> installedSoftware = null, string backupPath = null)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                bool isAuto = backupPath != null;
                MapUpdateOperation mapUpdateOp = new MapUpdateOperation(dto, device, m_deviceIo, m_coreService, 
                                                                        partNumber,
                                                                        new CancellationTokenSource(), 
                                                                        RequiredOperations, m_logger, 
                                                                        isAuto, backupPath, installedSoftware);
                // Removes only a waiting operation with this key whose progress is complete, plus
                // any retained completed one. A same-key operation still running stays, and the
                // new one is queued beside it.
                RemoveDuplicateOperation(mapUpdateOp.Progress.Key);
                QueueOperation(device, mapUpdateOp);

                if (device.MarketSegment == CoreMarketSegment.Aviation)
                {
                    // For aviation devices every waiting RestartDeviceOperation is told not to
                    // restore; a restart that already holds the lock is not touched.
                    m_operationQueue.Where(x => x.Progress.Type == DeviceOpType.Restart)
                                    .OfType<RestartDeviceOperation>()
                                    .ForEach(x => x.ShouldRestore = false);
                }
            });
        }

        /// <summary>
        /// Queues a garage update, replacing any finished operation with the same key.
        /// </summary>
        public void QueueGarageUpdate(IClientDevice device, CoreGarageUpdateDto update, IUpdateRepository updateRepo)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                  {
                                                      GarageDeviceOperation garageDeviceOperation =
                                                          new GarageDeviceOperation(device, m_deviceIo, update, updateRepo);
                                                      RemoveDuplicateOperation(garageDeviceOperation.Progress.Key);
                                                      QueueOperation(device, garageDeviceOperation);   
                                                  });
        }

        /// <summary>
        /// Queues an install to the computer through the elevated installer proxy, with the same
        /// duplicate handling as the other Queue methods.
        /// </summary>
        public void QueueComputerInstall(IClientDevice device, CoreMapUpdateDto update, string installPath)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ComputerInstallOperation op = new ComputerInstallOperation(update, device, installPath, m_elevatedInstaller);
                RemoveDuplicateOperation(op.Progress.Key);
                QueueOperation(device, op);
            });
        }

        /// <summary>
        /// Maps the transfer type to an operation: Backup uses isAutomatic, Restore and Merge
        /// ignore it, and Merge becomes a TransferDeviceOperation.
        /// </summary>
        public void QueueDeviceFileTransfer(IClientDevice device, DeviceFileTransferType type, string path, bool isAutomatic)
        {
            IDeviceOperation op = null;
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                switch(type)
                {
                    case DeviceFileTransferType.Backup:
                        op = new BackupDeviceOperation(device, m_deviceIo, path, isAutomatic);
                        break;
                    case DeviceFileTransferType.Restore:
                        op = new RestoreDeviceOperation(device, m_deviceIo, path);
                        break;
                    case DeviceFileTransferType.Merge:
                        op = new TransferDeviceOperation(device, m_deviceIo, path);
                        break;
                }

                RemoveDuplicateOperation(op.Progress.Key);
                QueueOperation(device, op);
            });
        }

        /// <summary>
        /// Skipped while queue progress reports running or for ANT devices. When both hold, the ANT
        /// message is logged. These operations are queued without duplicate removal.
        /// </summary>
        public void QueueDeviceAttachedOperations(IClientDevice device)
        {
            Action a = null;
            if (!m_queueProgress.IsRunning && !device.IsAntDevice)
            {
                a = () =>
                {                    
                    // Queue speed test op if needed.
                    if (device.HistoricalTransferRate <= 0)
                    {
                        // The transfer-speed operation is only added when no positive historical
                        // rate is recorded (zero or negative); asset collection is always queued.
                        DeviceAttachedOperation op = new DeviceAttachedOperation(device, m_deviceIo, m_coreService);
                        QueueOperation(device, op);
                    }

                    AssetCollectionOperation assetCollectionOperation = new AssetCollectionOperation(device, m_deviceIo);
                    QueueOperation(device, assetCollectionOperation);
                };

                DispatcherHelper.CheckBeginInvokeOnUI(a);
            }
            else if(device.IsAntDevice)
            {
                GLog.Info("Ignoring device attached operations because device is ANT");
            }
            else
            {
                GLog.Info("Ignoring device attached operations because operations are running.");
            }
        }

        /// <summary>
        /// hasPreparedMapUpdate is true when a firmware operation holds the lock, is waiting, or
        /// has succeeded and been retained, and its negation is passed to the new operation.
        /// Duplicates are removed by the update's key rather than the operation's progress key.
        /// </summary>
        public void QueueFirmwareUpdate(IClientDevice device, CoreSoftwareUpdateDto update)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                bool hasPreparedMapUpdate = m_deviceLockOperation is FirmwareDeviceOperation ||
                                            m_operationQueue.OfType<FirmwareDeviceOperation>().Any() ||
                                            m_completedQueue.OfType<FirmwareDeviceOperation>().Any(x => x.Progress.Phase == OperationPhase.Succeeded);

                FirmwareDeviceOperation firmwareDeviceOperation =
                    new FirmwareDeviceOperation(device, m_deviceIo, m_coreService, update, RequiredOperations, !hasPreparedMapUpdate);

                RemoveDuplicateOperation(update.Key);
                QueueOperation(device, firmwareDeviceOperation);

                // Example: map A holds the lock and firmware F needing a restart is queued, giving
                // [F]. Non-aviation queued restarts are removed, then the new restart is inserted
                // after F, giving [F, Restart].
                if (firmwareDeviceOperation.NeedsRestartWithBackup)
                {
                    // Remove restart operations added for other operations
                    if (device.MarketSegment != CoreMarketSegment.Aviation)
                    {
                        // Only the removal is taken under m_lock; the restart added below goes
                        // through QueueOperation, which places it after the last firmware
                        // operation needing a restart.
                        lock (m_lock)
                            m_operationQueue.RemoveAll(x => x.Progress.Type == DeviceOpType.Restart);
                    }
                    else
                    {
                        m_operationQueue.Where(x => x.Progress.Type == DeviceOpType.Restart)
                                       .OfType<RestartDeviceOperation>()
                                       .ForEach(x => x.ShouldRestore = false);
                    }
                    // Add a restart and restore operation
                    QueueRestartDeviceOperation(device);
                }
            });
        }

        /// <summary>
        /// Queues a language pack install, replacing any finished operation with the same key.
        /// </summary>
        public void QueueLanguagePackOperation(IClientDevice device, LanguagePack languagePack)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                LanguagePackOperation op = new LanguagePackOperation(device, m_coreService, languagePack, m_logger, m_deviceIo);
                RemoveDuplicateOperation(op.Progress.Key);
                QueueOperation(device, op);
            });
        }

        /// <summary>
        /// Called from the constructor and from sync events, always through the UI dispatcher.
        /// </summary>
        public void QueueSyncOperation(IClientDevice device, CoreSyncStatusDto syncStatus)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                SyncOperation syncOperation = new SyncOperation(device, m_coreService, syncStatus);

                RemoveDuplicateOperation(syncOperation.Progress.Key);
                QueueOperation(device, syncOperation);
            });
        }

        /// <summary>
        /// Queues the operation that prepares a set of updates. Its prompts are answered through
        /// the OnPrepareUpdates and OnGolfMapsChoiceResult methods.
        /// </summary>
        public void QueuePrepareUpdatesOperation(IClientDevice device, IOperationQueueRepository opQueueRepo, IUpdateRepository updateRepo,
                                                 IEulaServiceAgent eulaService, List<UpdateModel> updatesToInstall, List<UpdateModel> availableUpdates,
                                                 string downloadPath, string backupPath = null)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                PrepareUpdatesOperation op = new PrepareUpdatesOperation(device, m_deviceIo, opQueueRepo, updateRepo, eulaService,
                                                                         updatesToInstall, availableUpdates, downloadPath, backupPath);
                RemoveDuplicateOperation(op.Progress.Key);
                QueueOperation(device, op);
            });
        }


        /// <summary>
        /// Checks the lock holder's key first, then the first waiting operation with that key. It
        /// returns null when the match is not a MapUpdateOperation or nothing matches.
        /// </summary>
        public IMapInstallOptions GetMapInstallOptions(string updateKey)
        {
            MapUpdateOperation op;
            lock (m_lock)
            {
                if (m_deviceLockOperation.Progress.Key == updateKey)
                    op = m_deviceLockOperation as MapUpdateOperation;
                else
                {
                    IDeviceOperation operation = m_operationQueue.FirstOrDefault(x => x.Progress.Key == updateKey);
                    op = operation as MapUpdateOperation;
                }

                return op?.MapInstallOptions;
            }            
        }

        /// <summary>
        /// Only a map update that currently holds the device lock can be continued; a waiting map
        /// update is never reached and the call just logs.
        /// </summary>
        public void ContinueMapInstall(MapInstallStrategy installStrategy)
        {
            GAssert.ArgumentIsNotNull(() => installStrategy, "installStrategy");

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                lock (m_lock)
                {
                    MapUpdateOperation op = m_deviceLockOperation as MapUpdateOperation;
                    if (op == null)
                    {
                        GLog.Warning("Can not continue map install on an operation w/o device lock.");
                        return;
                    }

                    op.ContinueMapInstall(installStrategy);
                }
            });
        }

        /// <summary>
        /// Looks up by key in the lock holder, then the waiting list, and returns a copy of the
        /// EULA URLs or an empty list for any other operation type.
        /// </summary>
        public List<string> GetPrepareUpdatesEulas(string operationKey)
        {
            lock (m_lock)
            {
                IDeviceOperation op = m_deviceLockOperation.Progress.Key == operationKey
                                          ? m_deviceLockOperation
                                          : m_operationQueue.FirstOrDefault(x => x.Progress.Key == operationKey);
                return op is PrepareUpdatesOperation ? ((PrepareUpdatesOperation) op).EulaUrls.ToList() : new List<string>();
            }
        }

        /// <summary>
        /// The answer carries no key, so it goes to the lock holder if it is a
        /// PrepareUpdatesOperation, else to the first waiting one; any other prepare operation does
        /// not receive it.
        /// </summary>
        public void OnPrepareUpdatesEulasResult(bool didAccept)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                lock (m_lock)
                {
                    PrepareUpdatesOperation op = m_deviceLockOperation as PrepareUpdatesOperation ??
                                                 m_operationQueue.OfType<PrepareUpdatesOperation>().FirstOrDefault();
                    if (op == null)
                    {
                        GLog.Warning("OnPrepareUpdatesEulasResult called when no PrepareUpdatesOperation exists.");
                        return;
                    }

                    op.OnEulasResult(didAccept);
                }
            });
        }

        /// <summary>
        /// Same lookup as GetPrepareUpdatesEulas; the size is in kilobytes and 0 means no matching
        /// prepare operation.
        /// </summary>
        public long GetPrepareUpdatesInstallSize(string operationKey)
        {
            lock (m_lock)
            {
                IDeviceOperation op = m_deviceLockOperation.Progress.Key == operationKey
                                          ? m_deviceLockOperation
                                          : m_operationQueue.FirstOrDefault(x => x.Progress.Key == operationKey);
                return op is PrepareUpdatesOperation ? ((PrepareUpdatesOperation) op).TotalInstallSizeKB : 0;
            }
        }

        /// <summary>
        /// Routed like OnPrepareUpdatesEulasResult: lock holder first, then the first waiting
        /// prepare operation.
        /// </summary>
        public void OnPrepareUpdatesDriveSpaceResult(bool isOkay)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {

                lock (m_lock)
                {
                    PrepareUpdatesOperation op = m_deviceLockOperation as PrepareUpdatesOperation ??
                                                 m_operationQueue.OfType<PrepareUpdatesOperation>().FirstOrDefault();

                    if (op == null)
                    {
                        GLog.Warning("OnPrepareUpdatesDriveSpaceResult called when no PrepareUpdatesOperation exists.");
                        return;
                    }

                    op.OnDriveSpaceResult(isOkay);
                }
            });
        }

        /// <summary>
        /// The user's confirmation is forwarded to OnUsbDorlerenModeResult on the chosen prepare
        /// operation.
        /// </summary>
        public void OnPrepareUpdatesUserConfirmationResult(bool isOkay)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {

                lock (m_lock)
                {
                    PrepareUpdatesOperation op = m_deviceLockOperation as PrepareUpdatesOperation ??
                                                 m_operationQueue.OfType<PrepareUpdatesOperation>().FirstOrDefault();

                    if (op == null)
                    {
                        GLog.Warning("OnPrepareUpdatesUserConfirmationResult called when no PrepareUpdatesOperation exists.");
                        return;
                    }

                    op.OnUsbDorlerenModeResult(isOkay);
                }
            });
        }

        /// <summary>
        /// Returns a copy of the prepare operation's available map updates, or an empty list when
        /// the key does not resolve to a prepare operation.
        /// </summary>
        public List<UpdateModel> GetAvailableGolfMaps(string operationKey)
        {
            lock (m_lock)
            {
                IDeviceOperation op = m_deviceLockOperation.Progress.Key == operationKey
                                          ? m_deviceLockOperation
                                          : m_operationQueue.FirstOrDefault(x => x.Progress.Key == operationKey);
                return op is PrepareUpdatesOperation ? ((PrepareUpdatesOperation)op).AvailableMapUpdates.ToList() : new List<UpdateModel>();
            }
        }

        /// <summary>
        /// Forwards chosen maps, maps to delete and the cancel flag to the same prepare operation
        /// the other prompt answers reach.
        /// </summary>
        public void OnGolfMapsChoiceResult(List<UpdateModel> chosenMaps, List<UpdateModel> mapsToDelete, bool didCancel)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                lock(m_lock)
                {
                    PrepareUpdatesOperation op = m_deviceLockOperation as PrepareUpdatesOperation ??
                                                 m_operationQueue.OfType<PrepareUpdatesOperation>().FirstOrDefault();
                    if(op == null)
                    {
                        GLog.Warning("OnGolfMapChoiceResult called when no PrepareUpdatesOperation exists.");
                        return;
                    }

                    op.OnGolfMapChoiceResult(chosenMaps, mapsToDelete, didCancel);
                }
            });
        }

        /// <summary>
        /// Only a firmware operation holding the lock receives the prompt answer; cancel is passed
        /// through unchanged.
        /// </summary>
        public void OnFirmwareContinuePrompt(bool cancel)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                lock(m_lock)
                {
                    FirmwareDeviceOperation firmwareOp = m_deviceLockOperation as FirmwareDeviceOperation;
                    if(firmwareOp == null)
                    {
                        GLog.Warning("OnFirmwareContinuePrompt called when not the current operation");
                        return;
                    }

                    firmwareOp.ContinueFirmwareOperationAfterPrompt(cancel);
                }
            });
        }

        /// <summary>
        /// Cancels and discards every operation, releases all system locks and resets progress
        /// under m_lock. Outside the lock it leaves sleep prevention and raises QueueChanged.
        /// </summary>
        public void ResetQueue()
        {
            lock (m_lock)
            {
                GLog.Info("Reseting operation queue for device {0}", UnitID);
                // Iterates a copy so that changes to the list made while an operation cancels do
                // not break the loop.
                foreach (IDeviceOperation op in m_operationQueue.ToList())
                {
                    op.Cancel();
                }
                m_operationQueue.Clear();
                m_completedQueue.Clear();

                if(m_deviceLockOperation != null)
                {
                    // Unsubscribed before Cancel so the canceled holder's barrier changes no
                    // longer start or stop device polling.
                    m_deviceLockOperation.Progress.PropertyChanged -= DeviceOpProgressOnPropertyChanged;
                    m_deviceLockOperation.Cancel();
                }
                m_deviceLockOperation = null;

                // ConcurrentDictionary.Keys returns a snapshot, so ReleaseSystemLock removing
                // entries does not disturb this loop.
                foreach (string opKey in m_opKeysToSystemLocks.Keys)
                {
                    ReleaseSystemLock(opKey);
                }

                m_queueProgress.Reset();

            }

            if (m_isPreventingSleep)
            {
                GLog.Info("Leaving sleep prevention mode from OperationQueue.ResetQueue");
                m_isPreventingSleep = false;
                // ES_CONTINUOUS alone clears the earlier ES_SYSTEM_REQUIRED request, letting the
                // system sleep again.
                NativeMethods.SetThreadExecutionState(NativeMethods.ExecutionState.ES_CONTINUOUS);
            }

            var q = QueueChanged;
            if (q != null)
                q(this, new EventArgs());
        }

        /// <summary>
        /// Lookup order is waiting list, then lock holder, then completed list; Cancel runs outside
        /// m_lock and the result is true when any of them matched.
        /// </summary>
        public bool CancelOperation(string key)
        {            
            IDeviceOperation op = null;
            lock (m_lock)
            {

                // A waiting prepare operation that would start the keyed update is canceled as a
                // whole, even if the key itself matches nothing else.
                foreach(PrepareUpdatesOperation prepOp in m_operationQueue.OfType<PrepareUpdatesOperation>()
                                                                .Where(prepOp => prepOp.UpdatesToStart.Any(x => x.OperationKey == key)).ToList())
                {
                    prepOp.Cancel();
                }

                op = m_operationQueue.FirstOrDefault(x => x.Progress.Key != null && x.Progress.Key.Equals(key));

                if(op == null && m_deviceLockOperation != null && m_deviceLockOperation.Progress.Key.Equals(key))
                {
                    SystemLock systemLock;
                    // For the lock holder, the pending system-semaphore wait is signaled too, so a
                    // background task still waiting gives up instead of granting access.
                    if (m_opKeysToSystemLocks.TryGetValue(key, out systemLock))
                    {
                        systemLock.IsCanceled = true;
                        systemLock.CancelSource.Cancel();
                    }
                    op = m_deviceLockOperation;
                }
                    
                if(op == null)
                    op = m_completedQueue.FirstOrDefault(x => x.Progress.Key != null && x.Progress.Key.Equals(key));
            }

            if (op != null)
            {
                GLog.Info("Canceling operation {0}", op.Progress.Key);
                op.Cancel();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects waiting, current and completed operations of the given type under m_lock, then
        /// cancels them outside it. Waiting and completed ones must have a non-null key.
        /// </summary>
        public void CancelOperationsByType(DeviceOpType type)
        {
            List<IDeviceOperation> opList = new List<IDeviceOperation>();
            lock (m_lock)
            {
                opList.AddRange(m_operationQueue.Where(op => op.Progress.Key != null && op.Progress.Type.Equals(type)));

                if (m_deviceLockOperation != null && m_deviceLockOperation.Progress.Type.Equals(type))
                {
                    SystemLock systemLock;
                    if (m_opKeysToSystemLocks.TryGetValue(m_deviceLockOperation.Progress.Key, out systemLock))
                    {
                        systemLock.IsCanceled = true;
                        systemLock.CancelSource.Cancel();
                    }
                    opList.Add(m_deviceLockOperation);
                }

                opList.AddRange(m_completedQueue.Where(op => op.Progress.Key != null && op.Progress.Type.Equals(type)));
            }
            foreach(IDeviceOperation op in opList)
            {
                GLog.Info("Canceling operation {0}", op.Progress.Key);
                op.Cancel();
            }
        }

        /// <summary>
        /// Returns a new list ordered completed, current, waiting, which is the order shown to the
        /// user; hidden operations are left out.
        /// </summary>
        public IEnumerable<IDeviceOpProgress> GetDeviceOpProgresses()
        {
            lock (m_lock)
            {
                List<IDeviceOpProgress> progresses = new List<IDeviceOpProgress>();
                progresses.AddRange(m_completedQueue.Where(operation => !operation.Hidden).Select(operation => operation.Progress));
                if (m_deviceLockOperation != null && !m_deviceLockOperation.Hidden)
                    progresses.Add(m_deviceLockOperation.Progress);
                progresses.AddRange(m_operationQueue.Where(operation => !operation.Hidden).Select(operation => operation.Progress));

                return progresses;
            }
        }

        /// <summary>
        /// Pushes the refreshed device object to every operation and to queue progress on the UI
        /// dispatcher.
        /// </summary>
        public void UpdateDevice(IClientDevice device)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                lock (m_lock)
                {

                    m_operationQueue.ForEach(op => op.UpdateDevice(device));

                    if (m_deviceLockOperation != null)
                        m_deviceLockOperation.UpdateDevice(device);

                    m_completedQueue.ForEach(op => op.UpdateDevice(device));

                    m_queueProgress.UpdateDevice(device);
                }
            });
        }

        /// <summary>
        /// Every queued operation is subscribed for completion, started on the dispatcher, and
        /// counted toward sleep prevention. Only the operation that becomes lock holder here is
        /// given device access; the others get it when promoted.
        /// </summary>
        public void QueueOperation(IClientDevice device, IDeviceOperation operation)
        {
            if (operation == null)
                return;

            operation.UpdateDevice(device);

            operation.OperationComplete += DeviceOperationOnOperationComplete;

            bool allowAccess = false;
            // A restart goes right after the last firmware operation needing a restart, or to the
            // front if none waits. Example: lock holder F needs restart and the waiting list is
            // [Map]; FindLastIndex gives -1, so the list becomes [Restart, Map].
            lock (m_lock)
            {
                if (m_deviceLockOperation == null)
                {
                    m_deviceLockOperation = operation;
                    // If the new holder is already waiting for the device, polling starts now;
                    // later barrier changes are handled by DeviceOpProgressOnPropertyChanged.
                    if (m_deviceLockOperation.Progress.Barriers.HasFlag(OperationBarrier.WaitingForDevice))
                        m_deviceRepo.PollForDevice((m_deviceLockOperation.UnitID));

                    m_deviceLockOperation.Progress.PropertyChanged += DeviceOpProgressOnPropertyChanged;

                    allowAccess = true;
                }
                else if (operation.Progress.Type == DeviceOpType.Restart)
                {
                    // Insert our restart op right after the last firmware op that needs a restart.

                    m_operationQueue.Insert(m_operationQueue.FindLastIndex(x => x is FirmwareDeviceOperation ?
                            ((FirmwareDeviceOperation) x).NeedsRestartWithBackup : false) + 1, operation);
                }
                else
                {
                    m_operationQueue.Add(operation);
                }
            }

            // ES_CONTINUOUS with ES_SYSTEM_REQUIRED keeps the system awake until a later call with
            // ES_CONTINUOUS alone.
            if (!m_isPreventingSleep)
            {
                GLog.Info("Entering sleep prevention mode from OperationQueue.QueueOperation");
                m_isPreventingSleep = true;
                NativeMethods.SetThreadExecutionState(NativeMethods.ExecutionState.ES_CONTINUOUS |
                                                      NativeMethods.ExecutionState.ES_SYSTEM_REQUIRED);
            }

            // Start runs for waiting operations as well, so they may progress or finish before
            // holding the lock; the completion handler later sweeps such finished ones out of the
            // list.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                operation.Start();
                if (allowAccess)
                    AllowDeviceAccess(operation);
            });

            // Hidden operations update neither queue progress nor listeners.
            if (!operation.Hidden)
            {
                m_queueProgress.QueueChanged(GetDeviceOpProgresses(), device);

                var q = QueueChanged;
                if (q != null)
                    q(this, new EventArgs());
            }
        }

        /// <summary>
        /// Removes only the first match in each list. A waiting match goes only when its progress
        /// reports IsComplete, while a completed-list match is always removed.
        /// </summary>
        public void RemoveDuplicateOperation(string key)
        {
            lock (m_lock)
            {
                IDeviceOperation op = m_operationQueue.FirstOrDefault(x => x.Progress.Key == key);

                if (op != null && op.Progress.IsComplete == true)
                    m_operationQueue.Remove(op);

                IDeviceOperation completedOp = m_completedQueue.FirstOrDefault(x => x.Progress.Key == key);

                if (completedOp != null)
                    m_completedQueue.Remove(completedOp);
            }
        }

        /// <summary>
        /// Stops listening to sync events, cancels waiting and current operations and releases
        /// system locks. The lists, sleep prevention and events are left as they are.
        /// </summary>
        public void CleanUp()
        {
            GLog.Info("CleanUp() called on operation queue for device {0}", UnitID);
            m_coreService.SyncStatusChanged -= OnCoreServiceSyncStatusChanged;

            foreach (var op in m_operationQueue)
                op.Cancel();

            if (m_deviceLockOperation != null)
                m_deviceLockOperation.Cancel();

            foreach (string opKey in m_opKeysToSystemLocks.Keys)
            {
                ReleaseSystemLock(opKey);
            }
        }
       
        /// <summary>
        /// Subscribed only on the lock holder's progress. A change to Barriers starts polling for
        /// this device when WaitingForDevice is set and stops it otherwise.
        /// </summary>
        private void DeviceOpProgressOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_deviceLockOperation == null)
                return;

            if(e.PropertyName.Equals("Barriers"))
            {
                IDeviceOpProgress opProgress = sender as IDeviceOpProgress;
                if(opProgress != null && opProgress.Barriers.HasFlag(OperationBarrier.WaitingForDevice))
                {
                    m_deviceRepo.PollForDevice(UnitID);
                }
                else
                {
                    m_deviceRepo.StopPollingForDevice(UnitID);
                }
            }
        }

        /// <summary>
        /// Marks queue progress as not running before notifying listeners.
        /// </summary>
        private void OnOperationsFinished()
        {
            m_queueProgress.IsRunning = false;

            EventHandler handler = OperationsFinished;
            if (handler != null)
                handler(this, new EventArgs());
        }            

        /// <summary>
        /// Releases the operation's system lock, records visible outcomes on queue progress, and if
        /// the sender held the lock, files finished operations and promotes the next one. It then
        /// handles sleep prevention and raises the events.
        /// </summary>
        private void DeviceOperationOnOperationComplete(object sender, OperationCompleteArgs args)
        {
            IDeviceOperation op = (IDeviceOperation)sender;
            if (op == null)
            {
                GLog.Info("Null operation completed. Ignoring.");
                return;
            }

            // The system lock is released even when a waiting operation completes, not only the
            // lock holder.
            if (op.NeedsCrossProcessLock)
            {
                ReleaseSystemLock(op.Progress.Key);
            }

            IDeviceOpProgress progress = args.Progress;

            GLog.Info("OnOperationComplete for operation {0}", progress.Key);

            // if the operation isn't "Hidden" adjust the queue progress
            if(!op.Hidden)
            {
                // A failure sets HasFailed, records the operation type, and flags a tracker
                // conflict when the error code says so; success sets HasSucceeded.
                if (progress.Phase == OperationPhase.Failed)
                {
                    m_queueProgress.HasFailed = true;
                    if (progress.ErrorCode == DeviceOpErrorCode.SyncErrorTrackerConflict)
                        m_queueProgress.HasTrackerConflict = true;
                    m_queueProgress.FailedOpTypes.Add(progress.Type);
                }
                else if (progress.Phase == OperationPhase.Succeeded)
                {
                    m_queueProgress.HasSucceeded = true;
                }
            }
            
            // walk through the queue and determine if all operations have finished
            // if every once is a "hidden" operation we need to complete the queue
            bool isQueueDone = false;
            IDeviceOperation nextOp;
            bool queueChanged = false;
            lock (m_lock)
            {
                // Completions from waiting operations stop here, leaving the holder unchanged and
                // raising no OperationComplete; they are swept out when the holder finishes.
                if (op != m_deviceLockOperation)
                    return;

                if (m_deviceLockOperation != null)
                {
                    m_deviceLockOperation.Progress.PropertyChanged -= DeviceOpProgressOnPropertyChanged;
                    m_deviceLockOperation = null;
                }

                if (op.Sticky)
                    m_completedQueue.Add(op);

                 
                queueChanged = false;
                // Finished waiting operations are moved out; sticky ones go to the completed list,
                // and any visible one counts as a queue change.
                foreach (IDeviceOperation queuedOp in m_operationQueue.ToList())
                {
                    if (queuedOp.Progress.Phase == OperationPhase.Failed ||
                        queuedOp.Progress.Phase == OperationPhase.Succeeded ||
                        queuedOp.Progress.Phase == OperationPhase.Canceled)
                    {
                        m_operationQueue.Remove(queuedOp);
                        queuedOp.Progress.PropertyChanged -= DeviceOpProgressOnPropertyChanged;

                        if (queuedOp.Sticky)
                            m_completedQueue.Add(queuedOp);

                        if (!queuedOp.Hidden)
                            queueChanged = true;

                    }
                }

                // All is true on an empty list. Example: a visible holder succeeds with waiting [H
                // hidden, B visible finished]; B is filed, H remains, so isQueueDone is true
                // although H becomes the next holder.
                if (!op.Hidden || queueChanged)
                {
                    if (m_operationQueue.All(x => x.Hidden))
                        isQueueDone = true;
                }

                // Promotes the head of the waiting list to lock holder and requests device access
                // for it while still under m_lock.
                if (m_operationQueue.Any())
                {
                    nextOp = m_operationQueue[0];
                    m_operationQueue.RemoveAt(0);
                    SetDeviceLockOperation(nextOp);
                    AllowDeviceAccess(nextOp);
                }
            }

            // Sleep prevention ends only when nothing was promoted.
            if (m_isPreventingSleep && m_deviceLockOperation == null)
            {
                GLog.Info("Leaving sleep prevention mode from OperationQueue.OnOperationsFinished");
                m_isPreventingSleep = false;
                NativeMethods.SetThreadExecutionState(NativeMethods.ExecutionState.ES_CONTINUOUS);
            }

            if (isQueueDone)
            {
                OnOperationsFinished();
            }

            // Raised for visible lock holders, carrying the progress from the operation's own
            // completion args.
            if (!op.Hidden && OperationComplete != null)
                OperationComplete(this, new OperationCompleteArgs(progress));            
        }

        /// <summary>
        /// Same setup as the holder branch of QueueOperation; it takes m_lock again, which is
        /// reentrant when called from the completion handler.
        /// </summary>
        private void SetDeviceLockOperation(IDeviceOperation deviceOp)
        {
            lock (m_lock)
            {
                m_deviceLockOperation = deviceOp;

                if (m_deviceLockOperation.Progress.Barriers.HasFlag(OperationBarrier.WaitingForDevice))
                    m_deviceRepo.PollForDevice((m_deviceLockOperation.UnitID));

                m_deviceLockOperation.Progress.PropertyChanged += DeviceOpProgressOnPropertyChanged;
            }
        }

        /// <summary>
        /// The restart receives RestartOperationHistory as it stands when the dispatched action
        /// runs, and is not deduplicated by key.
        /// </summary>
        private void QueueRestartDeviceOperation(IClientDevice device)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                RestartDeviceOperation op = new RestartDeviceOperation(device, m_deviceIo, m_coreService, RestartOperationHistory);
                QueueOperation(device, op);
            });
        }

        /// <summary>
        /// Ignores statuses for other units. If on the UI thread, QueueSyncOperation runs inside
        /// m_lock and QueueOperation re-enters it on the same thread.
        /// </summary>
        private void OnCoreServiceSyncStatusChanged(long unitId, CoreSyncStatusDto syncStatus)
        {
            if (unitId != UnitID)
                return;

            lock (m_lock)
            {
                // m_syncKeys stops a repeated status for the same key from queuing a second sync.
                // A Failed state or an error code removes the key, so the next non-failed status
                // for it queues a new sync.
                if (syncStatus.State != CoreSyncState.Failed && syncStatus.ErrorCode == CoreSyncErrorCode.None)
                {
                    if (!m_syncKeys.Contains(syncStatus.Key))
                    {
                        m_syncKeys.Add(syncStatus.Key);
                        QueueSyncOperation(
                            m_deviceRepo.AllDevices.First(x => x.UnitID == unitId), syncStatus);
                    }
                }
                else
                {
                    m_syncKeys.Remove(syncStatus.Key);
                }
            }
        }

        /// <summary>
        /// Operations without a cross-process lock get access immediately on the dispatcher. Others
        /// register a SystemLock under their key, replacing any earlier entry, then wait on a
        /// device-wide named semaphore in a long-running task before access is dispatched.
        /// </summary>
        private void AllowDeviceAccess(IDeviceOperation operation)
        {
            bool needSystemLock = operation.NeedsCrossProcessLock;

            if (needSystemLock)
            {
                SystemLock systemLock = new SystemLock();
                m_opKeysToSystemLocks[operation.Progress.Key] = systemLock;

                Task task = Task.Factory.StartNew(() =>
                {
                    lock (m_semaphoreLock)
                    {
                        // The name is a fixed prefix plus the unit ID, so every process serving
                        // the same device shares one semaphore; the Global namespace makes it
                        // visible across sessions.
                        string semaphoreName = "Global\\DorlerenOMT_495211E9-7770-4A6A-A66E-5CD2C12E7392_Device_" + operation.UnitID;
                        GLog.Info("Trying to get system lock {0} (op: {1})", semaphoreName, operation.Progress.Key);
                        try
                        {
                            /*
                             * Create a SemaphoreSecurity class to give global access.  Otherwise large events may end up
                             * being executed multiple times.  This is caused by the sleep prevention (PreventSystemSleep = true)
                             * repeatedly acquiring a semaphore that should be single access.    
                             */
                            SemaphoreSecurity security = new SemaphoreSecurity();

                            // Grants full control to the world SID so processes running under
                            // other accounts can open the same semaphore.
                            SemaphoreAccessRule rule = new SemaphoreAccessRule(
                                                           new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                           SemaphoreRights.FullControl,
                                                           AccessControlType.Allow);

                            security.AddAccessRule(rule);

                            bool createdNew;
                            // Initial and maximum count of 1 makes it single-holder; if a
                            // semaphore with this name already exists it is opened and the counts
                            // given here are ignored.
                            Semaphore semaphoreAcquire = new Semaphore(1, 1, semaphoreName, out createdNew, security);
                            systemLock.HeldSemaphore = semaphoreAcquire;

                            int handleIndex = -1;
                            try
                            {
                                // Returns 0 when the semaphore is obtained and 1 when the cancel
                                // token fires; if both are signaled, WaitAny reports the lower
                                // index, 0.
                                handleIndex = WaitHandle.WaitAny(new WaitHandle[]
                                {
                                    semaphoreAcquire,
                                    systemLock.CancelSource.Token.WaitHandle,
                                });
                            }
                            catch (AbandonedMutexException abandonedWaitEx)
                            {
                                // WaitAny throws AbandonedMutexException for abandoned mutexes; it
                                // is treated here as having obtained the semaphore.
                                handleIndex = 0;
                                GLog.Warning("Got AbandonedMutexException, continuing operation {0}", operation.Progress.Key);
                                GLog.Warning(abandonedWaitEx);
                            }

                            lock (m_lock)
                            {
                                // This lock prevents the dispatched call to start the operation from starting it
                                // before we acquire the semaphore.
                                if (handleIndex == 0)
                                {
                                    systemLock.IsHeld = true;
                                    GLog.Info("Successfully got system lock {0} (op: {1})", semaphoreName,
                                        operation.Progress.Key);
                                }
                                else
                                {
                                    GLog.Info("AllowDeviceAccess canceled for operation {0}",
                                        operation.Progress.Key);
                                    return;
                                }

                                // An operation that finished or was canceled while waiting gives
                                // the semaphore back at once and is not granted access.
                                if (operation.Progress.Phase == OperationPhase.Failed ||
                                    operation.Progress.Phase == OperationPhase.Succeeded ||
                                    operation.Progress.Phase == OperationPhase.Canceled ||
                                    systemLock.IsCanceled)
                                {
                                    GLog.Info(
                                        "Operation {0} already complete, canceling call to allow device access.",
                                        operation.Progress.Key);
                                    ReleaseSystemLock(operation.Progress.Key);
                                    return;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any other error is logged and access is still granted below, without
                            // the semaphore held.
                            GLog.Warning("Error getting mutex {0}, continuing operation {1} anyway.", systemLock,
                                operation.Progress.Key);
                            GLog.Warning(e);
                        }
                    }
                    // Reached after a successful wait or after a caught exception; canceled and
                    // already-finished cases returned earlier.
                    DispatcherHelper.CheckBeginInvokeOnUI(operation.AllowDeviceAccess);
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                // Only logs faults that escape the task body; it does not grant access or release
                // the lock.
                task.ContinueWith(result =>
                                      {
                                          GLog.Error("Error in AllowDeviceAccess for operation {0}",
                                                     operation.Progress.Key);
                                          GLog.Error(result.Exception.Flatten().GetBaseException());
                                      }, TaskContinuationOptions.OnlyOnFaulted);
            }
            else
                DispatcherHelper.CheckBeginInvokeOnUI(operation.AllowDeviceAccess);
        }

        /// <summary>
        /// Cancels the pending wait first, so a task still waiting ends with index 1. The semaphore
        /// is released only if it is held, and the entry is removed only after a successful
        /// release, so an unheld or failed entry stays in the map.
        /// </summary>
        private void ReleaseSystemLock(string opKey)
        {
            lock (m_lock)
            {
                GLog.Info("Releasing system lock for operation {0}", opKey);
                SystemLock systemLock;
                if (m_opKeysToSystemLocks.TryGetValue(opKey, out systemLock))
                {
                    systemLock.CancelSource.Cancel();
                    if (systemLock.IsHeld && systemLock.HeldSemaphore != null)
                    {
                        try
                        {
                            systemLock.HeldSemaphore.Release();
                            GLog.Info("Released system lock for operation {0}", opKey);
                            systemLock.IsHeld = false;
                            m_opKeysToSystemLocks.TryRemove(opKey, out systemLock);
                        }
                        catch(Exception e)
                        {
                            GLog.Warning("Failed to release semaphore for {0}", opKey);
                            GLog.Warning(e);
                        }
                    }
                    else
                    {
                        GLog.Info("System lock not held for {0}", opKey);
                    }
                }
                else
                {
                    GLog.Info("System lock not found for {0}", opKey);
                }
            }
        }

        /// <summary>
        /// True for any restart operation and for firmware operations needing a restart with
        /// backup; null and all other types give false.
        /// </summary>
        private bool IsOpRequiredForRestart(IDeviceOperation op)
        {
            if (op is RestartDeviceOperation)
                return true;

            FirmwareDeviceOperation fwOp = op as FirmwareDeviceOperation;
            if (fwOp != null && fwOp.NeedsRestartWithBackup)
                return true;

            return false;
        }
    }
}
