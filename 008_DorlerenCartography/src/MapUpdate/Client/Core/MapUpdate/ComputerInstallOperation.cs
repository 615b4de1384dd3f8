/*
 * Installs one map update onto the computer and reports its progress as a device operation. Start
 * queues the update with the elevated installer. AllowDeviceAccess then starts the update in
 * CoreService with the Computer install location added. Status events from CoreService move the
 * download and build barriers. When the build completes, the map is activated and the update is
 * handed to the elevated installer, whose events drive the copy progress. A successful install
 * writes the unlock code and GMA data to the computer. Every finish goes through
 * OnOperationComplete, which logs analytics, raises OperationComplete and removes all event
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    internal class ComputerInstallOperation : IDeviceOperation
    {
        #region Private Fields
        /// <summary>
        /// Not readonly because StartComputerInstall replaces it with a fresh copy from
        /// CoreService. Later handlers and LogAnalytics then read that copy, while key checks still
        /// compare against its Key.
        /// </summary>
        private CoreMapUpdateDto m_mapUpdate;
        private readonly IClientDevice m_device;
        private readonly string m_computerInstallPath;
        /// <summary>
        /// Set by the failure paths that have an exception to hand. LogAnalytics wraps it for a
        /// failed result. Paths that set no exception, such as the Failed download stage or an
        /// unsuccessful InstallationEnded, report "Unknown exception" instead.
        /// </summary>
        private Exception m_fatalException;

        //Keep track of our unlock codes
        private List<CoreUnlockDto> m_unlocks;

        /// <summary>
        /// Its three events are subscribed in the constructor and removed in Dispose. Each handler
        /// ignores update keys other than this operation's.
        /// </summary>
        private readonly ElevatedInstallerProxy m_elevatedInstaller;
        private readonly DeviceOpProgress m_progress;
        /// <summary>
        /// Used only during the copy phase, where it turns total and transferred sizes into a rate
        /// and time remaining. The download phase uses the speed that CoreService supplies instead.
        /// </summary>
        private readonly TransferRateCalculator m_rateCalc = new TransferRateCalculator();
        /// <summary>
        /// TimeEnded is stamped in OnOperationComplete just before the duration goes into the
        /// analytics event.
        /// </summary>
        private readonly CoreDuration m_duration = new CoreDuration();
        #endregion

        #region Public Properties
        public IDeviceOpProgress Progress { get { return m_progress; } }
        public bool Hidden { get { return false; } }

        public bool Sticky { get { return true; } }
        public long UnitID { get { return m_device.UnitID; } }
        public bool NeedsCrossProcessLock { get { return false; } }
        #endregion

        /// <summary>
        /// Sizes come from the recommended content when there is one, otherwise from
        /// ComputerInstallDetails. Progress starts NotStarted and blocked on WaitingForDeviceLock,
        /// which AllowDeviceAccess clears. The progress key gets a prefix, so update key "K"
        /// becomes "ComputerInstallK". Installer events are subscribed here, so they can arrive
        /// before AllowDeviceAccess runs.
        /// </summary>
        public ComputerInstallOperation(CoreMapUpdateDto mapUpdate, IClientDevice device, string installPath, ElevatedInstallerProxy elevatedInstaller)
        {
            GAssert.ArgumentIsNotNull(() => mapUpdate, "mapUpdate");
            GAssert.ArgumentIsNotNull(() => device, "device");
            GAssert.IsNotNullOrEmpty(() => installPath, "installPath");
            GAssert.ArgumentIsNotNull(() => elevatedInstaller, "elevatedInstaller");
            m_mapUpdate = mapUpdate;
            m_device = device;
            m_computerInstallPath = installPath;
            long totalDownloadKB;
            long totalInstallKB;
            if (mapUpdate.RecommendedContent != null)
            {
                totalDownloadKB = mapUpdate.RecommendedContent.GetTotalDownloadKB();
                totalInstallKB = mapUpdate.RecommendedContent.GetTotalInstallKB();
            }
            else
            {
                totalDownloadKB = mapUpdate.ComputerInstallDetails.TotalDownloadKB;
                totalInstallKB = mapUpdate.ComputerInstallDetails.TotalDownloadKB;
            }
            m_progress = new DeviceOpProgress(null)
                         {
                             Type = DeviceOpType.ComputerInstall,
                             DisplayName = mapUpdate.DisplayName,
                             Version = mapUpdate.Version.ToString(),
                             Phase = OperationPhase.NotStarted,
                             Barriers = OperationBarrier.WaitingForDeviceLock,
                             Key = "ComputerInstall" + mapUpdate.Key,
                             TotalDownloadSize = totalDownloadKB,
                             TotalInstallSize = totalInstallKB
                         };
            m_elevatedInstaller = elevatedInstaller;
            m_elevatedInstaller.InstallationStarted += ElevatedInstaller_InstallationStarted;
            m_elevatedInstaller.InstallationProgress += ElevatedInstaller_InstallationProgress;
            m_elevatedInstaller.InstallationEnded += ElevatedInstaller_InstallationEnded;
        }

        /// <summary>
        /// Only queues the update with the elevated installer. The install itself starts later in
        /// StartComputerInstall, once CoreService reports the build complete.
        /// </summary>
        public void Start()
        {
            m_elevatedInstaller.QueueInstallation(m_mapUpdate.Key);
        }

        /// <summary>
        /// Returns at once if Cancel already ran, so a canceled operation never subscribes to
        /// CoreService or starts an update. The handlers are attached before StartUpdate so that
        /// status events raised by the start are not missed.
        /// </summary>
        public void AllowDeviceAccess()
        {
            if (m_progress.Phase == OperationPhase.Canceled)
            {
                return;
            }

            // The device-lock barrier is swapped for download and build barriers, which
            // OnUpdateStatusChanged clears as stages advance.
            m_progress.Barriers &= ~OperationBarrier.WaitingForDeviceLock;                       // Unset waiting for a device lock
            m_progress.Barriers |= OperationBarrier.WaitingForDownload | OperationBarrier.WaitingForBuild;// Waiting for a download and build

            CoreService.Instance.DownloadProgress += OnDownloadProgressChanged;
            CoreService.Instance.UpdateStatusChanged += OnUpdateStatusChanged;

            // Defaults used when no update is active for this key: required priority, computer
            // location only.
            var options = new CoreMapUpdateOptionsDto { Priority = CoreUpdatePriority.Required, InstallLocations = CoreInstallLocations.Computer };
            try
            {
                var st = CoreService.Instance.GetUpdateStatus(m_mapUpdate.Key);
                // An update already running keeps its own options; it is stopped and restarted
                // with Computer added. For example, an update active for locations L restarts with
                // L plus Computer.
                if (st.IsActive)
                {
                    options = (CoreMapUpdateOptionsDto)CoreService.Instance.GetUpdateOptions(m_mapUpdate.Key);
                    CoreService.Instance.StopUpdate(m_mapUpdate.Key);
                    options.InstallLocations |= CoreInstallLocations.Computer;
                }

                GLog.Info("Starting computer install: {0}", m_mapUpdate.Key);
                CoreService.Instance.StartUpdate(m_mapUpdate.Key, options);
                GLog.Info("Started computer install: {0}", m_mapUpdate.Key);
            }
            catch (CoreException e)
            {
                GLog.Warning("Computer install ({0}): Failed to start", m_mapUpdate.Key);
                GLog.Warning(e);
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.CoreServiceErrorStartUpdateFailed;
                m_fatalException = e;
                // Completion is posted to the dispatcher rather than run inline, so
                // OperationComplete is raised after AllowDeviceAccess has returned.
                DispatcherHelper.RunAsync(OnOperationComplete);
            }
        }

        /// <summary>
        /// Does nothing; the operation keeps the device passed to the constructor.
        /// </summary>
        public void UpdateDevice(IClientDevice device)
        {

        }

        /// <summary>
        /// Removes this operation's queued install, then strips Computer from the update's
        /// locations. The update restarts only if other locations remain, so a Computer-only update
        /// is left stopped. CoreService errors are logged and cancellation still completes: Phase
        /// becomes Canceled and completion runs inline.
        /// </summary>
        public void Cancel()
        {
            m_elevatedInstaller.CancelInstallation(m_mapUpdate.Key);
            try
            {
                // The "as" cast gives null for any other options type, and then nothing is stopped
                // or restarted.
                var options = CoreService.Instance.GetUpdateOptions(m_mapUpdate.Key) as CoreMapUpdateOptionsDto;
                if (options != null)
                {
                    options.InstallLocations &= ~CoreInstallLocations.Computer;
                    CoreService.Instance.StopUpdate(m_mapUpdate.Key);
                    if (options.InstallLocations != 0)
                    {
                        CoreService.Instance.StartUpdate(m_mapUpdate.Key, options);
                    }
                }
            }
            catch (CoreException e)
            {
                GLog.Warning("Unable to cancel computer update");
                GLog.Warning(e);
            }
            m_progress.Phase = OperationPhase.Canceled;
            OnOperationComplete();
        }

        /// <summary>
        /// Called at the end of OnOperationComplete, so no progress events reach the operation
        /// after it finishes. Removing handlers that were never added, as when AllowDeviceAccess
        /// returned early, is a no-op for C# events.
        /// </summary>
        public void Dispose()
        {
            CoreService.Instance.DownloadProgress -= OnDownloadProgressChanged;
            CoreService.Instance.UpdateStatusChanged -= OnUpdateStatusChanged;
            m_elevatedInstaller.InstallationStarted -= ElevatedInstaller_InstallationStarted;
            m_elevatedInstaller.InstallationProgress -= ElevatedInstaller_InstallationProgress;
            m_elevatedInstaller.InstallationEnded -= ElevatedInstaller_InstallationEnded;
        }

        /// <summary>
        /// Appends one Unlock element to the unlock-codes XML list, holding the code and a "unitID
        /// = N" description. It creates the directory and file when they are absent. Errors are not
        /// rethrown: the method sets Phase to Failed with WriteError, and the caller must check
        /// Phase afterwards.
        /// </summary>
        private void WriteUnlockCodeToComputer(string unlockCode)
        {
            GAssert.IsNotNullOrEmpty(() => unlockCode, "unlockCode");
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(Constants.ComputerUnlockCodesFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Constants.ComputerUnlockCodesFilePath));
                }
                string description = string.Format("unitID = {0}", UnitID);
                string defaultNamespace = "http://www.mapvendor.example/xmlschemas/UnlockCodes/v1";
                XElement list;
                if (File.Exists(Constants.ComputerUnlockCodesFilePath))
                {
                    list = XElement.Load(Constants.ComputerUnlockCodesFilePath);
                    // An existing file's default namespace is reused so the new elements match the
                    // elements already in the document.
                    defaultNamespace = list.GetDefaultNamespace().NamespaceName;
                }
                else
                {
                    list = new XElement(XName.Get("List", defaultNamespace));
                }
                XElement unlock = new XElement(XName.Get("Unlock", defaultNamespace));
                XElement code = new XElement(XName.Get("Code", defaultNamespace));
                XElement descriptionXml = new XElement(XName.Get("Description", defaultNamespace));

                code.Value = unlockCode;
                descriptionXml.Value = description;
                unlock.Add(code);
                unlock.Add(descriptionXml);
                list.Add(unlock);
                // Save rewrites the whole file, including every earlier entry loaded above.
                list.Save(Constants.ComputerUnlockCodesFilePath);
            }
            catch (Exception e)
            {
                GLog.Error("Error writing unlock code");
                GLog.Error(e);
                m_progress.Phase = OperationPhase.Failed;
                m_fatalException = e;
                m_progress.ErrorCode = DeviceOpErrorCode.WriteError;
            }
        }

        /// <summary>
        /// Clears every barrier and stamps the end time before analytics run. An analytics failure
        /// is logged and swallowed, so OperationComplete is still raised and Dispose still runs.
        /// </summary>
        private void OnOperationComplete()
        {
            m_progress.Barriers = OperationBarrier.None;
            GLog.Info("ComputerInstallOperation completed with error code {0}", m_progress.ErrorCode);

            // Log analytics
            m_duration.TimeEnded = DateTime.UtcNow;
            try
            {
                LogAnalytics();
            }
            catch (Exception e)
            {
                GLog.Warning("Unable to send analytics for update: {0}", m_mapUpdate.Key);
                GLog.Warning(e);
                CoreEventReporter.LogHandledExceptionEvent("Caught exception sending analytics", e);
            }

            if (OperationComplete != null)
            {
                OperationComplete(this, new OperationCompleteArgs(Progress));
            }
            Dispose();
        }

        /// <summary>
        /// Sets Phase to Activating and activates with the recommended content's part number, or
        /// null when there is none. The returned unlocks go to the caller. A CoreException sets
        /// Failed and MapErrorActivationFailed and returns false with null unlocks; other exception
        /// types propagate.
        /// </summary>
        private bool TryActivateMap(out List<CoreUnlockDto> unlocks)
        {
            try
            {
                m_progress.Phase = OperationPhase.Activating;
                if (m_mapUpdate.RecommendedContent == null)
                {
                    unlocks = CoreService.Instance.ActivateMapUpdate(m_mapUpdate.Key, null);
                }
                else
                {
                    unlocks = CoreService.Instance.ActivateMapUpdate(m_mapUpdate.Key, m_mapUpdate.RecommendedContent.PartNumber);
                }
                return true;
            }
            catch (CoreException e)
            {
                GLog.Error("Error activating map");
                GLog.Error(e);
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.MapErrorActivationFailed;
                m_fatalException = e;
                unlocks = null;
                return false;
            }
        }

        /// <summary>
        /// Re-reads the update from CoreService, fills in the install path and UI language on its
        /// computer install details, and passes them to the elevated installer. Any exception marks
        /// the operation Failed with the MSI error code and completes it.
        /// </summary>
        private void StartComputerInstall()
        {
            try
            {
                m_mapUpdate = CoreService.Instance.GetUpdate(m_mapUpdate.Key) as CoreMapUpdateDto;
                var computerInstallDetails = m_mapUpdate.ComputerInstallDetails;
                computerInstallDetails.InstallPath = m_computerInstallPath;
                computerInstallDetails.Language = Resources.Language;
                m_elevatedInstaller.StartInstallation(m_mapUpdate.Key, computerInstallDetails);
            }
            catch (Exception e)
            {
                GLog.Warning("Error starting computer install: {0}", m_mapUpdate.Key);
                GLog.Warning(e);
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.MapErrorComputerInstallMsiFailed;
                m_fatalException = e;
                OnOperationComplete();
            }
        }

        /// <summary>
        /// Builds the install-stage analytics event from the update, the device and the duration.
        /// The part number is fixed to "Unknown", and recommended-content fields fall back to empty
        /// strings.
        /// </summary>
        private void LogAnalytics()
        {
            var analytics = new CoreUpdateStageEndedEvent
                            {
                                Stage = CoreAnalyticUpdateStage.Install,
                                UpdateKey = m_mapUpdate.Key,
                                UpdateType = CoreUpdateType.Map,
                                DeviceInfo =
                                    new CoreAnalyticDeviceInfo
                                    {
                                        UnitId = m_device.UnitID,
                                        SoftwareVersion = m_device.FirmwareVersion,
                                        SoftwarePartNumber = m_device.FirmwarePartNumber
                                    },
                                MapUpdateInfo =
                                    new CoreAnalyticMapUpdateInfo
                                    {
                                        GroupCode = m_mapUpdate.GroupCode,
                                        IsReinstall = m_mapUpdate.IsReinstall,
                                        Version = m_mapUpdate.Version,
                                        MapUpdateType = m_mapUpdate.MapUpdateType,
                                        PartNumber = "Unknown",
                                        RecommendedContentDisplayName = m_mapUpdate.RecommendedContent != null ? m_mapUpdate.RecommendedContent.DisplayName : String.Empty,
                                        RecommendedContentPartNumber = m_mapUpdate.RecommendedContent != null ? m_mapUpdate.RecommendedContent.PartNumber : String.Empty
                                    },
                                InstallInfo =
                                    new CoreAnalyticInstallInfo
                                    {
                                        Duration = m_duration,
                                        SelectedInstallLocations = CoreInstallLocations.Computer,
                                        SupportedInstallLocations = m_mapUpdate.SupportedInstallLocations
                                    }
                            };
            // The result follows Phase: Succeeded maps to Success, Canceled maps to Canceled, and
            // any other phase maps to Failure with an attached error.
            if (m_progress.Phase == OperationPhase.Succeeded)
            {
                analytics.InstallInfo.Result = CoreResult.Success;
            }
            else if (m_progress.Phase == OperationPhase.Canceled)
            {
                analytics.InstallInfo.Result = CoreResult.Canceled;
            }
            else
            {
                analytics.InstallInfo.Result = CoreResult.Failure;
                analytics.InstallInfo.Error = m_fatalException != null ? new CoreException(m_fatalException) : new CoreException("Unknown exception");
            }
            CoreEventReporter.LogAnalyticEvent(analytics);
        }

        #region Events

        /// <summary>
        /// Raised from OnOperationComplete with the current Progress.
        /// </summary>
        public event EventHandler<OperationCompleteArgs> OperationComplete;

        #endregion

        #region Helper Functions

        /// <summary>
        /// Acts only on download statuses for this update. The progress fraction is scaled to a
        /// percent, so 0.42 gives 42. Time remaining comes from the total, transferred and speed
        /// values that CoreService reports.
        /// </summary>
        private void OnDownloadProgressChanged(CoreUpdateDto update, CoreUpdateStageStatusDto status)
        {
            if (update.Key.Equals(m_mapUpdate.Key) && status is CoreDownloadStatusDto)
            {
                var stat = (CoreDownloadStatusDto)status;
                m_progress.PercentComplete = stat.Progress * 100;
                m_progress.TransferRate = stat.SpeedKB;
                m_progress.TimeRemaining = TransferRateCalculator.CalculateTimeRemaining(stat.TotalKB, stat.TransferredKB, stat.SpeedKB);
                m_progress.TotalDownloadSize = stat.TotalKB;
                m_progress.TotalDownloaded = stat.TransferredKB;
            }
        }

        /// <summary>
        /// Maps CoreService stages onto barriers; stages other than the four handled here are
        /// ignored. Complete activates the map and hands off to the installer. Failed drops the
        /// queued install and finishes with DownloadError.
        /// </summary>
        private void OnUpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status)
        {
            if (!update.Key.Equals(m_mapUpdate.Key))
            {
                return;
            }
            if (status.Stage == CoreUpdateStage.Downloading)
            {
                // Waiting for a download
                m_progress.Barriers |= OperationBarrier.WaitingForDownload;
            }
            else if (status.Stage == CoreUpdateStage.Building)
            {
                // Building sets the build barrier and clears the download barrier, since the
                // download has finished by then.
                m_progress.Barriers |= OperationBarrier.WaitingForBuild;
                m_progress.Barriers &= ~OperationBarrier.WaitingForDownload;
            }
            else if (status.Stage == CoreUpdateStage.Complete)
            {
                //Map build finished successfully
                m_progress.Barriers &= ~OperationBarrier.WaitingForDownload;
                m_progress.Barriers &= ~OperationBarrier.WaitingForBuild;
                // Fills m_unlocks, which InstallationEnded reads later. If activation fails,
                // TryActivateMap has already set Failed, so the operation completes without
                // installing.
                if (!TryActivateMap(out m_unlocks))
                {
                    OnOperationComplete();
                }
                else
                {
                    m_progress.Phase = OperationPhase.Preparing;
                    StartComputerInstall();
                }
            }
            else if (status.Stage == CoreUpdateStage.Failed)
            {
                // The queued installer entry is removed so the elevated installer does not keep it
                // after the download fails.
                m_elevatedInstaller.CancelInstallation(m_mapUpdate.Key);
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.DownloadError;
                OnOperationComplete();
            }
        }

        /// <summary>
        /// Clears the download-phase figures so the copy phase starts from zero, then moves the
        /// phase to Copying.
        /// </summary>
        private void ElevatedInstaller_InstallationStarted(string updateKey)
        {
            if (updateKey != m_mapUpdate.Key)
            {
                return;
            }

            GLog.Info("Starting computer install for {0}", updateKey);
            m_progress.ResetProgress();
            m_progress.Phase = OperationPhase.Copying;
        }

        /// <summary>
        /// Progress is an integer percent. For example, a TotalInstallSize of 2,000,000 KB at 25
        /// gives 2,000,000 × 25 / 100 = 500,000 KB installed. Multiplying before dividing keeps
        /// precision in long arithmetic, and 0 keeps the total at 0.
        /// </summary>
        private void ElevatedInstaller_InstallationProgress(string updateKey, int progress)
        {
            if (updateKey != m_mapUpdate.Key)
            {
                return;
            }
            GLog.Info("Computer Install Progress: {0}%", progress);
            m_progress.PercentComplete = progress;
            var totalInstalled = 0L;
            if (progress > 0)
            {
                totalInstalled = (m_progress.TotalInstallSize * progress) / 100;
            }
            m_rateCalc.TotalSize = m_progress.TotalInstallSize;
            m_rateCalc.TotalTransferred = totalInstalled;
            m_progress.TotalInstalled = totalInstalled;
            m_progress.TimeRemaining = m_rateCalc.TimeRemaining;
            m_progress.TransferRate = m_rateCalc.TransferRate;
        }

        /// <summary>
        /// On success, unlocks count as missing when the list is null or empty, or when the first
        /// entry has neither an unlock code nor a GMA payload. Otherwise the unlock code and the
        /// GMA file are written, CoreService is told the update is complete, and Phase becomes
        /// Succeeded. On failure, the installer error and messages are logged.
        /// </summary>
        private void ElevatedInstaller_InstallationEnded(string updateKey, bool success, Exception error, List<string> messages)
        {
            if (updateKey != m_mapUpdate.Key)
            {
                return;
            }
            if (success)
            {
                GLog.Info("Computer installation succeeded for {0}", updateKey);
                try
                {
                    GLog.Info("Writing unlock and gma to computer");
                    string item = m_mapUpdate.RecommendedContent == null ? string.Empty : m_mapUpdate.RecommendedContent.PartNumber;
                    if (m_unlocks == null || !m_unlocks.Any() || string.IsNullOrEmpty(m_unlocks.First().UnlockCode) && m_unlocks.First().Gma == null)
                    {
                        GLog.Warning("Could not find unlock information for computer install {0}.", item);
                        m_progress.Phase = OperationPhase.Failed;
                        m_progress.ErrorCode = DeviceOpErrorCode.MapErrorActivationFailed;
                        OnOperationComplete();
                        return;
                    }

                    var unlock = m_unlocks.First();
                    WriteUnlockCodeToComputer(unlock.UnlockCode);
                    // WriteUnlockCodeToComputer signals failure only through Phase, so this check
                    // stops the GMA write and CompleteDeviceUpdate after a failed XML write.
                    if (m_progress.Phase == OperationPhase.Failed)
                    {
                        OnOperationComplete();
                        return;
                    }
                    // A new GUID names each GMA file, so a later install adds a file instead of
                    // overwriting an earlier one.
                    File.WriteAllBytes(Path.Combine(Constants.ComputerMapsDirectory, String.Format("{0}.gma", Guid.NewGuid())), unlock.Gma);

                    GLog.Info("ComputerInstallOperation ({0}): CompleteDeviceUpdate", updateKey);

                    // Reached only after both writes succeed. An exception from this call lands in
                    // the catch below and is reported with the MSI error code.
                    CoreService.Instance.CompleteDeviceUpdate(updateKey);
                    m_progress.Phase = OperationPhase.Succeeded;
                }
                catch (Exception ex)
                {
                    GLog.Error("Error writing unlock/gma to computer");
                    GLog.Error(ex);
                    m_progress.Phase = OperationPhase.Failed;
                    m_progress.ErrorCode = DeviceOpErrorCode.MapErrorComputerInstallMsiFailed;
                }
            }
            else
            {
                GLog.Error("Error running msi for {0}:", updateKey);
                if (error != null)
                {
                    GLog.Error(error);
                }
                // Each installer message is logged on its own line before the operation is marked
                // Failed.
                messages.ForEach(x => GLog.Error(x));
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.MapErrorComputerInstallMsiFailed;
            }
            // Every path past the key check ends here except the missing-unlock and unlock-code
            // write failure paths, which complete and return early.
            OnOperationComplete();
        }

        #endregion
    }
}
