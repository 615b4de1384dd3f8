 using System;
using System.Linq;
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
	/// This is an operation for restoring a device.
	/// </summary>
    class RestoreDeviceOperation : IDeviceOperation
    {
        #region Fields

        private readonly IDeviceIO m_deviceIO;
        private IClientDevice m_device;
        private readonly string m_backupPath;
        private volatile bool m_running;
        private bool m_cancelled;
        private readonly object m_stateLock = new object();
        private int m_completed;
        private readonly CancellationTokenSource m_cancelSource;
        private readonly ManualResetEventSlim m_deviceAttached;
        private readonly DeviceOpProgress m_progress;
        private readonly TransferRateCalculator m_rateCalc = new TransferRateCalculator();

        #endregion Fields

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="RestoreDeviceOperation"/> class.
        /// </summary>
        /// <param name="device">Client device</param>
        /// <param name="deviceIO">the device i/o</param>
        /// <param name="backupPath">Path to the backup</param>
		public RestoreDeviceOperation(IClientDevice device, IDeviceIO deviceIO, string backupPath)
        {
            Func<IClientDevice> device_ = () => device;
            GAssert.ArgumentIsNotNull(device_, "device");
            Func<IDeviceIO> deviceIO_ = () => deviceIO;
            GAssert.ArgumentIsNotNull(deviceIO_, "deviceIO");
            Func<string> backupPath_ = () => backupPath;
            GAssert.IsNotNullOrEmpty(backupPath_, "backupPath");

            m_device = device;
            m_deviceIO = deviceIO;
            m_backupPath = backupPath;
            m_progress = new DeviceOpProgress
			{
				Type = DeviceOpType.Restore,
				DisplayName = Resources.Restore,
				Phase = OperationPhase.NotStarted,
				Barriers = OperationBarrier.WaitingForDeviceLock,
				Key = "Restore"
			};
            if (!device.IsConnected)
            {
                m_progress.Barriers |= OperationBarrier.WaitingForDevice;
            }
            // The event starts set when the device is already connected, so the worker's Wait
            // returns immediately instead of waiting for an UpdateDevice call.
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
	                // Reaching this point means device access was allowed, so only the
	                // device-connection barrier can still be shown.
	                m_progress.Barriers &= ~OperationBarrier.WaitingForDeviceLock;
	                try
	                {
	                    // Blocks this pool thread until UpdateDevice sets the event or Cancel
	                    // fires the token. If the token is already cancelled, Wait throws at once
	                    // and the cancelled path runs.
	                    m_deviceAttached.Wait(m_cancelSource.Token);
	                }
	                catch (OperationCanceledException)
	                {
	                    GLog.Info("TransferDeviceOperation canceled");
	                    m_progress.Phase = OperationPhase.Canceled;
	                    OnOperationComplete();
	                    return;
	                }
	                // From here on UpdateDevice stops replacing m_device, so later connection
	                // notifications do not swap the device object during the copy.
	                lock (m_stateLock)
	                {
	                    if (m_cancelled)
	                    {
	                        return;
	                    }
	                    m_running = true;
	                }
	                m_progress.Phase = OperationPhase.Copying;
	
	                var error = DeviceRestorer.RestoreDevice(m_deviceIO, m_device, m_backupPath, UpdateProgress);
	                if (error == DeviceOpErrorCode.None)
	                {
	                    GLog.Info("Restore Complete");
	                    // Gah. For some reason, Qt takes a little bit to decide the finished the copy.
	                    Thread.Sleep(2000);
	                    // Reports 1 KB of 1 KB, so the calculator and the display see transferred
	                    // equal to total before the phase becomes Succeeded.
	                    UpdateProgress(1024, 1024);
	                    m_progress.Phase = OperationPhase.Succeeded;
	                }
	                else
	                {
	                    GLog.Info("Restore Failed");
	                    m_progress.Phase = OperationPhase.Failed;
	                    // ErrorCode is assigned only on failure; on success or cancel the
	                    // completion log prints its initial value.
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
            // Sizes are kept in whole kilobytes by integer division: 5,242,880 bytes becomes 5120,
            // and anything under 1024 bytes shows as 0.
            m_rateCalc.TotalSize = total/1024;
            m_rateCalc.TotalTransferred = bytesSent/1024;
            m_progress.PercentComplete = m_rateCalc.PercentComplete;
            m_progress.TimeRemaining = m_rateCalc.TimeRemaining;
            m_progress.TransferRate = m_rateCalc.TransferRate;
            m_progress.TotalInstallSize = total/1024;
            m_progress.TotalInstalled = bytesSent/1024;
        }

        /// <summary>
        /// Informs us that the device changed connectivity (or at least removed from the list)
        /// </summary>
        /// <param name="device"></param>
        public void UpdateDevice(IClientDevice device)
        {
            // Only a change of connection state touches the barrier and the event, so repeated
            // notifications in the same state do nothing. A disconnect after the wait has returned
            // does not stop a copy already running.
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

            // Before copying starts, the newest device object replaces the stored one, and UnitID
            // and NeedsCrossProcessLock read from it.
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
			// Once this is set, a later AllowDeviceAccess returns without starting the worker. The
			// token cancel wakes a worker that is already blocked in Wait. A restore copy already
			// under way, or finished, is not affected.
			lock (m_stateLock)
			{
				if (m_running)
				{
					return;
				}
				m_cancelled = true;
			}
			m_progress.Phase = OperationPhase.Canceled;
			m_cancelSource.Cancel();
			OnOperationComplete();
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
			// Completion is reported only once.
			if (Interlocked.Exchange(ref m_completed, 1) != 0)
			{
				return;
			}
			// Clears every barrier, so a finished or cancelled operation shows no waiting state.
			m_progress.Barriers = OperationBarrier.None;
			GLog.Info("RestoreDeviceOperation completed with error code {0}", m_progress.ErrorCode);

			if (OperationComplete != null)
			{
                OperationComplete(this, new OperationCompleteArgs(Progress));
			}
		}
	}
}
