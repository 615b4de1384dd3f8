/*
 * Turns a core-service sync status into the generic device-operation progress the client shows.
 * The constructor sets the key, display name and operation type once and then calls UpdateSyncDto.
 * UpdateSyncDto recomputes transfer rate, time remaining, percentage, size totals and phase from
 * each new status. SyncOperation calls UpdateSyncDto for every status event that matches its
 * device and type.
 */
using System;
using System.Linq;

using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

using GLog = Dorleren.Cartography.MapUpdate.GLib.Logging.GLog;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Sync
{
    /// <summary>
    /// Progress information for a sync.
    /// </summary>
    public class SyncProgress : DeviceOpProgress
    {
        /// <summary>
        /// Gets or sets the CoreSyncStatusDto used to create
        /// this object.
        /// </summary>
        public CoreSyncStatusDto SyncStatusDto { get; set; }

        /// <summary>
        /// Gets whether the operation for this progress can
        /// be cancelled or not.
        /// </summary>
        public bool CanCancel
        {
            // Always false, which matches SyncOperation.Cancel doing nothing.
            get { return false; }
        }

        /// <summary>
        /// Gets the error associated with the operation.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Initializes a new instance of the SyncProgress class.
        /// </summary>
        /// <param name="syncDto">Data transfer object used to
        /// build this SyncProgress object.</param>
        /// <param name="device">Device for which the sync is being performed</param>
        public SyncProgress(CoreSyncStatusDto syncDto, IClientDevice device)
            : base(null)
        {
            // Key is the unit ID joined to the sync type name; unit 123 with SyncUpload gives
            // "123SyncUpload". Firmware syncs replace it with the operation key below.
            Key = device.UnitID + syncDto.Type.ToString();

            // The display name comes from the first file only; with no files DisplayName is left
            // unset.
            CoreSyncFileStatusDto primaryFile = syncDto.Files.FirstOrDefault();
            if (null != primaryFile)
            {
                DisplayName = primaryFile.DisplayName;
            }

            // Sync types not listed here leave Type at its default.
            switch (syncDto.Type)
            {
                case CoreSyncType.SyncUpload:
                    Type = DeviceOpType.SyncUpload;
                    break;
                case CoreSyncType.SyncDownload:
                    Type = DeviceOpType.SyncDownload;
                    break;
                case CoreSyncType.Firmware:
                    Type = DeviceOpType.SoftwareUpdate;
                    Key = syncDto.OperationKey;
                    break;
            }

            // Fills every progress field from the initial status, so the object is complete before
            // any status event arrives.
            UpdateSyncDto(syncDto);
        }

        /// <summary>
        /// Update the total sync status for this progress.
        /// </summary>
        /// <param name="syncDto">Updated sync information.</param>
        public void UpdateSyncDto(CoreSyncStatusDto syncDto)
        {
            SyncStatusDto = syncDto;
            // The auto property does not raise PropertyChanged itself, so the notification is sent
            // here.
            RaisePropertyChanged(() => SyncStatusDto);
            // The rate sums SpeedKBPS only over files in the Upload phase; files in any other
            // phase add nothing.
            this.TransferRate =
                syncDto.Files.Where(x => CoreSyncFilePhase.Upload == x.Phase).Sum(x => x.SpeedKBPS);
            var totalInstallSize = syncDto.Files.Sum(x => x.TotalKB);
            // TotalProgress is a 0–1 fraction, so the completed amount is estimated as total size
            // times that fraction. For 2000 KB at 0.25, 500 KB counts as done, and this is passed
            // to the calculator with the rate.
            this.TimeRemaining = TransferRateCalculator.CalculateTimeRemaining(
                totalInstallSize,
                (long)(totalInstallSize * syncDto.TotalProgress),
                this.TransferRate);
            // Converts the fraction to a percentage, so 0.25 becomes 25.0.
            this.PercentComplete = syncDto.TotalProgress * 100.0;
            if (syncDto.Files.Any())
            {
                // The installed amount is weighted per file, as each file's Progress times its
                // TotalKB, summed and converted to a whole number. Files of 1000 KB at 0.5 and 500
                // KB at 1.0 give 1000.
                TotalInstalled = Convert.ToInt64(syncDto.Files.Sum(x => x.Progress * x.TotalKB));
                TotalInstallSize = totalInstallSize;
            }
            else
            {
                // Without files there are no sizes, so progress is expressed out of 100. The cast
                // truncates, so 25.7 percent becomes 25 of 100.
                TotalInstalled = (long)PercentComplete;
                TotalInstallSize = 100;
            }

            // States not listed here leave Phase as the previous update set it.
            switch (syncDto.State)
            {
                case CoreSyncState.Preparing:
                    Phase = OperationPhase.Preparing;
                    break;
                case CoreSyncState.Finalizing:
                    Phase = OperationPhase.Finalizing;
                    break;
                case CoreSyncState.Transferring:
                    Phase = OperationPhase.Copying;
                    break;
                case CoreSyncState.Finished:
                    // Finished with no error maps to Succeeded. Any other code maps to Failed, and
                    // ErrorCode is set only for the codes listed below, so an unlisted code leaves
                    // ErrorCode unchanged.
                    if (CoreSyncErrorCode.None == syncDto.ErrorCode)
                    {
                        Phase = OperationPhase.Succeeded;
                    }
                    else
                    {
                        switch (syncDto.ErrorCode)
                        {
                            case CoreSyncErrorCode.Generic:
                                ErrorCode = DeviceOpErrorCode.SyncError;
                                break;
                            case CoreSyncErrorCode.Network:
                                ErrorCode = DeviceOpErrorCode.SyncErrorNetwork;
                                break;
                            case CoreSyncErrorCode.NoAntStick:
                                ErrorCode = DeviceOpErrorCode.SyncErrorNoAntStick;
                                break;
                            case CoreSyncErrorCode.AntDeviceNotFound:
                                ErrorCode = DeviceOpErrorCode.SyncErrorNoAntDevice;
                                break;
                            case CoreSyncErrorCode.TrackerConflict:
                                ErrorCode = DeviceOpErrorCode.SyncErrorTrackerConflict;
                                break;
                            case CoreSyncErrorCode.PartialFailure:
                                ErrorCode = DeviceOpErrorCode.SyncErrorPartial;
                                break;
                        }

                        Phase = OperationPhase.Failed;
                    }
                    break;
            }
        }
    }
}
