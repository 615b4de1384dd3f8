/*
 * Turns the progress of every queued device operation for one unit into bindable totals: percent
 * complete, minutes remaining, counts of user-visible operations, combined barriers, and an
 * overall phase for map update, software update and sync. QueueChanged stores the new queue and
 * device, recomputes at once, then starts a one-second timer that keeps calling ProcessProgresses
 * until every operation is finished or IsRunning is false; Reset returns everything to idle and
 * stops the timer. Each pass adds download, build and install seconds per operation, with per-key
 * dictionaries that remember where a download started and when a build began so the figures carry
 * across ticks. Build speed learned from finished builds is saved to settings for later instances,
 * and download speed falls back to the service's last known bandwidth and then to a fixed default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    public class OperationQueueProgress : NotifyOnUIThreadObservableObject, IOperationQueueProgress
    {
        #region Member Variables

        /// <summary>
        /// Timer period in milliseconds, since System.Threading.Timer takes its due time and period
        /// in ms, so the queue is recomputed once a second.
        /// </summary>
        private const long RefreshInterval = 1000;
        /// <summary>
        /// Download rate used when an operation has barely started and no bandwidth is known. The
        /// verbose log prints these rates as KB/S.
        /// </summary>
        private const double DefaultDownloadRate = 400;

        /// <summary>
        /// Queue snapshot being tracked. When it is null, ProcessProgresses returns at once.
        /// QueueChanged replaces it as a whole and Reset clears it.
        /// </summary>
        private IEnumerable<IDeviceOpProgress> m_progresses;

        /// <summary>
        /// Time each build began, keyed by operation key. It is recorded on the first tick an
        /// operation waits for a build and nothing else, and removed once the build is seen to end.
        /// </summary>
        private readonly Dictionary<string, DateTime> m_runningBuilds = new Dictionary<string, DateTime>();
        /// <summary>
        /// Amount already downloaded when an operation was first seen downloading, keyed by
        /// operation key. It is subtracted so that time and percent measure only the transfer seen
        /// by this object.
        /// </summary>
        private readonly Dictionary<string, long> m_initialDownloaded = new Dictionary<string, long>();
        /// <summary>
        /// Last total download size seen for each key. A different size means the download started
        /// over, and the matching offset above is dropped.
        /// </summary>
        private readonly Dictionary<string, long> m_initialDownloadSize = new Dictionary<string, long>();

        /// <summary>
        /// Created stopped. QueueChanged starts it, and Reset or a finished queue stops it again.
        /// </summary>
        private readonly Timer m_refreshTimer;

        /// <summary>
        /// Source of the historical install rate. It may be null, and then install estimates use
        /// each operation's own rate.
        /// </summary>
        private IClientDevice m_device;

        private readonly CoreService m_service;
        private readonly GLogWriter m_logger;

        /// <summary>
        /// Bandwidth reported by the service. A value of zero or less means unknown, and the
        /// constructor then waits for BandwidthCalculated to supply it.
        /// </summary>
        private double m_lastKnownBandwidth;

        /// <summary>
        /// DateTime.MinValue means no queue has started yet. The first processing pass after a
        /// reset or completion stamps the current time.
        /// </summary>
        private DateTime m_queueStartTime;
        /// <summary>
        /// First nonzero total estimate, in seconds, for the current queue. It is logged beside the
        /// real duration at completion or reset, and zero means none has been captured yet.
        /// </summary>
        private long m_initialEstimate;

        /// <summary>
        /// Install-size units built per second. It is seeded from saved settings and replaced
        /// whenever a tracked build ends after more than ten seconds.
        /// </summary>
        private double m_buildRate;

        /// <summary>
        /// Reentrancy flag, set under the lock. A timer tick that overlaps a running pass, or a
        /// direct call from QueueChanged, returns without doing anything.
        /// </summary>
        private volatile bool m_processingProgresses;
        private readonly object m_processingProgressesLock = new object();

        private OperationBarrier m_allOperationBarriers;

        private bool m_isRunning;

        private bool m_isMapUpdateRunning;

        private OperationPhase m_overallMapUpdatePhase;

        private OperationBarrier m_overallMapUpdateBarriers;

        private bool m_isSoftwareUpdateRunning;

        private bool m_isBackupRunning;

        private bool m_isSyncRunning;

        private OperationPhase m_overallSoftwareUpdatePhase;

        private OperationBarrier m_overallSoftwareUpdateBarriers;

        private OperationPhase m_overallSyncPhase;

        private bool m_requiresUserAttention;

        /// <summary>
        /// Types of failed operations, gathered across QueueChanged calls. It is cleared only when
        /// a null queue arrives or on Reset.
        /// </summary>
        private readonly HashSet<DeviceOpType> m_failedOpTypes = new HashSet<DeviceOpType>();

        private bool m_hasFailed;

        private bool m_hasSucceeded;

        private bool m_hasTrackerConflict;

        private double m_percentComplete;

        private long m_timeRemaining;

        private int m_completedOperations;
        private int m_totalOperations;

        private bool m_requiresDevice;

        #endregion

        #region Constructors

        /// <summary>
        /// Service and logger must be non-null. The timer is created with infinite due time and
        /// period, so it cannot fire before a queue arrives.
        /// </summary>
        public OperationQueueProgress(long unitID, CoreService service, GLogWriter logger)
        {
            GAssert.ArgumentIsNotNull(() => service, "service");
            GAssert.ArgumentIsNotNull(() => logger, "logger");

            UnitID = unitID;

            m_refreshTimer = new Timer(ProcessProgresses, null, Timeout.Infinite, Timeout.Infinite);
            m_service = service;
            m_logger = logger;
            // Starts from the build rate saved by an earlier instance.
            m_buildRate = Settings.Default.LastBuildRate;

            // A failure to read bandwidth is only logged. m_lastKnownBandwidth then stays 0, so
            // GetDownloadRate falls back to DefaultDownloadRate until a rate is measured per
            // operation.
            try
            {
                m_lastKnownBandwidth = m_service.GetLastKnownBandwidth();
                if (m_lastKnownBandwidth <= 0)
                {
                    // Subscribes before starting the calculation so the result cannot arrive
                    // unobserved. The handler detaches itself after the first value.
                    m_service.BandwidthCalculated += CoreServiceBandwidthCalculated;
                    m_service.BeginCalculatingBandwidth();
                }
            }
            catch (CoreException e)
            {
                m_logger.Warning("Failed to get last known bandwidth");
                m_logger.Warning(e);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Receives each new queue snapshot. It marks the queue running and recomputes immediately,
        /// so bindings update without waiting a second, then restarts the periodic refresh. A null
        /// queue clears the failure state. Otherwise HasFailed and HasTrackerConflict are
        /// recomputed from this queue, while FailedOpTypes keeps types added by earlier calls.
        /// </summary>
        public void QueueChanged(IEnumerable<IDeviceOpProgress> newQueue, IClientDevice device)
        {
            // Set before processing because the completion test in ProcessProgresses stops the
            // timer whenever IsRunning is false.
            IsRunning = true;
            m_progresses = newQueue;
            m_device = device;

            ProcessProgresses(null);

            // Restarting after the immediate pass puts the next tick a full interval later. If the
            // pass found every operation finished and stopped the timer, this turns it back on for
            // one more tick, and that tick stops it again.
            m_refreshTimer.Change(RefreshInterval, RefreshInterval);

            if (m_progresses == null)
            {
                HasFailed = false;
                HasTrackerConflict = false;
                FailedOpTypes.Clear();
            }
            else
            {
                // Deferred LINQ query. It is enumerated three times below, and each time it reads
                // the Phase of the queued objects again.
                var opsThatFailed = m_progresses.Where(x => x.Phase == OperationPhase.Failed);
                HasFailed = opsThatFailed.Any();
                HasTrackerConflict = opsThatFailed.Any(x => x.ErrorCode == DeviceOpErrorCode.SyncErrorTrackerConflict);
                opsThatFailed.ForEach(x => FailedOpTypes.Add(x.Type));
            }
        }

        /// <summary>
        /// Logs elapsed against estimated seconds, then puts every published value back to idle and
        /// stops the timer. m_runningBuilds and m_buildRate are left as they are, so build timings
        /// and the learned rate carry over to the next queue.
        /// </summary>
        public void Reset()
        {
            var now = DateTime.Now;
            var duration = now.Subtract(m_queueStartTime);
            int seconds = (int)duration.TotalSeconds;

            m_logger.Info("OQP: Progress Reset after {0} sec ({1} sec estimated) Failures: {2}", seconds, m_initialEstimate, HasFailed);

            m_initialDownloaded.Clear();
            m_initialDownloadSize.Clear();
            m_initialEstimate = 0;

            m_queueStartTime = DateTime.MinValue;

            AllOperationBarriers = OperationBarrier.None;

            IsRunning = false;
            IsMapUpdateRunning = false;
            IsSoftwareUpdateRunning = false;
            IsSyncRunning = false;
            IsBackupRunning = false;

            HasFailed = false;
            HasTrackerConflict = false;
            FailedOpTypes.Clear();

            PercentComplete = 0;

            TimeRemaining = 0;

            RequiresDevice = false;

            // With the queue cleared, a tick that still fires returns at the null check in
            // ProcessProgresses.
            m_progresses = null;

            m_refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void UpdateDevice(IClientDevice device)
        {
            m_device = device;
        }

        #endregion

        #region Public Properties

        public long UnitID { get; private set; }

        /// <summary>
        /// Bitwise OR of the barriers of every operation that is neither failed nor canceled,
        /// rebuilt on each pass.
        /// </summary>
        public OperationBarrier AllOperationBarriers
        {
            get
            {
                return m_allOperationBarriers;
            }
            set
            {
                m_allOperationBarriers = value;
                RaisePropertyChanged(() => AllOperationBarriers);
            }
        }

        public bool IsRunning
        {
            get
            {
                return m_isRunning;
            }
            set
            {
                m_isRunning = value;
                RaisePropertyChanged(() => IsRunning);
            }
        }

        public bool IsMapUpdateRunning
        {
            get
            {
                return m_isMapUpdateRunning;
            }
            set
            {
                m_isMapUpdateRunning = value;
                RaisePropertyChanged(() => IsMapUpdateRunning);
            }
        }

        public OperationPhase OverallMapUpdatePhase
        {
            get
            {
                return m_overallMapUpdatePhase;
            }
            set
            {
                m_overallMapUpdatePhase = value;
                RaisePropertyChanged(() => OverallMapUpdatePhase);
            }
        }

        public OperationBarrier OverallMapUpdateBarriers
        {
            get
            {
                return m_overallMapUpdateBarriers;
            }
            set
            {
                m_overallMapUpdateBarriers = value;
                RaisePropertyChanged(() => OverallMapUpdateBarriers);
            }
        }

        public bool IsSoftwareUpdateRunning
        {
            get
            {
                return m_isSoftwareUpdateRunning;
            }
            set
            {
                m_isSoftwareUpdateRunning = value;
                RaisePropertyChanged(() => IsSoftwareUpdateRunning);
            }
        }

        public bool IsBackupRunning
        {
            get
            {
                return m_isBackupRunning;
            }
            set
            {
                m_isBackupRunning = value;
                RaisePropertyChanged(() => IsBackupRunning);
            }
        }

        public bool IsSyncRunning
        {
            get
            {
                return m_isSyncRunning;
            }
            set
            {
                m_isSyncRunning = value;
                RaisePropertyChanged(() => IsSyncRunning);
            }
        }

        public OperationPhase OverallSoftwareUpdatePhase
        {
            get
            {
                return m_overallSoftwareUpdatePhase;
            }
            set
            {
                m_overallSoftwareUpdatePhase = value;
                RaisePropertyChanged(() => OverallSoftwareUpdatePhase);
            }
        }

        public OperationBarrier OverallSoftwareUpdateBarriers
        {
            get
            {
                return m_overallSoftwareUpdateBarriers;
            }
            set
            {
                m_overallSoftwareUpdateBarriers = value;
                RaisePropertyChanged(() => OverallSoftwareUpdateBarriers);
            }
        }

        public OperationPhase OverallSyncPhase
        {
            get
            {
                return m_overallSyncPhase;
            }
            set
            {
                m_overallSyncPhase = value;
                RaisePropertyChanged(() => OverallSyncPhase);
            }
        }

        public bool RequiresUserAttention
        {
            get
            {
                return m_requiresUserAttention;
            }
            set
            {
                m_requiresUserAttention = value;
                RaisePropertyChanged(() => RequiresUserAttention);
            }
        }

        /// <summary>
        /// Returns the live set rather than a snapshot, so callers see later additions and clears.
        /// </summary>
        public HashSet<DeviceOpType> FailedOpTypes
        {
            get
            {
                return m_failedOpTypes;
            }
        }

        public bool HasFailed
        {
            get
            {
                return m_hasFailed;
            }
            set
            {
                m_hasFailed = value;
                RaisePropertyChanged(() => HasFailed);
            }
        }

        public bool HasSucceeded
        {
            get
            {
                return m_hasSucceeded;
            }
            set
            {
                m_hasSucceeded = value;
                RaisePropertyChanged(() => HasSucceeded);
            }
        }

        public bool HasTrackerConflict
        {
            get
            {
                return m_hasTrackerConflict;
            }
            set
            {
                m_hasTrackerConflict = value;
                RaisePropertyChanged(() => HasTrackerConflict);
            }
        }

        /// <summary>
        /// Stored unrounded but read rounded down to a whole percent. For example, 99.7 reads as
        /// 99, and 100 appears only when every tracked byte is transferred.
        /// </summary>
        public double PercentComplete
        {
            get
            {
                return Math.Floor(m_percentComplete);
            }
            private set
            {
                m_percentComplete = value;
                RaisePropertyChanged(() => PercentComplete);
            }
        }

        /// <summary>
        /// Minutes, rounded up from the summed seconds in ProcessProgresses. For example, 61
        /// seconds gives 2, 60 gives 1 and 0 gives 0.
        /// </summary>
        public long TimeRemaining
        {
            get
            {
                return m_timeRemaining;
            }
            private set
            {
                m_timeRemaining = value;
                RaisePropertyChanged(() => TimeRemaining);
            }
        }

        /// <summary>
        /// Counts only user-visible operations that ended Succeeded, Failed or Canceled.
        /// TotalOperations counts user-visible operations of any phase.
        /// </summary>
        public int CompletedOperations
        {
            get
            {
                return m_completedOperations;
            }
            private set
            {
                m_completedOperations = value;
                RaisePropertyChanged(() => CompletedOperations);
            }
        }

        public int TotalOperations
        {
            get
            {
                return m_totalOperations;
            }
            private set
            {
                m_totalOperations = value;
                RaisePropertyChanged(() => TotalOperations);
            }
        }

        /// <summary>
        /// True while some active operation that is not yet complete is of a type other than
        /// ComputerInstall. Failed and canceled operations never set it.
        /// </summary>
        public bool RequiresDevice
        {
            get
            {
                return m_requiresDevice;
            }
            private set
            {
                m_requiresDevice = value;
                RaisePropertyChanged(() => RequiresDevice);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Serves as both the timer callback and a direct call from QueueChanged. One loop counts
        /// operations and adds up sizes and seconds. Further filtered enumerations then derive the
        /// status of each category. Finally the timer stops when every operation is finished or the
        /// queue no longer runs. Failed and canceled operations count as completed but add nothing
        /// to sizes, time or barriers.
        /// </summary>
        private void ProcessProgresses(object state)
        {
            lock (m_processingProgressesLock)
            {
                if (m_processingProgresses)
                {
                    return;
                }
                m_processingProgresses = true;
            }

            try
            {
                if (m_progresses == null)
                {
                    return;
                }

                // Local copy, so a QueueChanged or Reset that swaps or nulls the field during this
                // pass does not change the collection being walked.
                var progresses = m_progresses;

                // If this is the very first progress sent after resetting queue progress
                // make note of the current time so we can determine how long it takes to
                // complete the entire queue.
                if (m_queueStartTime == DateTime.MinValue)
                {
                    m_queueStartTime = DateTime.Now;
                }

                long totalDownloadSize = 0;
                long totalDownloaded = 0;
                long totalInstallSize = 0;
                long totalInstalled = 0;
                long totalDurationInSeconds = 0;
                int completedOperations = 0;
                int userOperations = 0;
                int userCompletedOperations = 0;
                int totalCount = 0;
                OperationBarrier allBarriers = OperationBarrier.None;
                bool requiresDevice = false;
                bool requiresUserAttention = false;

                foreach (var op in progresses)
                {
                    // totalCount includes hidden operations, so the stop test below waits for
                    // every operation, not only the visible ones.
                    ++totalCount;

                    if (op.IsUserVisible)
                    {
                        ++userOperations;
                    }

                    if (op.Phase == OperationPhase.Succeeded ||
                        op.Phase == OperationPhase.Failed ||
                        op.Phase == OperationPhase.Canceled)
                    {
                        ++completedOperations;
                        if (op.IsUserVisible)
                        {
                            ++userCompletedOperations;
                        }
                    }

                    if (op.Phase == OperationPhase.Canceled || op.Phase == OperationPhase.Failed)
                    {
                        continue;
                    }

                    // Barriers of a finished operation are still ORed in; only failed and canceled
                    // ones are skipped.
                    allBarriers = allBarriers | op.Barriers;

                    // Build, download and install seconds are added one after another for each
                    // operation, and then across operations, with no overlap assumed.
                    int buildTime = CalculateBuildTimeRemaining(op);
                    totalDurationInSeconds += buildTime;

                    // Example: an operation first seen with 300 of 1000 downloaded gets offset
                    // 300. It then counts as 700 to download with 0 done, and at 650 downloaded it
                    // shows 350 of 700.
                    long downloadOffset = GetDownloadOffset(op);

                    long downloadSize = (op.TotalDownloadSize - downloadOffset);
                    long downloaded = (op.TotalDownloaded - downloadOffset);

                    totalDownloadSize += downloadSize;
                    totalDownloaded += downloaded;

                    double downloadRate = GetDownloadRate(op);

                    long downloadTime = TransferRateCalculator.CalculateTimeRemainingSeconds(downloadSize, downloaded, downloadRate);
                    totalDurationInSeconds += downloadTime;

                    // Install amounts have no offset, so installation done before tracking began
                    // counts toward percent complete.
                    totalInstallSize += op.TotalInstallSize;
                    totalInstalled += op.TotalInstalled;

                    double installRate = GetInstallRate(op);

                    long installTime = TransferRateCalculator.CalculateTimeRemainingSeconds(
                        op.TotalInstallSize,
                        op.TotalInstalled,
                        installRate);

                    totalDurationInSeconds += installTime;

                    m_logger.Verbose(
                        "OQP({0}: [Download: {1} sec ({2} KB of {3} KB {4:F2} KB/S)]  [Build: {5} sec] [Install: {6} sec remaining ({7} KB of {8} KB {9:F2} KB/S)]",
                        op.Key,
                        downloadTime,
                        downloaded,
                        downloadSize,
                        downloadRate,
                        buildTime,
                        installTime,
                        op.TotalInstalled,
                        op.TotalInstallSize,
                        installRate);

                    // A ComputerInstall never marks the device as required, whatever its state.
                    if (op.Type != DeviceOpType.ComputerInstall && !op.IsComplete)
                    {
                        requiresDevice = true;
                    }

                    requiresUserAttention |= op.RequiresUserAttention;
                }

                // Published before TimeRemaining and the counts; the order of the counts against
                // the time is explained below.
                RequiresDevice = requiresDevice;
                RequiresUserAttention = requiresUserAttention;

                // Update TimeRemaining before CompletedOperations/TotalOperations
                // so user never sees something weird like 99% with 0 min remaining
                TimeRemaining = Convert.ToInt64(Math.Ceiling((double)totalDurationInSeconds / 60d));

                // Save our initial estimate so we can compare if it was accurate
                if (m_initialEstimate == 0)
                {
                    // Taken from the first pass whose total is nonzero. A queue whose estimates
                    // are all zero keeps trying on each tick.
                    m_initialEstimate = totalDurationInSeconds;
                }

                // When no operation reports any download or install size, the previous percentage
                // stays. Example: 500 of 1000 downloaded plus 0 of 1000 installed gives 500 / 2000
                // × 100 = 25.
                if (totalDownloadSize != 0 || totalInstallSize != 0)
                {
                    var percentDownloaded = (double)totalDownloaded + (double)totalInstalled;
                    var totalSize = (double)totalDownloadSize + (double)totalInstallSize;

                    PercentComplete = (percentDownloaded / totalSize) * 100;
                }

                // The counts shown cover only user-visible operations, while the stop test below
                // uses the counts of all operations.
                CompletedOperations = userCompletedOperations;
                TotalOperations = userOperations;

                AllOperationBarriers = allBarriers;

                // These filters take every operation of the type, failed and canceled ones too, so
                // an overall phase can read Failed.
                var mapUpdateOps = progresses.Where(x => x.Type == DeviceOpType.MapUpdate);
                var softwareUpdateOps = progresses.Where(x => x.Type == DeviceOpType.SoftwareUpdate);
                IsMapUpdateRunning = mapUpdateOps.Any();
                IsSoftwareUpdateRunning = softwareUpdateOps.Any();

                // Overall Map Update Status
                var mostSignificantMapUpdateProgress = GetMostSignificantProgress(mapUpdateOps);

                // With no operation of this type, the phase is NotStarted and the barriers are
                // None.
                OverallMapUpdatePhase = mostSignificantMapUpdateProgress == null ? OperationPhase.NotStarted : mostSignificantMapUpdateProgress.Phase;
                OverallMapUpdateBarriers = mostSignificantMapUpdateProgress == null ? OperationBarrier.None : mostSignificantMapUpdateProgress.Barriers;

                // Overall Software Update Status
                var mostSignificantSwProgress = GetMostSignificantProgress(softwareUpdateOps);

                OverallSoftwareUpdatePhase = mostSignificantSwProgress == null ? OperationPhase.NotStarted : mostSignificantSwProgress.Phase;
                OverallSoftwareUpdateBarriers = mostSignificantSwProgress == null ? OperationBarrier.None : mostSignificantSwProgress.Barriers;

                // Overall Backup Status
                var ops = progresses.Where(x => x.Type == DeviceOpType.Backup);
                // Backup counts as running only while some backup operation is in the Backup
                // phase.
                IsBackupRunning = ops.Any(x => x.Phase == OperationPhase.Backup);

                // Overall Sync Status
                ops = progresses.Where(x => x.Type == DeviceOpType.SyncDownload || x.Type == DeviceOpType.SyncUpload);

                // Sync reports a phase but no barriers. Uploads and downloads compete as one
                // group.
                var mostSignificantSyncProgress = GetMostSignificantProgress(ops);
                OverallSyncPhase = mostSignificantSyncProgress == null ? OperationPhase.NotStarted : mostSignificantSyncProgress.Phase;

                // Sync isn't considered running if it has completed or failed
                IsSyncRunning = ops.Any(x => x.Phase != OperationPhase.Succeeded && x.Phase != OperationPhase.Failed);

                m_logger.Verbose(
                    "OQP: {0} of {1} downloaded; {2} of {3} installed; {4}%, {5} min remaining; Barriers: {6}",
                    totalDownloaded,
                    totalDownloadSize,
                    totalInstalled,
                    totalInstallSize,
                    PercentComplete,
                    TimeRemaining,
                    AllOperationBarriers.ToString());

                // If all ops are complete, stop the timer
                if (totalCount == completedOperations || !IsRunning)
                {
                    // The logged duration runs from the start stamped by the first pass. The start
                    // and estimate are then cleared so the next queue is measured afresh.
                    // IsRunning itself is not cleared here.
                    var now = DateTime.Now;
                    var duration = now.Subtract(m_queueStartTime);
                    int seconds = (int)duration.TotalSeconds;

                    m_logger.Info("OQP: Queue Completed {0} of {1} operations in {2} sec ({3} sec estimated) Failures: {4}",
                        CompletedOperations, TotalOperations, seconds, m_initialEstimate, HasFailed);

                    m_initialEstimate = 0;
                    m_queueStartTime = DateTime.MinValue;
                    
                    m_refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            finally
            {
                // Cleared in finally, so an exception or the early return on a null queue cannot
                // lock out later ticks.
                m_processingProgresses = false;
            }
        }

        /// <summary>
        /// Picks the operation whose state should be shown for a group. The highest barrier
        /// significance wins, and among equal barriers the highest phase significance wins; ties
        /// keep the earlier operation. Returns null for an empty sequence. Example: an operation
        /// Copying with no barrier (barrier 0, phase 7) loses to one NotStarted but
        /// WaitingForDevice (barrier 3, phase 2).
        /// </summary>
        private IDeviceOpProgress GetMostSignificantProgress(IEnumerable<IDeviceOpProgress> progresses)
        {
            if (!progresses.Any())
            {
                return null;
            }

            int mostPhaseSignificance = -1;
            int mostBarrierSignificance = -1;
            IDeviceOpProgress mostSignificant = null;

            foreach (var progress in progresses)
            {
                int progressPhaseSignificance = progress.Phase.GetSignificance();
                int progressBarrierSignificance = progress.Barriers.GetSignificance();

                if (progressBarrierSignificance > mostBarrierSignificance)
                {
                    mostSignificant = progress;
                    mostBarrierSignificance = progressBarrierSignificance;
                    // The phase threshold is taken only from the first operation picked. Later
                    // wins on barrier keep it, so a later operation with an equal barrier must
                    // beat that first phase to take over.
                    if (mostPhaseSignificance == -1)
                    {
                        mostPhaseSignificance = progressPhaseSignificance;
                    }
                }
                else if (progressBarrierSignificance == mostBarrierSignificance)
                {
                    if (progressPhaseSignificance > mostPhaseSignificance)
                    {
                        mostSignificant = progress;
                        mostPhaseSignificance = progressPhaseSignificance;
                    }
                }
            }

            return mostSignificant;
        }

        /// <summary>
        /// Returns what an operation had already downloaded when first seen downloading under its
        /// current total size, or 0 if nothing has been seen yet. A change in total size drops the
        /// remembered offset, and it is taken again from the next nonzero TotalDownloaded.
        /// </summary>
        private long GetDownloadOffset(IDeviceOpProgress progress)
        {
            long downloaded = progress.TotalDownloaded;
            long downloadSize = progress.TotalDownloadSize;

            // If we've got a new size or something else has been downloaded
            // (the download was interrupted and restarted) update our initial download offset
            if (!m_initialDownloadSize.ContainsKey(progress.Key) ||
                m_initialDownloadSize[progress.Key] != downloadSize)
            {
                m_initialDownloadSize[progress.Key] = downloadSize;
                m_initialDownloaded.Remove(progress.Key);
            }

            // Only a positive amount is recorded. An operation at 0 keeps returning 0, and its
            // first nonzero progress becomes the baseline, which makes its counted download
            // restart from 0 at that point.
            if (downloaded > 0 && !m_initialDownloaded.ContainsKey(progress.Key))
            {
                m_initialDownloaded[progress.Key] = downloaded;
            }

            if (m_initialDownloaded.ContainsKey(progress.Key))
            {
                return m_initialDownloaded[progress.Key];
            }

            return 0;
        }

        /// <summary>
        /// Tries three sources in order: the operation's own TransferRate once more than 200 has
        /// been downloaded, then the service bandwidth if positive, then DefaultDownloadRate. For
        /// example, at 150 downloaded with bandwidth 0, the result is 400.
        /// </summary>
        private double GetDownloadRate(IDeviceOpProgress progress)
        {
            double downloadRate;

            // Use the operation's transfer rate if we've been downloading for at least a little bit
            if (progress.TotalDownloaded > 200)
            {
                downloadRate = progress.TransferRate;
            }
            // If we have last known bandwidth then use that
            else if (m_lastKnownBandwidth > 0)
            {
                downloadRate = m_lastKnownBandwidth;
            }
            // Otherwise guess
            else
            {
                downloadRate = DefaultDownloadRate;
            }

            return downloadRate;
        }

        /// <summary>
        /// Uses the device's historical rate while less than 500 is installed and that rate is
        /// positive. Otherwise it uses the operation's current TransferRate, the same property read
        /// for the download rate.
        /// </summary>
        private double GetInstallRate(IDeviceOpProgress progress)
        {
            // If we're just starting out, use our last known install rate if we've got it
            if (progress.TotalInstalled < 500 && m_device != null)
            {
                if (m_device.HistoricalTransferRate > 0)
                {
                    return m_device.HistoricalTransferRate;
                }
            }
            
            return progress.TransferRate;
        }

        /// <summary>
        /// Only map updates and computer installs have a build step. In the first case, build is
        /// the only barrier, so timing starts and counts down. In the second, build is among other
        /// barriers, so the full estimate is given with no timing. In the third, there is no build
        /// barrier but a timing exists, so the build has just ended: the rate is learned and the
        /// entry dropped.
        /// </summary>
        private int CalculateBuildTimeRemaining(IDeviceOpProgress progress)
        {
            int buildTimeRemaining = 0;
            if (progress.Type == DeviceOpType.MapUpdate ||
                progress.Type == DeviceOpType.ComputerInstall)
            {
                // Equality rather than HasFlag, so timing starts only when the build is the sole
                // barrier.
                if (progress.Barriers == OperationBarrier.WaitingForBuild)
                {
                    if (!m_runningBuilds.ContainsKey(progress.Key))
                    {
                        m_runningBuilds.Add(progress.Key, DateTime.Now);
                    }

                    // Example: install size 6000 at rate 100 gives 60 s. Forty-five seconds after
                    // the build began, this yields 15, which the floor below raises to 30.
                    int estimatedBuildTime = (int)(progress.TotalInstallSize / m_buildRate);
                    DateTime buildStartTime = m_runningBuilds[progress.Key];
                    int remaining = estimatedBuildTime - (int)DateTime.Now.Subtract(buildStartTime).TotalSeconds;

                    // We lie and we lie a lot when it comes to build, we'll never show less than 30 seconds
                    // because there's nothing we can do about it
                    buildTimeRemaining = Math.Max(remaining, 30);
                }
                else if (progress.Barriers.HasFlag(OperationBarrier.WaitingForBuild))
                {
                    // Use the fudged build rate
                    buildTimeRemaining = (int)(progress.TotalInstallSize / m_buildRate);
                }
                else if (m_runningBuilds.ContainsKey(progress.Key))
                {
                    DateTime buildStartTime = m_runningBuilds[progress.Key];
                    var buildTime = DateTime.Now.Subtract(buildStartTime).TotalSeconds;

                    // A build must be at least 10 seconds for us to care about it
                    if (buildTime > 10)
                    {
                        // Learned as install size per elapsed second, for example 6000 over 50 s
                        // gives 120. It is saved so that new instances start from it.
                        m_buildRate = progress.TotalInstallSize / buildTime;
                        Settings.Default.LastBuildRate = m_buildRate;
                        Settings.Default.Save();

                        m_logger.Info("OQP: New Build Rate {0:f2}", m_buildRate);
                    }

                    // Removed whether or not the rate was learned, so a later build under the same
                    // key is timed from scratch.
                    m_runningBuilds.Remove(progress.Key);
                }
            }

            return buildTimeRemaining;
        }

        /// <summary>
        /// One-time handler: it stores the measured bandwidth and detaches itself, so later
        /// calculations leave the value alone.
        /// </summary>
        private void CoreServiceBandwidthCalculated(double bandwidth)
        {
            m_lastKnownBandwidth = bandwidth;
            m_service.BandwidthCalculated -= CoreServiceBandwidthCalculated;
        }

        #endregion
    }

    #region Extension Methods

    /// <summary>
    /// Ranks operation phases for GetMostSignificantProgress. Active work, with Copying highest,
    /// outranks Backup and NotStarted, which outrank Failed and Succeeded. Unlisted phases rank
    /// with Succeeded at 0.
    /// </summary>
    public static class OperationPhaseExtensions
    {
        public static int GetSignificance(this OperationPhase phase)
        {
            switch (phase)
            {
                case OperationPhase.Succeeded: return 0;
                case OperationPhase.Failed: return 1;
                case OperationPhase.NotStarted: return 2;
                case OperationPhase.Backup: return 3;
                case OperationPhase.Finalizing: return 4;
                case OperationPhase.Activating: return 5;
                case OperationPhase.Preparing: return 6;
                case OperationPhase.Copying: return 7;

                default: return 0;
            }
        }
    }

    public static class OperationBarrierExtensions
    {
        /// <summary>
        /// Ranks a barrier set by its most significant flag only, from user restart (6) down to
        /// download (1). A set with none of these flags gives 0. Example: WaitingForBuild combined
        /// with WaitingForDevice gives 3.
        /// </summary>
        public static int GetSignificance(this OperationBarrier barriers)
        {
            if (barriers.HasFlag(OperationBarrier.WaitingForUserRestart))
            {
                return 6;
            }
            if (barriers.HasFlag(OperationBarrier.WaitingForUserInput))
            {
                return 5;
            }
            if (barriers.HasFlag(OperationBarrier.WaitingForDeviceLock))
            {
                return 4;
            }
            if (barriers.HasFlag(OperationBarrier.WaitingForDevice))
            {
                return 3;
            }
            if (barriers.HasFlag(OperationBarrier.WaitingForBuild))
            {
                return 2;
            }
            if (barriers.HasFlag(OperationBarrier.WaitingForDownload))
            {
                return 1;
            }

            return 0;
        }
    }

    #endregion
}
