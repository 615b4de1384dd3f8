namespace Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Device;
    using Dorleren.Cartography.MapUpdate.Device.DataTypes;
    using Dorleren.Cartography.MapUpdate.Device.IO;
    using GLib.Logging;
    using GLib.Testing;
    using Operation;

    /// <summary>
    ///     This class facilitates the backup and management of the backup operation.
    /// </summary>
    internal class BackupDeviceOperation : IDeviceOperation
    {
        /// <summary>
        ///     Holds an instance to the DeviceIO object which is used to perform the backup operation.
        /// </summary>
        private readonly IDeviceIO m_deviceIO;

        /// <summary>
        ///     Holds a reference to the client device.
        /// </summary>
        private IClientDevice m_device;

        /// <summary>
        ///     Location of the backup folder where the backup will be stored
        /// </summary>
        private readonly string m_backupFolder;

        /// <summary>
        ///     Indicates whether the operation has been cancelled
        /// </summary>
        private bool m_cancelled;

        /// <summary>
        ///     Indicated whether the operation is currently in progress
        /// </summary>
        private volatile bool m_running;

        /// <summary>
        ///     Set to 1 once OperationComplete has been raised, so it is raised only once
        /// </summary>
        private int m_completeRaised;

        /// <summary>
        /// Holds an value that indicates whether the current backup operation is the result of an automatic process.
        /// </summary>
        private readonly bool m_isAutomatic;

        /// <summary>
        ///     Holds the CancellationTokenSource that we are using to cancel the device attach wait
        ///     if the backup is cancelled by the user.
        /// </summary>
        private readonly CancellationTokenSource m_cancelSource;

        /// <summary>
        ///     Holds the synchronization object that we use to wait for the device to be re-attached.
        /// </summary>
        private readonly ManualResetEventSlim m_deviceAttached;

        /// <summary>
        ///     The overall progress of the operation
        /// </summary>
        private readonly DeviceOpProgress m_progress;

        /// <summary>
        ///     Calculator used to show the amount of time remaining and the transfer rate to the user
        /// </summary>
        private readonly TransferRateCalculator m_rateCalc = new TransferRateCalculator();

        /// <summary>
        ///     Gets the overall progress of the operation
        /// </summary>
        public IDeviceOpProgress Progress
        {
            get
            {
                return m_progress;
            }
        }

        /// <summary>
        ///     Gets whether the progress results associated with this operation should be made visible to the user.
        /// </summary>
        public bool Hidden
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        ///     Gets whether the operation should be considered sticky.
        ///     A sticky operation is one that will not be throttled out if they are too old.
        /// </summary>
        public bool Sticky
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        ///     Gets the unit ID of the device
        /// </summary>
        public long UnitID
        {
            get
            {
                // Reads the current device, which UpdateDevice may replace until the backup is
                // running.
                return m_device.UnitID;
            }
        }

        /// <summary>
        ///     Notifies interested party that the operation is complete
        /// </summary>
        public event EventHandler<OperationCompleteArgs> OperationComplete;

        /// <summary>
        ///     Initializes a new instance of the <see cref="BackupDeviceOperation" /> class
        /// </summary>
        /// <param name="device">Represents the actual device.</param>
        /// <param name="deviceIO">Object to be used for direct device interaction.</param>
        /// <param name="backupFolder">The location of the backup folder.</param>
        /// <param name="isAutomatic">Flag indicates whether the current backup operation is the result of an automatic process.</param>
        public BackupDeviceOperation(IClientDevice device, IDeviceIO deviceIO, string backupFolder, bool isAutomatic)
        {
            GAssert.ArgumentIsNotNull(() => device);
            GAssert.ArgumentIsNotNull(() => deviceIO);
            GAssert.ArgumentIsNotNull(() => backupFolder);

            m_device = device;
            m_deviceIO = deviceIO;
            m_backupFolder = backupFolder;
            m_isAutomatic = isAutomatic;

            // Every backup starts blocked on the device lock. Automatic backups are hidden from
            // the user.
            m_progress = new DeviceOpProgress(null)
            {
                // remaining properties are set in the methods below
                Type = DeviceOpType.Backup,
                DisplayName = Properties.Resources.Backup,
                Phase = OperationPhase.NotStarted,
                Barriers = OperationBarrier.WaitingForDeviceLock,
                Key = "Backup",  // Backups will not be made available via the restore batch
                IsUserVisible = !isAutomatic
            };

            if (!device.IsConnected)
            {
                m_progress.Barriers |= OperationBarrier.WaitingForDevice;
            }

            // The event starts set for a connected device, so the wait in AllowDeviceAccess
            // returns at once. Otherwise it blocks until UpdateDevice reports a connection.
            m_deviceAttached = new ManualResetEventSlim(device.IsConnected);
            m_cancelSource = new CancellationTokenSource();
        }

        /// <summary>
        ///     Gets a value indicating whether this operation needs to be protected
        ///     by the cross-process device lock
        /// </summary>
        public bool NeedsCrossProcessLock
        {
            // Only devices supported by Connect take the cross-process lock.
            get { return m_device.IsSupportedByConnect; }
        }

        /// <summary>
        ///     Starts the operation
        /// </summary>
        public void Start()
        {
            // backup will not start until AllowDeviceAccess is invoked
        }

        /// <summary>
        ///     Called after the asynchronous device lock has been obtained
        /// </summary>
        public void AllowDeviceAccess()
        {
            // If Cancel ran before the lock was granted, no task is started. OperationComplete was
            // already raised by Cancel, so only the phase is updated.
            if (m_cancelled)
            {
                m_progress.Phase = OperationPhase.Canceled;
                return;
            }

            Task.Factory.StartNew(
                () =>
                {
                    m_progress.Barriers &= ~OperationBarrier.WaitingForDeviceLock;       // clear this barrier first

                    // for devices that support COM ports (e.g. bootstraps),
                    // wait until the COM port has been re-attached before starting the backup
                    try
                    {
                        // Blocks this task's thread until the device is attached. Cancel's token
                        // ends the wait with OperationCanceledException.
                        m_deviceAttached.Wait(m_cancelSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        m_progress.Phase = OperationPhase.Canceled;
                        OnOperationComplete();
                        return;
                    }

                    // From here on UpdateDevice no longer swaps m_device, so the device given to
                    // BackupDevice stays the one reported.
                    m_running = true;
                    m_progress.Phase = OperationPhase.Backup;
                    DeviceOpErrorCode error = DeviceRestorer.BackupDevice(m_deviceIO, m_device, m_backupFolder, UpdateProgress, m_isAutomatic);

                    // Automatic backups are reported as succeeded even when BackupDevice returns
                    // an error. In that case the error code is not recorded. Only user-started
                    // backups pause two seconds before completing.
                    if (error == DeviceOpErrorCode.None || m_isAutomatic)
                    {
                        if (!m_isAutomatic)
                        {
                            Thread.Sleep(2 * 1000);
                        }

                        // for some reason we don't get a final progress event..
                        UpdateProgress(1024, 1024);
                        // Completed and total are equal, so the transfer reads as finished before
                        // the phase changes. Observers that see Succeeded therefore also see full
                        // totals.
                        m_progress.Phase = OperationPhase.Succeeded;
                    }
                    else
                    {
                        // Failure.
                        m_progress.Phase = OperationPhase.Failed;
                        // ErrorCode is set only on this path. On success it keeps whatever value
                        // it had before.
                        m_progress.ErrorCode = error;
                    }

                    OnOperationComplete();
                }).ContinueWith(
                    task =>
                    {
                        // Runs only if the task body threw, for example from BackupDevice or a
                        // completion handler. It always reports ReadError, whatever the exception
                        // was. Reading task.Exception marks it observed, so on .NET 4.0 it will
                        // not be rethrown at finalization.
                        GLog.Error("Backup failed");
                        GLog.Error(task.Exception);
                        m_progress.Phase = OperationPhase.Failed;
                        m_progress.ErrorCode = DeviceOpErrorCode.ReadError;
                        OnOperationComplete();
                    }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        ///     Updates the progress of the operation
        /// </summary>
        /// <param name="itemsCompleted">number of items completed</param>
        /// <param name="totalItems">total number of items</param>
        public void UpdateProgress(long itemsCompleted, long totalItems)
        {
            // Called by BackupDevice from its own thread. The raw counts go to TotalInstallSize
            // and TotalInstalled, while percent, time remaining and rate come from the calculator.
            m_rateCalc.TotalSize = totalItems;
            m_rateCalc.TotalTransferred = itemsCompleted;

            m_progress.PercentComplete = m_rateCalc.PercentComplete;
            m_progress.TimeRemaining = m_rateCalc.TimeRemaining;
            m_progress.TransferRate = m_rateCalc.TransferRate;
            m_progress.TotalInstallSize = totalItems;
            m_progress.TotalInstalled = itemsCompleted;
        }

        /// <summary>
        ///     Updates the device associated with this operation
        /// </summary>
        /// <param name="device">new device</param>
        public void UpdateDevice(IClientDevice device)
        {
            // The event is toggled only when the connection state changes, and the
            // WaitingForDevice barrier is kept in step with it. A Reset after the wait has
            // returned does not interrupt a running backup.
            if (device.IsConnected && !m_deviceAttached.IsSet)
            {
                m_progress.Barriers &= ~OperationBarrier.WaitingForDevice;
                m_deviceAttached.Set();
            }
            else if (!device.IsConnected && m_deviceAttached.IsSet)
            {
                m_progress.Barriers |= OperationBarrier.WaitingForDevice;
                m_deviceAttached.Reset();
            }

            // Connection state above is still tracked during the backup. Only the device reference
            // stays fixed.
            if (!m_running)
            {
                // only record new device when operation is not under way
                m_device = device;
            }
        }

        /// <summary>
        ///     Cancels/Terminates the operation
        /// </summary>
        public void Cancel()
        {
            // The flag covers Cancel arriving before AllowDeviceAccess. The token ends an attach
            // wait already in progress. OperationComplete is raised at once rather than waiting
            // for the background task.
            m_cancelled = true;
            m_cancelSource.Cancel();
            OnOperationComplete();        // user requested this event, don't wait it 
        }

        /// <summary>
        ///     Dispose up the resources held by this class.
        /// </summary>
        public void Dispose()
        {
            // nothing to dispose..
        }

        /// <summary>
        /// Raise the OperationComplete event
        /// </summary>
        private void OnOperationComplete()
        {
            if (Interlocked.Exchange(ref m_completeRaised, 1) != 0)
            {
                return;
            }

            // Every completion path clears all barriers, so a finished operation never shows as
            // waiting.
            m_progress.Barriers = OperationBarrier.None;
            if (OperationComplete != null)
            {
                // Raised on the calling thread, which is either the background task or the thread
                // that called Cancel.
                OperationComplete.Invoke(this, new OperationCompleteArgs(Progress));
            }
        }
    }
}
