using System;

using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Sync
{
    /// <summary>
    /// Device operation representing a sync operation.
    /// Begins when constructed and ends when signalled to
    /// stop. 
    /// </summary>
    public class SyncOperation : BaseDeviceOperation
    {
        private readonly IClientDevice m_device;
        private readonly SyncProgress m_progress;
        private readonly CoreService m_coreService;

        /// <summary>
        /// Flag that indicates if this operation is exclusive of other
        /// operations across all processes.  This flag is ignored by SyncOperations
        /// since they run while an Update or something is running.
        /// </summary>
        /// <seealso cref="BaseDeviceOperation.NeedsCrossProcessLock"/>
        public override bool NeedsCrossProcessLock
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the progress of the device operration.
        /// </summary>
        public override IDeviceOpProgress Progress
        {
            get { return m_progress; }
        }

        /// <summary>
        /// Gets or sets the status of the sync operation.
        /// </summary>
        public CoreSyncStatusDto SyncStatus { get; set; }

        /// <summary>
        /// Constructor.  Sets up a new <see cref="SyncOperation"/>.
        /// This method is primarily intended for testing.
        /// </summary>
        /// <param name="device">Device this operation is running against.</param>
        /// <param name="coreService">CoreServvice providing status information.</param>
        /// <param name="syncStatus">Initial state of the sync.</param>
        public SyncOperation(IClientDevice device, CoreService coreService, CoreSyncStatusDto syncStatus)
            : base(device, false, true)
        {
            m_device = device;
            SyncStatus = syncStatus;
            m_coreService = coreService;

            // Check state one more time so we don't miss any transitions
            // to running or complete state.
            CoreSyncStatusDto newStatus = m_coreService.GetSyncStatus(device.UnitID, syncStatus.Type);
            if (null == newStatus)
            {
                m_progress = new SyncProgress(syncStatus, device);
                OnOperationComplete(new OperationCompleteArgs(Progress));
                return;
            }
            else
            {
                m_progress = new SyncProgress(newStatus, device);
                if (CoreSyncState.Finished == newStatus.State)
                {
                    OnOperationComplete(new OperationCompleteArgs(Progress));
                    return;
                }
            }

            // Only a sync still under way listens for its changes; a completed one has nothing
            // left to hear.
            m_coreService.SyncStatusChanged += OnSyncStatusChanged;
        }

        /// <summary>
        /// To be called after the operation starts.  Notifies us
        /// that we need to start accepting data from the CoreService.
        /// </summary>
        public override void Start()
        {
        }

        /// <summary>
        /// Allows a pending device operation to start doing work once the blocking
        /// process hands over control.
        /// </summary>
        /// <remarks>This method is used where an update is running because a sync comes in right at the end.  We allow the sync to start up while we are running final tasks in the coreservice.</remarks>
        public override void AllowDeviceAccess()
        {
        }

        /// <summary>
        /// Cancels the operation.
        /// This will prevent the operation from continuing if
        /// allowed by concept (i.e. cannot cancel while the device
        /// is writing f5.dat and people would be pissed, but you
        /// can cancel while the device is a mass storage and PreparingMaps
        /// is running.
        /// </summary>
        public override void Cancel()
        {
            // We don't allow cancellation.
        }

        /// <summary>
        /// Disposes.
        /// </summary>
        public override void Dispose()
        {
            // We don't really have anything to dispose.
        }

        /// <summary>
        /// When the operation's complete, remove the CoreService.StatusChanged handler,
        /// so we don't accept/process any events that reference an older/stale sync operation.
        /// </summary>
        /// <param name="e">Operation complete event args.</param>
        protected override void OnOperationComplete(OperationCompleteArgs e)
        {
            m_coreService.SyncStatusChanged -= OnSyncStatusChanged;

            base.OnOperationComplete(e);
        }

        private void OnSyncStatusChanged(long unitId, CoreSyncStatusDto syncStatus)
        {
            if (m_device.UnitID == unitId && m_progress.SyncStatusDto.Type == syncStatus.Type)
            {
                if (CoreSyncType.Firmware == syncStatus.Type
                    && syncStatus.OperationKey != m_progress.Key)
                {
                    return;
                }

                m_progress.UpdateSyncDto(syncStatus);
                if (CoreSyncState.Finished == syncStatus.State)
                {
                    OnOperationComplete(new OperationCompleteArgs(Progress));
                }
            }
        }
    }
}
