using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Firmware
{
    /// <summary>
    /// Restarts the device, restores a firmware backup and checks for updates again.
    /// </summary>
    public class RestartDeviceOperation : BaseDeviceOperation
    {
        private readonly IDeviceIO m_deviceIo;
        private readonly CoreService m_coreService;
        private readonly CancellationTokenSource m_cancelSource;
        private readonly DeviceOpProgress m_progress;
        private readonly TransferRateCalculator m_calculator;
        private readonly List<IDeviceOpProgress> m_operationHistory;

        /// <summary>
        /// Volatile because the worker task sets it and the core service event clears it, possibly
        /// on another thread. It is true only while this operation waits for its own update check.
        /// </summary>
        private volatile bool m_waitingForUpdateCheck;

        /// <summary>
        /// Set to 1 once completion has been raised, so it is raised only once.
        /// </summary>
        private int m_completed;

        /// <summary>
        /// The install operation's progress.
        /// </summary>
        public override IDeviceOpProgress Progress
        {
            get { return m_progress; }
        }

        /// <summary>
        /// Should attempt to restore firmware backup
        /// </summary>
        public Boolean ShouldRestore { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">A device instance.</param>
        /// <param name="deviceIO">Device I/O operation.</param>
        /// <param name="coreService">A core service instance.</param>
        /// <param name="operationHistory">Device operation history.</param>
        public RestartDeviceOperation(IClientDevice device, IDeviceIO deviceIO, CoreService coreService,
            List<IDeviceOpProgress> operationHistory)
            : base(device, false, true)
        {
            GAssert.ArgumentIsNotNull(() => device);
            GAssert.ArgumentIsNotNull(() => deviceIO);
            GAssert.ArgumentIsNotNull(() => coreService);

            m_deviceIo = deviceIO;
            m_coreService = coreService;
            // The history is not checked for null, but AllowDeviceAccess enumerates it, so it must
            // be non-null by then.
            m_operationHistory = operationHistory;

            m_cancelSource = new CancellationTokenSource();
            m_calculator = new TransferRateCalculator();
            // The GUID suffix gives every restart operation a distinct progress key.
            m_progress = new DeviceOpProgress(null)
            {
                Type = DeviceOpType.Restart,
                DisplayName = Resources.RestartRequiredTitle,
                DisplayDescription = new List<string>
                {
                    Resources.RestartRequired
                },
                Key = "Restart" + Guid.NewGuid().ToString(),
                Phase = OperationPhase.NotStarted,
                Barriers = OperationBarrier.None,
                IsUserVisible = false
            };

            // This barrier stays until the worker task sees the device reconnect, or until
            // completion clears all barriers.
            if (!device.IsConnected)
                m_progress.Barriers |= OperationBarrier.WaitingForDevice;

            // initially restore unless the user indicates updates are not available
            ShouldRestore = true;

            // Removed again in Dispose. The handler receives results for every unit and filters on
            // UnitID.
            m_coreService.DeviceUpdateRetrievalFinished += OnCoreServiceDeviceUpdateRetrievalFinished;
        }

        /// <summary>
        /// Frees any resources being used by the operation.
        /// </summary>
        public override void Dispose()
        {
            m_coreService.DeviceUpdateRetrievalFinished -= OnCoreServiceDeviceUpdateRetrievalFinished;
        }
        
        private void OnCoreServiceDeviceUpdateRetrievalFinished(long unitID, List<CoreException> errors)
        {
            // Events for other units, or events arriving when no check is pending, are ignored.
            if (unitID == UnitID && m_waitingForUpdateCheck)
            {
                // The flag is cleared before completing so a second event for this unit cannot
                // complete the operation twice.
                m_waitingForUpdateCheck = false;
                // A null or empty error list counts as success.
                if (errors == null || errors.Count == 0)
                    m_progress.Phase = OperationPhase.Succeeded;

                else
                {
                    GLog.Warning("Failed to check for updates.");
                    GLog.Warning(errors.Select(x => x.ToString()).ToArray());
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceError;
                }

                OnOperationComplete();
            }
        }

        private DeviceOpErrorCode RestoreFirmwareBackup(IClientDevice device)
        {
            // The backup folder is per unit. For example, UnitID 123456789 gives
            // FirmwareBackupFolder\123456789, with digits formatted in invariant culture.
            string firmwareBackupDirectory = Path.Combine(Constants.FirmwareBackupFolder, UnitID.ToString(CultureInfo.InvariantCulture));
            // No backup folder is not an error and returns None.
            if (Directory.Exists(firmwareBackupDirectory))
            {
                try
                {
                    GLog.Info("Firmware backup found");

                    // backup successful. we need to remove the file at the old location and move the backup to the appropriate firmware location
                    DeviceOpErrorCode error;
                    // Only the first scheduled file for the firmware part number is used. With
                    // none, the restore fails with ReadErrorRestoreFirmwareNotFound.
                    DeviceUpdateFile scheduledFile = device.UpdateFiles[device.FirmwarePartNumber].FirstOrDefault();

                    if (scheduledFile != null)
                    {
                        // Remove the old file before the restore
                        string fileToRemove = Path.Combine(scheduledFile.FilePath, scheduledFile.FileName);
                        // The existence check means a missing old file does not stop the restore.
                        if (m_deviceIo.FileExistsInternal(device.MountPoint, fileToRemove))
                        {
                            m_deviceIo.DeleteFileInternal(device.MountPoint, fileToRemove);
                        }

                        error = DeviceRestorer.RestoreDevice(m_deviceIo, device, firmwareBackupDirectory, ProgressDelegate);
                    }
                    else
                    {
                        error = DeviceOpErrorCode.ReadErrorRestoreFirmwareNotFound;
                    }

                    // On failure the backup folder is kept, because it is deleted only after a
                    // successful restore.
                    if (error != DeviceOpErrorCode.None)
                    {
                        GLog.Info("Firmware backup restore failure");
                        return error;
                    }

                    // remove the backup folder now that it's been successfully applied
                    Directory.Delete(firmwareBackupDirectory, true);

                    GLog.Info("Firmware backup restored successfully");
                }
                catch (FileNotFoundException e)
                {
                    // FileNotFoundException and DirectoryNotFoundException derive from
                    // IOException, so their handlers must stay ahead of the IOException one.
                    GLog.Info("Firmware backup restore failure");
                    GLog.Error(e);
                    return DeviceOpErrorCode.WriteErrorFileNotFound;
                }
                catch (DirectoryNotFoundException e)
                {
                    GLog.Info("Firmware backup restore failure");
                    GLog.Error(e);
                    return DeviceOpErrorCode.WriteErrorDirectoryNotFound;
                }
                catch (IOException e)
                {
                    GLog.Info("Firmware backup restore failure");
                    GLog.Error(e);
                    return DeviceOpErrorCode.WriteError;
                }
            }

            return DeviceOpErrorCode.None;
        }

        private void ProgressDelegate(long sent, long total)
        {
            // Integer division converts bytes to KB. For example, 1,500,000 bytes gives 1464 KB,
            // and anything under 1024 bytes shows as 0.
            long sentkb = sent / 1024;
            long totalkb = total / 1024;

            m_progress.TotalInstallSize = totalkb;
            m_progress.TotalInstalled = sentkb;

            UpdateProgress(sentkb, totalkb);
        }

        private void UpdateProgress(long sent, long total, double rate = 0.0)
        {
            m_calculator.TotalTransferred = sent;
            m_calculator.TotalSize = total;
            // A rate of 0 means the calculator's rate is used. ProgressDelegate passes no rate, so
            // it always uses the calculator.
            m_progress.TransferRate = rate.Equals(0) ? m_calculator.TransferRate : rate;
            m_progress.TimeRemaining = m_calculator.TimeRemaining;
            m_progress.PercentComplete = m_calculator.PercentComplete;
        }

        private void OnOperationComplete()
        {
            if (Interlocked.Exchange(ref m_completed, 1) == 1)
                return;

            // Every completion path clears all barriers, so a finished operation shows no waiting
            // state.
            m_progress.Barriers = OperationBarrier.None;
            GLog.Info("Restart device operation complete");
            OnOperationComplete(new OperationCompleteArgs(Progress));
        }

        #region - BaseDeviceOperation -

        /// <summary>
        /// Start the operation. Always called from OperationRunner thread.
        /// </summary>
        public override void Start()
        {
            // Start does no work; the restart runs from AllowDeviceAccess.
            m_waitingForUpdateCheck = false; // No need to wait on a restart
        }

        /// <summary>
        /// Resume the operation.
        /// </summary>
        public override void AllowDeviceAccess()
        {
            // Check that restart has been successful
            Boolean hasRestartSucceeded = false;
            Boolean restartPending = false;

            // hasRestartSucceeded is true once any succeeded operation needed a restart.
            // restartPending is true if no succeeded Restart entry follows the last such
            // operation. For example, [install needing restart, restart], both succeeded, gives
            // true and false.
            foreach (var progress in m_operationHistory)
            {
                // The absence of a subsequent restart indicates success
                if (progress.NeedsRestart && progress.Phase == OperationPhase.Succeeded)
                {
                    hasRestartSucceeded = true;
                    restartPending = true;
                }
                else if (progress.Type == DeviceOpType.Restart && progress.Phase == OperationPhase.Succeeded)
                {
                    restartPending = false;
                }
            }

            // Completes at once unless a restart was needed and it is either still pending or a
            // restore is requested.
            if (!(hasRestartSucceeded && (restartPending || ShouldRestore)))
            {
                m_progress.Phase = OperationPhase.Succeeded;
                OnOperationComplete();
                return;
            }

            // Proceed with restarting
            Task.Factory.StartNew(() =>
            {
                // Runs on a task, so AllowDeviceAccess returns immediately.
                m_progress.Phase = OperationPhase.Finalizing;

                // wait for the device
                try { WaitForDevice(m_cancelSource.Token); }
                catch (OperationCanceledException)
                {
                    m_progress.Phase = OperationPhase.Canceled;
                    OnOperationComplete();
                    return;
                }

                // at this point the device is attached. Now remove it and wait for it to come back...
                if (!RestartDevice(m_deviceIo))
                {
                    // the user has to restart the device
                    m_progress.Barriers |= OperationBarrier.WaitingForUserRestart;
                }

                // RestartDevice reset the signal, so the next wait lasts until the device
                // reconnects, whether it was restarted here or by the user.
                GLog.Info("Waiting for device reconnect");

                // at this point the device is attach again. 
                try
                {
                    // This is the instance reported after reconnecting, and the restore uses it
                    // rather than the earlier one.
                    IClientDevice newDevice = WaitForDevice(m_cancelSource.Token);

                    // clear the device restarting barrier to allow the firmware update check to run
                    GLog.Info("Device reconnected");
                    // Both barriers end only here, once the device is back.
                    m_progress.Barriers = m_progress.Barriers & ~OperationBarrier.WaitingForUserRestart;
                    m_progress.Barriers = m_progress.Barriers & ~OperationBarrier.WaitingForDevice;

                    if (ShouldRestore)
                    {
                        // look for backup
                        DeviceOpErrorCode restoreError = RestoreFirmwareBackup(newDevice);

                        // if the device couldn't be restored we need to abort
                        if (restoreError != DeviceOpErrorCode.None)
                        {
                            m_progress.Phase = OperationPhase.Failed;
                            m_progress.ErrorCode = restoreError;
                            OnOperationComplete();
                            return;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    m_progress.Phase = OperationPhase.Canceled;
                    OnOperationComplete();
                    return;
                }

                try
                {
                    // The flag is set before the request so a result event raised during the call
                    // is still handled.
                    m_waitingForUpdateCheck = true;
                    m_coreService.BeginRetrievingDeviceUpdatesFromServer(UnitID);
                }
                catch (CoreException)
                {
                    // Only CoreException is handled; in that case completion is raised here rather
                    // than by the result event.
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceError;
                    OnOperationComplete();
                }
            }).ContinueWith(t =>
            {
                GLog.Error(t.Exception);
                m_waitingForUpdateCheck = false;
                m_progress.Phase = OperationPhase.Failed;
                OnOperationComplete();
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Cancel the operation.
        /// </summary>
        public override void Cancel()
        {
            // Cancelling the token ends any WaitForDevice in the worker task with
            // OperationCanceledException.
            m_cancelSource.Cancel();
            m_waitingForUpdateCheck = false;

            // cancel progress after the install has been cancelled because we know
            // a device restart or backup restore are required after install cancel
            m_progress.Phase = OperationPhase.Canceled;
            // Completion is raised at once, without waiting for the worker task to stop.
            OnOperationComplete();
        }

        #endregion
    }
}
