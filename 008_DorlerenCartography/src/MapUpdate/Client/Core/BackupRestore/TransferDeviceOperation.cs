using System;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore
{
    /// <summary>
    /// This is an operation for transfering a device.
    /// </summary>
    class TransferDeviceOperation : IDeviceOperation
    {
        #region Fields

        private readonly IDeviceIO m_deviceIO;
        private IClientDevice m_device;
        private readonly string m_backupPath;
        private volatile bool m_running;
        private bool m_cancelled;
        private readonly CancellationTokenSource m_cancelSource;
        private readonly ManualResetEventSlim m_deviceAttached;
        private readonly DeviceOpProgress m_progress;
        private readonly TransferRateCalculator m_rateCalc = new TransferRateCalculator();

        #endregion Fields

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferDeviceOperation"/> class.
        /// </summary>
        /// <param name="device">Client device</param>
        /// <param name="deviceIO">the device i/o</param>
        /// <param name="backupPath">Path to the backup</param>
        public TransferDeviceOperation(IClientDevice device, IDeviceIO deviceIO, string backupPath)
        {
            Func<IClientDevice> device_ = () => device;
            GAssert.ArgumentIsNotNull(device_, "device");
            Func<IDeviceIO> deviceIO_ = () => deviceIO;
            GAssert.ArgumentIsNotNull(deviceIO_, "deviceIO");
            Func<string> backupPath_ = () => backupPath;
            GAssert.IsNotNullOrWhiteSpace(backupPath_, "backupPath");

            m_device = device;
            m_deviceIO = deviceIO;
            m_backupPath = backupPath;
            m_progress = new DeviceOpProgress
            {
                Type = DeviceOpType.Transfer,
                DisplayName = Resources.TransferHeader,
                Phase = OperationPhase.NotStarted,
                Barriers = OperationBarrier.WaitingForDeviceLock,
                Key = "Transfer"
            };
            if (!device.IsConnected)
            {
                m_progress.Barriers |= OperationBarrier.WaitingForDevice;
            }
            // The event starts set for a device that is already connected, so the worker passes
            // its Wait without needing an UpdateDevice call.
            m_deviceAttached = new ManualResetEventSlim(device.IsConnected);
            m_cancelSource = new CancellationTokenSource();
        }

        #endregion Construction
        
        #region Events

        /// <summary>
        /// Fired when operation is complete.
        /// </summary>
        public event EventHandler<OperationCompleteArgs> OperationComplete;

        #endregion Events

        #region IDeviceOperation Implementation

        /// <summary>
        /// Gets the progress.
        /// </summary>
        public IDeviceOpProgress Progress { get { return m_progress; } }

        /// <summary>
        /// Gets a value indicating whether this is hidden from the UI
        /// </summary>
        public bool Hidden
        {
            get
            {
                return false;
            }
        }
        public bool Sticky
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the unit ID
        /// </summary>
        public long UnitID
        {
            get
            {
                return m_device.UnitID;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this operation needs to grab the cross-process device locks.
        /// </summary>
        public bool NeedsCrossProcessLock
        {
            get
            {
                return m_device.IsSupportedByConnect;
            }
        }

        /// <summary>
        /// Starts the operation. Waits until it gets access to the device before starting.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Allows to go ahead and get device access.
        /// </summary>
        public void AllowDeviceAccess()
        {
            // If we've already been cancelled, we don't want to ready for the device.
            if (m_cancelled)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                // Reaching this point means device access was allowed, so the lock barrier is
                // dropped and only the device-connection barrier can remain.
                m_progress.Barriers &= ~OperationBarrier.WaitingForDeviceLock;
                try
                {
                    // Blocks this pool thread until UpdateDevice sets the event or Cancel fires
                    // the token. If the token is already cancelled, Wait throws immediately and
                    // the cancelled branch reports completion.
                    m_deviceAttached.Wait(m_cancelSource.Token);
                }
                catch (OperationCanceledException)
                {
                    GLog.Info("TransferDeviceOperation canceled");
                    m_progress.Phase = OperationPhase.Canceled;
                    OnOperationComplete();
                    return;
                }
                // From here on UpdateDevice no longer replaces m_device, so later connection
                // notifications do not change which device object the operation keeps.
                m_running = true;
                m_progress.Phase = OperationPhase.Copying;

                var error = DeviceRestorer.MergeDevices(m_deviceIO, m_device, m_backupPath, UpdateProgress);
                if (error == DeviceOpErrorCode.None)
                {
                    GLog.Info("Transfer Complete");
                    // Gah. For some reason, Qt takes a little bit to decide the finished the copy.
                    Thread.Sleep(2000);
                    // Reports 1 KB of 1 KB, so the calculator and the display both see transferred
                    // equal to total before Succeeded is set.
                    UpdateProgress(1024, 1024);
                    m_progress.Phase = OperationPhase.Succeeded;
                }
                else
                {
                    GLog.Info("Transfer Failed");
                    m_progress.Phase = OperationPhase.Failed;
                    // ErrorCode is set only on failure; after success or cancel, the completion
                    // log shows whatever value it started with.
                    m_progress.ErrorCode = error;
                }
                OnOperationComplete();
            });
        }

        /// <summary>
        /// Updates progress based on bytes sent.
        /// </summary>
        public void UpdateProgress(long bytesSent, long total)
        {
            // Sizes are kept in whole kilobytes by integer division: 10,485,760 bytes becomes
            // 10240, and a count below 1024 bytes shows as 0.
            m_rateCalc.TotalSize = total / 1024;
            m_rateCalc.TotalTransferred = bytesSent / 1024;
            m_progress.PercentComplete = m_rateCalc.PercentComplete;
            m_progress.TimeRemaining = m_rateCalc.TimeRemaining;
            m_progress.TransferRate = m_rateCalc.TransferRate;
            m_progress.TotalInstallSize = total / 1024;
            m_progress.TotalInstalled = bytesSent / 1024;
        }

        /// <summary>
        /// Informs us that the device changed connectivity (or at least removed from the list)
        /// </summary>
        /// <param name="device"></param>
        public void UpdateDevice(IClientDevice device)
        {
            // Only a real change of connection state updates the barrier and the event; repeated
            // notifications in the same state leave both alone. A disconnect after the wait has
            // returned does not stop the merge already in progress.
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

            // Until copying starts, each notification replaces the stored device, and UnitID and
            // NeedsCrossProcessLock read from that newest one.
            if (!m_running)
            {
                m_device = device;
            }
        }

        /// <summary>
        /// Cancels the operation
        /// </summary>
        public void Cancel()
        {
            // Once this is set, a later AllowDeviceAccess returns without starting a worker.
            m_cancelled = true;
            m_progress.Phase = OperationPhase.Canceled;
            // This wakes a worker blocked in Wait, and that worker's cancelled branch raises
            // OperationComplete. Cancel itself does not raise the event.
            m_cancelSource.Cancel();
        }

        #endregion IDeviceOperation Members

        /// <summary>
        /// Dispose of any resources
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Called when the operation is completed.
        /// </summary>
        private void OnOperationComplete()
        {
            // Clears every barrier, so a finished, failed or cancelled operation shows no waiting
            // state.
            m_progress.Barriers = OperationBarrier.None;
            GLog.Info("TransferDeviceOperation completed with error code {0}", m_progress.ErrorCode);

            if (OperationComplete != null)
            {
                OperationComplete(this, new OperationCompleteArgs(Progress));
            }
        }
    }
}
