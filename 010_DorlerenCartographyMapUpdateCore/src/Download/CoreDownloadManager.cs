/*
 * Queues map-update downloads and runs one at a time, always the highest-priority entry, through a
 * single manifest downloader that validates existing files, downloads, and then verifies. Whether
 * anything may run is decided by the pause flag, the download mode, the background-enabled flag
 * and an hourly schedule check. Every change to these flags funnels into CheckCanDownload, which
 * either posts TryStartNextDownload to the thread pool or cancels the active download back into
 * the queue. Downloader callbacks move a download through Preparing, Verifying, Downloading and
 * then Complete or Failed, and each end posts the next start. Proxy, schedule and bandwidth
 * settings are persisted as XML, and a dedicated thread keeps the machine awake while a foreground
 * download is active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Collections;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using Dorleren.Cartography.MyDownloader.Core;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.CoreService.Download
{
    /// <summary>
    /// Process-wide singleton. Almost all state is guarded by m_stateLock; C# locks are reentrant,
    /// so the many nested property reads and calls that lock it again on the same thread do not
    /// deadlock.
    /// </summary>
    sealed class CoreDownloadManager : IGSerializable, IGLoggable
    {
        #region Variables

        /// <summary>
        /// Created by the static constructor, so the sleep-prevention thread starts the first time
        /// the type is touched.
        /// </summary>
        static readonly CoreDownloadManager s_instance;
        readonly object m_stateLock = new Object();
        /// <summary>
        /// Queue of queued and active downloads; the active one is found by its status rather than
        /// by position, and finished or failed entries are removed from it.
        /// </summary>
        List<ICoreDownloadable> m_downloads;
        CoreManifestDownloader m_downloader;
        /// <summary>
        /// Maps each download's Description to the last whole percent logged at Info level, so
        /// progress is logged at Info about once per percent.
        /// </summary>
        IntMap<String> m_lastLoggedProgress;
        CoreDownloadMode m_downloadMode = CoreDownloadMode.Background;
        Boolean m_isBackgroundEnabled = true;
        Boolean m_isSchedulingEnabled;
        Boolean m_isCancelingActiveDownload;
        /// <summary>
        /// Starts true so background downloads are not blocked before the first schedule check
        /// runs.
        /// </summary>
        Boolean m_isScheduled = true;
        Timer m_scheduleTimer;
        Thread m_preventSleepThread;
        Boolean m_isPaused;
        readonly object m_scheduleLock = new Object();
        CoreDownloadScheduleDto m_schedule;
        readonly object m_proxyLock = new Object();
        CoreProxySettingsDto m_proxySettings;
        Double m_lastKnownBandwidth;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the only instance; the private constructor keeps callers on Instance.
        /// </summary>
        static CoreDownloadManager()
        {
            s_instance = new CoreDownloadManager();
        }

        CoreDownloadManager()
            : base()
        {
            m_downloads = new List<ICoreDownloadable>();
            m_downloader = null;
            m_lastLoggedProgress = new IntMap<String>();
            m_proxySettings = new CoreProxySettingsDto();
            m_lastKnownBandwidth = 0;
            m_isCancelingActiveDownload = false;
            m_isSchedulingEnabled = true;
            m_schedule = new CoreDownloadScheduleDto();

            // A new Thread is a foreground thread by default, so this loop keeps the process alive
            // until Shutdown aborts it.
            m_preventSleepThread = new Thread(PreventSleepThread);
            m_preventSleepThread.Start();
        }

        #endregion

        #region Properties

        internal static CoreDownloadManager Instance
        {
            get { return s_instance; }
        }

        internal CoreDownloadMode DownloadMode
        {
            get
            {
                lock (m_stateLock)
                    return m_downloadMode;
            }
            // Pausing and then unpausing around the mode change makes CheckCanDownload requeue the
            // active download and post a fresh start. The restart builds its downloader with the
            // settings of the new mode, so the new mode takes effect at once.
            set
            {
                lock (m_stateLock)
                {
                    if (m_downloadMode != value)
                    {
                        Boolean forceStatePersist = false;

                        if (IsPaused == false)
                        {
                            forceStatePersist = true;
                            // Setting IsPaused runs CheckCanDownload, which cancels the active
                            // download with returnToQueue true, so it stays queued.
                            IsPaused = true;
                        }

                        m_downloadMode = value;

                        if (forceStatePersist)
                            IsPaused = false;

                        // Switching back to Background asks the update manager to check whether it
                        // should start downloads on its own.
                        if (m_downloadMode == CoreDownloadMode.Background)
                            CoreUpdateManager.Instance.CheckAutoStartAsync();
                    }
                }
            }
        }

        internal Boolean IsPaused
        {
            get
            {
                lock (m_stateLock)
                    return m_isPaused;
            }
            set
            {
                lock (m_stateLock)
                {
                    // Acts only on a real change, so setting the same value again neither cancels
                    // nor posts a start.
                    if (m_isPaused != value)
                    {
                        m_isPaused = value;
                        CheckCanDownload();
                    }
                }
            }
        }

        internal Boolean IsBackgroundEnabled
        {
            get
            {
                lock (m_stateLock)
                    return m_isBackgroundEnabled;
            }
            set
            {
                lock (m_stateLock)
                {
                    if (m_isBackgroundEnabled != value)
                    {
                        m_isBackgroundEnabled = value;
                        CheckCanDownload();
                    }
                }
            }
        }

        internal Boolean IsScheduled
        {
            get
            {
                lock (m_stateLock)
                    return m_isScheduled;
            }
            private set
            {
                lock (m_stateLock)
                {
                    if (m_isScheduled != value)
                    {
                        m_isScheduled = value;
                        CheckCanDownload();
                    }
                }
            }
        }

        /// <summary>
        /// Background mode needs all of not paused, background enabled and inside an active
        /// schedule hour; Foreground needs only not paused. For example, Foreground at a blocked
        /// hour can download, while Background at that hour cannot.
        /// </summary>
        internal Boolean CanDownload
        {
            get
            {
                lock (m_stateLock)
                {
                    if (DownloadMode == CoreDownloadMode.Background)
                        return IsPaused == false && IsBackgroundEnabled && IsScheduled;
                    else
                        return IsPaused == false;
                }
            }
        }

        internal CoreDownloadScheduleDto Schedule
        {
            get
            {
                lock (m_scheduleLock)
                    return m_schedule;
            }
            // The schedule is swapped under its own lock, then saved, then re-evaluated at once so
            // a new schedule affects IsScheduled without waiting for the hourly timer.
            set
            {
                lock (m_scheduleLock)
                    m_schedule = value;

                Save();

                CheckIsScheduled();
            }
        }

        internal CoreProxySettingsDto ProxySettings
        {
            get
            {
                lock (m_proxyLock)
                    return m_proxySettings;
            }
            // Compares with Equals so that assigning equal settings neither rewrites the file nor
            // resets the default proxy.
            set
            {
                Boolean changed = false;

                lock (m_proxyLock)
                {
                    if (m_proxySettings.Equals(value) == false)
                    {
                        m_proxySettings = value;
                        changed = true;
                    }
                }

                if (changed)
                {
                    Save();
                    SetDefaultProxy();
                }
            }
        }

        internal Double LastKnownBandwidth
        {
            get { return m_lastKnownBandwidth; }
            // Every assignment rewrites the whole persisted file.
            private set
            {
                m_lastKnownBandwidth = value;
                Save();
            }
        }

        #endregion

        #region Events

        internal event DownloadStateChangedEventHandler DownloadStateChanged;

        /// <summary>
        /// Handlers get a new status object built from the download's current status and run on the
        /// thread pool, so they never execute under m_stateLock. Separate events may reach
        /// subscribers in any order.
        /// </summary>
        void OnDownloadStateChanged(ICoreDownloadable download)
        {
            var status = new CoreDownloadStatusDto(download.DownloadStatus);

            GLog.Info("Download State Changed: {0}, {1}", download.Description, status.State);

            var handler = DownloadStateChanged;
            if (handler != null)
                ThreadPool.QueueUserWorkItem(s => handler(this, new DownloadStatusEventArgs(download, status)));
        }

        internal event DownloadProgressEventHandler DownloadProgress;

        void OnDownloadProgress(ICoreDownloadable download)
        {
            var status = new CoreDownloadStatusDto(download.DownloadStatus);
            Double prog = status.Progress;
            Double kbs = status.SpeedKB;
            Boolean hasCon = status.HasConnection;

            String msg = String.Format("Download Progress: {0} - {1:0.00}%, {2:0.0}KB/s, {3}",
                download.Description, prog * 100, kbs, hasCon ? "connected" : "*disconnected*");

            // logs download progress in a smart way to avoid filling the log with too many events

            Int32 iprog = (Int32)(prog * 100);
            if (iprog != m_lastLoggedProgress[download.Description])
            {
                GLog.Info(msg);
                m_lastLoggedProgress[download.Description] = iprog;
            }
            else
            {
                GLog.Debug(msg);
            }

            var handler = DownloadProgress;
            if (handler != null)
                ThreadPool.QueueUserWorkItem(state => handler(this, new DownloadStatusEventArgs(download, status)));
        }

        internal event BandwidthCalculatedEventHandler BandwidthCalculated;

        void OnBandwidthCalculated(Double bandwidth)
        {
            var handler = BandwidthCalculated;
            if (handler != null)
                ThreadPool.QueueUserWorkItem(state => handler(this, bandwidth));
        }

        #endregion

        #region IGSerializable

        /// <summary>
        /// Writes the four persisted values; the download queue and the runtime flags are not part
        /// of the saved state.
        /// </summary>
        public XElement Serialize(String elementName)
        {
            XElement root = new XElement(elementName);

            root.AddElement("ProxySettings", ProxySettings);
            root.AddElement("DownloadSchedule", Schedule);
            root.AddElement("IsSchedulingEnabled", m_isSchedulingEnabled);
            root.AddElement("LastKnownBandwidth", m_lastKnownBandwidth);

            return root;
        }

        /// <summary>
        /// The plain fields are assigned first because the ProxySettings and Schedule setters each
        /// call Save, which then writes the already-loaded values. Those setters also apply the
        /// proxy when it differs from the current settings and re-evaluate the schedule.
        /// </summary>
        public void Deserialize(XElement xml)
        {
            m_isSchedulingEnabled = xml.ParseElementAnyNS<Boolean>("IsSchedulingEnabled");
            m_lastKnownBandwidth = xml.ParseElementAnyNS<Double>("LastKnownBandwidth");
            ProxySettings = xml.ParseElementAnyNS<CoreProxySettingsDto>("ProxySettings");
            Schedule = xml.ParseElementAnyNS<CoreDownloadScheduleDto>("DownloadSchedule");
        }

        #endregion

        #region IGLoggable

        public void Log(GLogWriter writer)
        {
            writer.Log(m_downloads, "m_downloads");
            writer.Log(m_downloader, "m_downloader");
            writer.Log(m_isSchedulingEnabled, "m_isSchedulingEnabled");
            writer.Log(m_lastKnownBandwidth, "LastKnownBandwidth");
            writer.Log(ProxySettings, "ProxySettings");
            writer.Log(Schedule, "Schedule");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rewrites the whole object as the "DownloadManager" element in the program's persist
        /// file.
        /// </summary>
        internal void Save()
        {
            this.SerializeToFile("DownloadManager", Program.PersistFilePath);
        }

        /// <summary>
        /// If the settings file from the older app-data location exists, it is loaded, written to
        /// the current persist path and then deleted, so the migration happens once. Otherwise the
        /// current file is loaded. Both paths then optionally reset the proxy and apply it.
        /// </summary>
        internal void Load()
        {
            using (GLogScope scope = new GLogScope(GLogLevel.Default))
            {
                String oldPersistFile = GPath.MakeAppDataPath("core_download_settings.xml");

                if (File.Exists(oldPersistFile))
                {
                    this.DeserializeFromFile("DownloadManager", oldPersistFile);
                    Save();
                    GFile.Delete(oldPersistFile);

                    if (CoreOverride.ResetProxyOnStartup)
                        ProxySettings = new CoreProxySettingsDto();

                    // Called explicitly because the ProxySettings setter applies the proxy only
                    // when the value changes, and unchanged loaded settings would otherwise never
                    // be applied.
                    SetDefaultProxy();
                }
                else
                {
                    this.DeserializeFromFile("DownloadManager", Program.PersistFilePath);

                    scope.Log(this, "Download Manager");
                    Save();

                    if (CoreOverride.ResetProxyOnStartup)
                        ProxySettings = new CoreProxySettingsDto();

                    SetDefaultProxy();
                }
            }
        }

        /// <summary>
        /// Arms a one-shot timer; ScheduleTimer_Elapsed re-arms it for each following hour. When
        /// scheduling is disabled no timer runs, and IsScheduled changes only when Schedule is
        /// assigned.
        /// </summary>
        internal void StartScheduleTimer(Int32 initialDelay)
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Default))
                {
                    if (m_isSchedulingEnabled == false)
                    {
                        scope.Log("Download scheduling is disabled.");
                        return;
                    }

                    m_scheduleTimer = new Timer(ScheduleTimer_Elapsed, null, initialDelay, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Duplicates are detected through Contains, which uses Equals. A start is posted even for
        /// a duplicate, so priorities are re-checked either way.
        /// </summary>
        internal void QueueDownload(ICoreDownloadable download)
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Default))
                {
                    scope.Log(download.Description, "Description");

                    if (m_downloads.Contains(download))
                    {
                        scope.Log("This download is already queued or active.");
                    }
                    else
                    {
                        m_downloads.Add(download);
                        // New entries are marked Queued before any start attempt, so the entry is
                        // not yet seen as active.
                        download.DownloadStatus.State = CoreDownloadState.Queued;
                        scope.Log("Added download to queue.");
                    }

                    PostTryStartNextDownload();
                }
            }
        }

        /// <summary>
        /// An active download is stopped and dropped rather than requeued, and the next one is
        /// posted. A merely queued entry is removed without any state change or event.
        /// </summary>
        internal void CancelDownload(ICoreDownloadable download)
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Default))
                {
                    scope.Log(download.Description, "Description");

                    if (download.Equals(GetActiveDownload()))
                    {
                        CancelActiveDownload(returnToQueue: false);
                        PostTryStartNextDownload();
                    }
                    else if (m_downloads.Contains(download))
                    {
                        m_downloads.Remove(download);
                        scope.Log("Download removed from queue.");
                    }
                    else
                    {
                        scope.Log("Download is not queued.");
                    }
                }
            }
        }

        /// <summary>
        /// Measures download speed in kilobits per second. It records BytesReceived on every
        /// network interface, blocks while a test file downloads (polling every 100 ms), and takes
        /// the largest per-interface byte increase over the elapsed time. It runs on the caller's
        /// thread without m_stateLock.
        /// </summary>
        public Double CalculateBandwidth()
        {
            // get current bytes downloaded for every interface

            using (GLogScope scope = new GLogScope(GLogLevel.Default))
            {
                Dictionary<NetworkInterface, Int64> interfacesToSpeeds = new Dictionary<NetworkInterface, Int64>();

                NetworkInterface.GetAllNetworkInterfaces().ForEach(x => interfacesToSpeeds.Add(x, x.GetIPv4Statistics().BytesReceived));

                // take a snapshot

                DateTime time = DateTime.Now;

                // download a tiny file and time it

                String testUrl = CoreOverride.BandwidthTestUrl;
                String destPath = Path.GetTempFileName();

                Downloader dl = DownloadManager.Instance.Add(testUrl, destPath, 8, true, false, "", true);

                while (dl.IsWorking())
                    Thread.Sleep(100);

                TimeSpan elapsed = DateTime.Now - time;

                DownloadManager.Instance.RemoveDownload(dl);

                // the interface with the most byte difference wins

                Int64 bytes = interfacesToSpeeds.Select(x =>
                    {
                        Int64 diff = x.Key.GetIPv4Statistics().BytesReceived - x.Value;
                        scope.Log(diff, x.Key.Name);
                        return diff;
                    }).Max();

                // The integer part is divided first, so for example 262,144 bytes times 8 divided
                // by 1024 gives 2048, and over 2 seconds that is 1024. Any fraction of a kilobit
                // from the byte count is dropped before the time division.
                Double bandwidth = (bytes * 8 / 1024 / elapsed.TotalSeconds);

                // The setter persists the value, and the event then notifies subscribers on the
                // thread pool.
                LastKnownBandwidth = bandwidth;
                OnBandwidthCalculated(bandwidth);

                return bandwidth;
            }
        }

        /// <summary>
        /// Stops the active download without requeueing it and aborts the sleep-prevention thread,
        /// whose loop would otherwise run forever.
        /// </summary>
        internal void Shutdown()
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Default))
                {
                    CancelActiveDownload(returnToQueue: false);
                    m_preventSleepThread.Abort();
                }
            }
        }

        #endregion

        #region Background States

        /// <summary>
        /// Polls every 30 seconds and changes the power request only on transitions, so the Win32
        /// call is made once per entry into or exit from sleep prevention. Continuous together with
        /// SystemRequired keeps the system awake until the next call from this thread, and
        /// Continuous alone clears that request.
        /// </summary>
        void PreventSleepThread()
        {
            Boolean preventingSleep = false;

            using (GLogScope scope = new GLogScope(GLogLevel.Default))
            {
                try
                {
                    while (true)
                    {
                        Boolean foregroundActive;
                        lock (m_stateLock)
                        {
                            // Only Foreground mode counts, so background downloads never keep the
                            // machine awake.
                            foregroundActive = DownloadMode == CoreDownloadMode.Foreground &&
                                m_downloads.Any(x => x.DownloadStatus.IsActive);
                        }

                        // don't allow the system to sleep if a dl is currently processing

                        if (foregroundActive && preventingSleep == false)
                        {
                            scope.Log("Entering sleep prevention mode. Foreground download is active.");
                            preventingSleep = true;
                            NativeMethods.SetThreadExecutionState(NativeMethods.ExecutionState.EsContinuous |
                                NativeMethods.ExecutionState.EsSystemRequired);
                        }
                        else if (foregroundActive == false && preventingSleep == true)
                        {
                            scope.Log("Leaving sleep prevention mode. No foreground downloads are active.");
                            preventingSleep = false;
                            NativeMethods.SetThreadExecutionState(NativeMethods.ExecutionState.EsContinuous);
                        }

                        Thread.Sleep(30 * 1000);
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Exceptions from the schedule check are swallowed so that the finally block always
        /// re-arms the timer; otherwise hourly checks would stop after one failure.
        /// </summary>
        void ScheduleTimer_Elapsed(Object state)
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Verbose))
                {
                    try
                    {
                        CheckIsScheduled();
                    }
                    catch
                    {
                        // eat exceptions
                    }
                    finally
                    {
                        // at the end of each hour, need to reset now, then recheck if scheduled

                        DateTime now = DateTime.Now;

                        // Targets 30 seconds past the next full hour so the check lands safely
                        // inside the new hour. For example, at 14:20:10 the target is 15:00:30, 40
                        // minutes 20 seconds away, which is 2,420,000 ms.
                        DateTime hour1 = new DateTime(now.Year, now.Month, now.Day,
                            now.Hour, 0, 0).AddHours(1).AddSeconds(30);

                        TimeSpan dist = hour1.Subtract(now);

                        // The timer is one-shot (period Infinite) and is moved to the next target
                        // each time.
                        m_scheduleTimer.Change((Int32)dist.TotalMilliseconds, Timeout.Infinite);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the current weekday and hour in the schedule grid. DayOfWeek numbers Sunday as
        /// 0, so a Tuesday at 14:xx reads ActiveHours[2][14]. The IsScheduled setter reacts only
        /// when the value flips.
        /// </summary>
        void CheckIsScheduled()
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Default))
                {
                    DateTime now = DateTime.Now;
                    Int32 day = (Int32)now.DayOfWeek;
                    Int32 hour = now.Hour;

                    IsScheduled = Schedule.ActiveHours[day][hour];
                    scope.Log(IsScheduled, "IsScheduled");
                }
            }
        }

        /// <summary>
        /// Central reaction to any flag change. If allowed, a start is posted; if not, the active
        /// download goes back to the queue through the default returnToQueue true, so it resumes
        /// when downloading is allowed again.
        /// </summary>
        void CheckCanDownload()
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Default))
                {
                    scope.Log(CanDownload, "CanDownload");

                    if (CanDownload)
                        PostTryStartNextDownload();
                    else
                        CancelActiveDownload();
                }
            }
        }

        /// <summary>
        /// The m_isCancelingActiveDownload flag makes a call that arrives while a cancel is already
        /// running return at once. The finally block clears the flag on every exit.
        /// </summary>
        void CancelActiveDownload(Boolean returnToQueue = true)
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Default))
                {
                    try
                    {
                        scope.Log(returnToQueue, "returnToQueue");

                        if (m_isCancelingActiveDownload)
                            return;

                        m_isCancelingActiveDownload = true;

                        if (m_downloader != null)
                        {
                            scope.Log("Canceling current downloader.");
                            // Handlers are detached after StopAll, so callbacks raised by the
                            // stopped downloader no longer reach this manager.
                            m_downloader.StopAll();
                            m_downloader.ValidationCompleted -= Downloader_ValidationCompleted;
                            m_downloader.DownloadProgress -= Downloader_DownloadProgress;
                            m_downloader.DownloadCompleted -= Downloader_DownloadCompleted;
                            m_downloader = null;
                        }

                        var activeDownload = GetActiveDownload();

                        if (activeDownload != null)
                        {
                            // The cast assumes every queued downloadable is a CoreUpdateDto; any
                            // other type throws InvalidCastException here.
                            var key = ((CoreUpdateDto)activeDownload).Key;

                            // The state is reset to Queued even when the entry is about to be
                            // removed, so listeners see the download as no longer running.
                            activeDownload.DownloadStatus.State = CoreDownloadState.Queued;
                            OnDownloadStateChanged(activeDownload);
                            CoreAnalyticRecorder.Instance.RecordDownloadStopped(key);

                            if (returnToQueue)
                            {
                                scope.Log("Requeueing download: {0}", activeDownload.Description);
                            }
                            else
                            {
                                scope.Log("Removing download: {0}", activeDownload.Description);
                                m_downloads.Remove(activeDownload);
                            }
                        }
                    }
                    finally
                    {
                        m_isCancelingActiveDownload = false;
                    }
                }
            }
        }

        /// <summary>
        /// Starting is always deferred to a thread-pool work item, so callers holding m_stateLock
        /// return before any folder work or preparation begins.
        /// </summary>
        void PostTryStartNextDownload()
        {
            GLog.Info("Posting TryStartNextDownload().");
            ThreadPool.QueueUserWorkItem(state => TryStartNextDownload());
        }

        /// <summary>
        /// Whole-start sequence, run under m_stateLock. It checks permission, picks the
        /// top-priority entry, preempts a lower-priority active one, tidies data folders, prepares
        /// the download, and then starts validation. Because the lock is held throughout, other
        /// threads using the manager wait until folder moves and preparation finish.
        /// </summary>
        void TryStartNextDownload()
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Default))
                {
                    if (CanDownload == false)
                    {
                        scope.Log("Downloads are paused. IsPaused={0}, IsScheduled={1}, DownloadMode={2}, IsBackgroundEnabled={3}",
                            IsPaused, IsScheduled, DownloadMode, IsBackgroundEnabled);
                        return;
                    }

                    // OrderByDescending is a stable sort, so among equal priorities the entry
                    // queued earliest wins.
                    ICoreDownloadable download = GetHighestPriorityDownload();

                    if (download == null)
                    {
                        scope.Log("There are no active or queued downloads.");
                        return;
                    }

                    // Prevents restarting a download that is already running when another start is
                    // posted, for example by QueueDownload.
                    if (download.Equals(GetActiveDownload()))
                    {
                        scope.Log("The highest priority download is already active. The next download will start when the current download finishes.");
                        return;
                    }

                    // cancel any lower priority download still active

                    CancelActiveDownload();

                    var key = ((CoreUpdateDto)download).Key;
                    CoreAnalyticRecorder.Instance.RecordDownloadStarting(key, DownloadMode);

                    scope.Log("Preparing to start download: {0}", download.Description);

                    // Counters are zeroed so listeners do not see figures from an earlier attempt.
                    var status = download.DownloadStatus;
                    status.State = CoreDownloadState.Preparing;
                    status.TotalKB = 0;
                    status.TransferredKB = 0;
                    status.Progress = 0;
                    status.SpeedKB = 0;
                    OnDownloadStateChanged(download);

                    // verify existing folders

                    String currentFolderPath = CoreUpdateManager.Instance.CurrentDataPath;
                    IList<String> allFolderPaths = CoreUpdateManager.Instance.AllDataPaths;

                    // Walks every known data root for folders matching this download's pattern.
                    // Old folders are deleted, and current folders stored outside the current root
                    // are moved into it and their source deleted. Folders already in the current
                    // root are left alone.
                    foreach (String folderPath in allFolderPaths)
                    {
                        if (Directory.Exists(folderPath))
                        {
                            Boolean isCurrent = folderPath.Equals(currentFolderPath);

                            String[] existingFolderPaths = Directory.GetDirectories(folderPath, download.GetFolderPattern());

                            foreach (String existingFolderPath in existingFolderPaths)
                            {
                                String folderName = Path.GetFileName(existingFolderPath);

                                // delete all old folders...

                                Boolean isOld = download.IsFolderOld(folderName);

                                if (isOld)
                                {
                                    scope.Log("Deleting old update directory: {0}", existingFolderPath);
                                    GDirectory.Delete(PathType.Update, existingFolderPath);
                                }

                                // move contents of previous data to new folder, delete old folder...

                                else if (isCurrent == false)
                                {
                                    String newFolder = GPath.SafeCombine(currentFolderPath, folderName);

                                    scope.Log("Moving pre-existing update files.");
                                    scope.Log("From: {0}", existingFolderPath);
                                    scope.Log("  To: {0}", newFolder);

                                    // Folder-move progress is reported through state-changed
                                    // events, using the same Progress field that downloading later
                                    // reuses.
                                    GFileProgressDelegate op = (bytesMoved, totalBytes) =>
                                    {
                                        Double progress = (Double)bytesMoved / (Double)totalBytes;
                                        scope.Log("{0:0.00}% complete.", progress * 100);
                                        status.Progress = progress;
                                        OnDownloadStateChanged(download);
                                    };

                                    GDirectory.MoveContents(existingFolderPath, newFolder, op);

                                    scope.Log("Deleting old update directory.");
                                    GDirectory.Delete(PathType.Update, existingFolderPath);
                                }
                            }
                        }
                    }

                    // download prep

                    try
                    {
                        download.PrepareForDownload();
                    }
                    catch (Exception e)
                    {
                        var ex = new CoreException(CoreExceptionTypes.DownloadFailed,
                            "An error occurred while preparing for download.", Environment.StackTrace, e);
                        GLog.Warning(ex);

                        status.State = CoreDownloadState.Failed;
                        status.Exception = ex;
                        m_downloads.Remove(download);

                        OnDownloadStateChanged(download);
                        PostTryStartNextDownload();
                        CoreAnalyticRecorder.Instance.RecordDownloadStopped(key, ex);
                        return;
                    }

                    // start download and wait for validation event

                    scope.Log("Verifying existing files.");
                    // Progress is reset because the folder move may have left a value in it.
                    status.Progress = 0;
                    status.State = CoreDownloadState.Verifying;
                    OnDownloadStateChanged(download);

                    // Background mode builds the downloader with much smaller argument values than
                    // Foreground, and any other mode falls through to the Foreground values.
                    switch (DownloadMode)
                    {
                        case CoreDownloadMode.Background:
                            m_downloader = new CoreMultithreadedManifestDownloader(download.DownloadManifest, 1, 1);
                            break;
                        case CoreDownloadMode.Foreground:
                        default:
                            m_downloader = new CoreMultithreadedManifestDownloader(download.DownloadManifest, 5, 6);
                            break;
                    }

                    m_downloader.UpdateKey = key;
                    m_downloader.ContentKey = download.ContentKey;

                    // Only the validation handler is attached now; the progress and completion
                    // handlers are added once validation finishes.
                    m_downloader.ValidationCompleted += Downloader_ValidationCompleted;
                    m_downloader.StartValidating();
                }
            }
        }

        /// <summary>
        /// With UseSystemSettings the process-wide default proxy is left untouched. With an empty
        /// URL a WebProxy without an address is installed, so requests go direct. Otherwise the
        /// address and port are used, with either the current user's network credentials
        /// (AutoDetect) or an explicit username and password when a username is set.
        /// </summary>
        void SetDefaultProxy()
        {
            WebProxy proxy;

            lock (m_proxyLock)
            {
                if (m_proxySettings.UseSystemSettings)
                    return;

                if (String.IsNullOrEmpty(m_proxySettings.Url))
                {
                    proxy = new WebProxy();
                }
                else
                {
                    proxy = new WebProxy(m_proxySettings.Url, m_proxySettings.Port);

                    if (m_proxySettings.AutoDetect)
                    {
                        proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                    else if (String.IsNullOrEmpty(m_proxySettings.Username) == false)
                    {
                        proxy.Credentials = new NetworkCredential(
                            m_proxySettings.Username, m_proxySettings.Password);
                    }
                }
            }

            // Assigned outside m_proxyLock; it affects every WebRequest created afterward in the
            // process.
            WebRequest.DefaultWebProxy = proxy;
        }

        #endregion

        #region Downloader Events

        /// <summary>
        /// Second stage of a start: switches the active download to Downloading, records the total
        /// size from the manifest, and attaches the progress and completion handlers before
        /// starting the transfer.
        /// </summary>
        void Downloader_ValidationCompleted()
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Default))
                {
                    // A null downloader means the download was cancelled after validation began,
                    // so the late event is ignored.
                    if (m_downloader == null)
                        return;

                    // Validation completes once per run, so the handler is detached right away.
                    m_downloader.ValidationCompleted -= Downloader_ValidationCompleted;

                    // update state

                    ICoreDownloadable active = GetActiveDownload();

                    // GetActiveDownload relies on the Validating state counting as active. If the
                    // download was cancelled meanwhile, active is null and nothing is started.
                    if (active == null)
                        return;

                    CoreDownloadStatusDto status = active.DownloadStatus;

                    scope.Log("Starting {0} download.", DownloadMode);
                    status.State = CoreDownloadState.Downloading;
                    status.TotalKB = active.DownloadManifest.GetTotalExpectedKB();
                    OnDownloadStateChanged(active);

                    // start download, wait for termination event/s to process further

                    m_downloader.DownloadProgress += Downloader_DownloadProgress;
                    m_downloader.DownloadCompleted += Downloader_DownloadCompleted;
                    m_downloader.StartDownloading();
                }
            }
        }

        /// <summary>
        /// Copies the downloader's figures into the active download's status and raises the
        /// progress event; reports that arrive when nothing is active are only logged at Debug.
        /// </summary>
        void Downloader_DownloadProgress(Int64 totalKB, Int64 validKB, Int64 transferredKB, Double progress, Double speedKB, Boolean hasConnection)
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Verbose))
                {
                    ICoreDownloadable active = GetActiveDownload();

                    if (active == null)
                    {
                        GLog.Debug("There is no active update.");
                        return;
                    }

                    CoreDownloadStatusDto status = active.DownloadStatus;

                    status.TotalKB = totalKB;
                    status.ValidKB = validKB;
                    status.TransferredKB = transferredKB;
                    status.Progress = progress;
                    status.SpeedKB = speedKB;
                    status.HasConnection = hasConnection;

                    OnDownloadProgress(active);
                }
            }
        }

        /// <summary>
        /// Final stage: records the figures and marks the download Failed on a transfer error. On
        /// success it marks progress 100%, switches to Verifying and calls VerifyDownload to end as
        /// Complete or Failed. In every case the entry leaves the queue, the downloader is released
        /// and the next start is posted.
        /// </summary>
        void Downloader_DownloadCompleted(Int64 totalKB, Int64 validKB, Int64 transferredKB, Exception error)
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope(GLogLevel.Default))
                {
                    ICoreDownloadable active = GetActiveDownload();

                    if (active == null)
                    {
                        GLog.Warning("There is no active update?!");
                        return;
                    }

                    var key = ((CoreUpdateDto)active).Key;
                    CoreDownloadStatusDto status = active.DownloadStatus;

                    status.ValidKB = validKB;
                    status.TransferredKB = transferredKB;
                    status.SpeedKB = 0;

                    scope.Log("Downloaded: {0:0.00}KB", m_downloader.TransferredKB);

                    // error downloading

                    if (error != null)
                    {
                        CoreException ex = new CoreException(CoreExceptionTypes.DownloadFailed,
                            "An error occurred while downloading.", Environment.StackTrace, error);

                        GLog.Error(ex);
                        status.State = CoreDownloadState.Failed;
                        status.Progress = 0;
                        status.Exception = ex;
                        CoreAnalyticRecorder.Instance.RecordDownloadStopped(key, ex);
                    }

                    //success downloading

                    else
                    {
                        // Sets progress to 1 on the same status object as status; the extra
                        // progress event lets listeners show 100% before verification starts.
                        active.DownloadStatus.Progress = 1;
                        OnDownloadProgress(active);

                        // verify download

                        scope.Log("Verifying download.");

                        active.DownloadStatus.State = CoreDownloadState.Verifying;
                        OnDownloadStateChanged(active);

                        if (active.VerifyDownload())
                        {
                            scope.Log("Verification complete.");
                            active.DownloadStatus.State = CoreDownloadState.Complete;
                            CoreAnalyticRecorder.Instance.RecordDownloadStopped(key);
                        }
                        else
                        {
                            CoreException ex = new CoreException(CoreExceptionTypes.DownloadFailed,
                                "Download verification failed.", Environment.StackTrace);

                            GLog.Error(ex);
                            status.State = CoreDownloadState.Failed;
                            status.Progress = 0;
                            status.Exception = ex;
                            CoreAnalyticRecorder.Instance.RecordDownloadStopped(key, ex);
                        }
                    }

                    // shutdown event handler and move on

                    m_downloads.Remove(active);
                    m_downloader.DownloadProgress -= Downloader_DownloadProgress;
                    m_downloader.DownloadCompleted -= Downloader_DownloadCompleted;
                    m_downloader = null;

                    // Raised after cleanup so listeners see the final state once the manager is
                    // ready for the next download.
                    OnDownloadStateChanged(active);
                    PostTryStartNextDownload();
                }
            }
        }

        #endregion

        #region Queue Helpers

        /// <summary>
        /// Returns the first entry whose status reports active, or null for an empty queue or when
        /// nothing is active.
        /// </summary>
        ICoreDownloadable GetActiveDownload()
        {
            lock (m_stateLock)
                return m_downloads.FirstOrDefault(x => x.DownloadStatus.IsActive);
        }

        /// <summary>
        /// Returns null when the queue is empty; active entries are candidates too, which is how
        /// TryStartNextDownload detects that the top entry is already running.
        /// </summary>
        ICoreDownloadable GetHighestPriorityDownload()
        {
            lock (m_stateLock)
                return m_downloads.OrderByDescending(x => x.Priority).FirstOrDefault();
        }

        #endregion
    }
}
