/*
 * Keeps one shared catalog of application, garage, software and map updates. It fetches them from
 * the remote service when a cache is too old or a caller forces it, and moves each update through
 * its stages. While a fetch is running, the status for that garage or device is marked as
 * retrieving, so callers that arrive then wait on a monitor and read the refreshed cache instead
 * of fetching again. StartUpdate and the download and build manager events all lead into
 * StartNextUpdateStage, which picks the next stage, and TransitionUpdateToStage, which updates the
 * stage details, saves when needed and notifies the WCF service and event subscribers. Canceled,
 * installed and active keys, client app versions, data paths and map updates are saved through
 * Serialize and read back by Deserialize. After that, a one-shot timer, re-armed after every pass,
 * restarts previously active updates and starts auto-start ones.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Build;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.Download;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Update
{
    /// <summary>
    /// Single instance held in s_instance. IGSerializable lets Save and Load write and read it as
    /// the "UpdateManager" element, and IGLoggable lets Load log its restored state.
    /// </summary>
    public sealed class CoreUpdateManager : IGSerializable, IGLoggable
    {
        /// <summary>
        /// Created the first time the type is used. Its constructor subscribes to download and
        /// build manager events, so those events reach this manager from the first access of
        /// Instance onward.
        /// </summary>
        private static readonly CoreUpdateManager s_instance = new CoreUpdateManager();

        /// <summary>
        /// Every update the manager knows, keyed by update Key. Application, garage, software and
        /// map updates share this one dictionary, and the query helpers split them by runtime type.
        /// </summary>
        private readonly ConcurrentDictionary<string, CoreUpdateDto> m_updates;

        /// <summary>
        /// Monitor object that guards stage changes, cache replacement, Deserialize and the garage
        /// retrieval status. A C# lock is reentrant, so a method that holds it can still call
        /// StopUpdate, StartUpdate or DeleteUpdate, which lock it again.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// Used as a set: the key and the value are both the update key. TransitionUpdateToStage
        /// saves whenever an entry is added or removed.
        /// </summary>
        private ConcurrentDictionary<string, string> m_canceledUpdateKeys;

        /// <summary>
        /// Keys of updates that were active at the last save, read from ActiveUpdates. The first
        /// auto-start pass restarts matching map updates that are in Available or Failed and then
        /// clears the set.
        /// </summary>
        private ConcurrentDictionary<string, string> m_restartableUpdateKeys;

        /// <summary>
        /// Maps an update key to the UnitId of the device it was installed on. AddNewDeviceUpdate
        /// marks a re-fetched update with such a key as a reinstall.
        /// </summary>
        private ConcurrentDictionary<string, long> m_installedUpdateKeys;

        /// <summary>
        /// Persisted map updates by UnitId, waiting for GetMapUpdates to fetch their details. An
        /// entry is removed on the first non-cache map query for its unit.
        /// </summary>
        private ConcurrentDictionary<long, CoreMapUpdate> m_mapUpdatesToRestore;

        /// <summary>
        /// Software retrieval state per UnitId. The dictionary object itself is also the monitor
        /// that waiting callers block on.
        /// </summary>
        private readonly ConcurrentDictionary<long, CoreUpdateRetrievalStatus> m_deviceSoftwareUpdateRetrievalStatus;

        /// <summary>
        /// Map retrieval state per UnitId, with its own monitor, so software and map fetches for
        /// the same device do not wait for each other.
        /// </summary>
        private readonly ConcurrentDictionary<long, CoreUpdateRetrievalStatus> m_deviceMapUpdateRetrievalStatus;

        /// <summary>
        /// Apart from the constructor, this field is only reassigned, and always under m_lock. A
        /// new instance marks the start and the end of each garage fetch.
        /// </summary>
        private CoreUpdateRetrievalStatus m_garageContentRetrievalStatus;

        /// <summary>
        /// App name mapped to the highest client version reported, as kept by SetClientAppVersion.
        /// Each auto-start pass checks for an application update for every entry.
        /// </summary>
        private Dictionary<string, string> m_clientAppVersions = new Dictionary<string, string>();

        /// <summary>
        /// Global auto-start switch. It is true by default and changed only by Deserialize.
        /// </summary>
        private bool m_isUpdateAutoStartEnabled;

        /// <summary>
        /// One-shot timer with period Timeout.Infinite; each auto-start pass re-arms it through
        /// Change. It stays null until StartAutoUpdateTimer creates it.
        /// </summary>
        private Timer m_autoStartTimer;

        public static CoreUpdateManager Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Evaluated on every read. Used when no data path was persisted or when SetDataDirectory
        /// gets none.
        /// </summary>
        internal static string DefaultDataPath
        {
            get { return GPath.MakeProgramDataPath(); }
        }

        /// <summary>
        /// Example with CacheOrServer: if the last check was 15 days ago, the server is asked. If
        /// it was 13 days ago, the cache is used, unless nothing is cached and the user asked.
        /// </summary>
        private static TimeSpan ApplicationUpdateTimeThreshold
        {
            get { return TimeSpan.FromDays(14); }
        }

        /// <summary>
        /// Example: if the last garage check was 30 days ago, a CacheOrServer query passes this
        /// threshold and fetches from the server.
        /// </summary>
        private static TimeSpan GarageContentTimeThreshold
        {
            get { return TimeSpan.FromDays(28); }
        }

        /// <summary>
        /// UTC time of the last successful server check for application updates. It starts at
        /// DateTime.MinValue, so the first CacheOrServer check always exceeds the threshold.
        /// </summary>
        public DateTime LastApplicationCheckTime { get; set; }

        /// <summary>
        /// UTC time of the last successful garage fetch. Starting at MinValue has the same effect
        /// as for application checks.
        /// </summary>
        public DateTime LastGarageCheckTime { get; set; }

        /// <summary>
        /// Directory where update data is stored now. SetDataDirectory changes it, and Deserialize
        /// falls back to DefaultDataPath when the saved value is empty.
        /// </summary>
        public string CurrentDataPath { get; set; }

        /// <summary>
        /// Earlier data directories. AllDataPaths drops the ones that no longer exist.
        /// </summary>
        public List<string> PreviousDataPaths { get; set; }

        /// <summary>
        /// Returns the current path first, then the previous ones. Reading it has a side effect:
        /// previous paths whose directory is gone are removed from the record.
        /// </summary>
        public List<string> AllDataPaths
        {
            get
            {
                // Loops over a copy because entries are removed from PreviousDataPaths inside the
                // loop; changing the list being enumerated would throw.
                var deletedPreviousPaths = PreviousDataPaths.ToList();
                foreach (var path in deletedPreviousPaths)
                {
                    if (!Directory.Exists(path))
                    {
                        GLog.Info("Removing record of non-existant update directory: {0}", path);
                        // Instance is this same object, so this changes the list that is read
                        // below.
                        Instance.PreviousDataPaths.Remove(path);
                    }
                }

                var value = new List<string>();
                value.Add(CurrentDataPath);
                value.AddRange(PreviousDataPaths);
                return value;
            }
        }

        public event CoreUpdateStatusChangedEventHandler UpdateStatusChanged;

        /// <summary>
        /// The delegate is copied to a local first, so a subscriber that leaves between the null
        /// check and the call cannot cause a null invocation.
        /// </summary>
        public void OnUpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status)
        {
            var handler = UpdateStatusChanged;
            if (handler != null)
            {
                handler(update, status);
            }
        }

        public event CoreDownloadProgressEventHandler DownloadProgress;

        public void OnDownloadProgress(CoreUpdateDto update, CoreDownloadStatusDto status)
        {
            var handler = DownloadProgress;
            if (handler != null)
            {
                handler(update, status);
            }
        }

        #region Construction

        /// <summary>
        /// Private, so s_instance is the only object. Every retrieval status starts as not
        /// retrieving and auto-start starts enabled; Load can later overwrite the persisted parts.
        /// </summary>
        private CoreUpdateManager()
        {
            m_updates = new ConcurrentDictionary<string, CoreUpdateDto>();
            m_canceledUpdateKeys = new ConcurrentDictionary<string, string>();
            m_restartableUpdateKeys = new ConcurrentDictionary<string, string>();
            m_installedUpdateKeys = new ConcurrentDictionary<string, long>();
            m_mapUpdatesToRestore = new ConcurrentDictionary<long, CoreMapUpdate>();
            m_deviceSoftwareUpdateRetrievalStatus = new ConcurrentDictionary<long, CoreUpdateRetrievalStatus>();
            m_deviceMapUpdateRetrievalStatus = new ConcurrentDictionary<long, CoreUpdateRetrievalStatus>();
            m_garageContentRetrievalStatus = new CoreUpdateRetrievalStatus(false);
            m_isUpdateAutoStartEnabled = true;
            LastApplicationCheckTime = DateTime.MinValue;
            LastGarageCheckTime = DateTime.MinValue;
            CurrentDataPath = DefaultDataPath;
            PreviousDataPaths = new List<string>();

            // Download state changes and build completions drive StartNextUpdateStage, and
            // download progress is passed on to clients.
            CoreDownloadManager.Instance.DownloadStateChanged += DownloadManager_DownloadStateChanged;
            CoreDownloadManager.Instance.DownloadProgress += DownloadManager_DownloadProgress;
            CoreBuildManager.Instance.BuildCompleted += BuildManager_BuildCompleted;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes the persisted state as one element. Map updates come from the not-yet-restored
        /// entries plus live map updates whose MapUpdateType is not Activated, de-duplicated by
        /// Key.
        /// </summary>
        public XElement Serialize(string elementName)
        {
            // It's possible that we try to persist an activated map update, so handle it.
            var mapUpdatesToPersist = new List<CoreMapUpdate>(m_mapUpdatesToRestore.Values);
            mapUpdatesToPersist.AddRange(UpdatesOfType<CoreMapUpdate>().Where(x => x.MapUpdateType != CoreMapUpdateType.Activated));
            mapUpdatesToPersist = mapUpdatesToPersist.DistinctBy(x => x.Key).ToList();

            // Keys that are active at save time become restartable keys when Deserialize reads
            // them back.
            var activeUpdateKeys = m_updates.Values.Where(x => ((ICoreInternalUpdate)x).Status.IsActive).Select(x => x.Key).ToList();

            return new XElement(elementName)
                .AddList("CanceledUpdates", m_canceledUpdateKeys.Keys.ToList())
                .AddDictionary("InstalledUpdates", "Update", "Key", "UnitId", m_installedUpdateKeys.ToDictionary(x => x.Key, x => x.Value))
                .AddList("ActiveUpdates", activeUpdateKeys)
                .AddElement("IsUpdateAutoStartEnabled", m_isUpdateAutoStartEnabled)
                .AddElement("LastApplicationCheckTime", LastApplicationCheckTime)
                .AddElement("LastGarageCheckTime", LastGarageCheckTime)
                .AddElement("CurrentDataPath", CurrentDataPath)
                .AddList("PreviousDataPaths", PreviousDataPaths)
                .AddDictionary("ClientAppVersions", m_clientAppVersions)
                .AddList("MapUpdates", mapUpdatesToPersist)
                ;
        }

        /// <summary>
        /// Replaces the persisted collections as a whole, under m_lock. m_updates is not filled
        /// here; only the map updates waiting for details are. A key listed twice in
        /// CanceledUpdates or ActiveUpdates makes ToDictionary throw.
        /// </summary>
        public void Deserialize(XElement xml)
        {
            lock (m_lock)
            {
                m_canceledUpdateKeys = new ConcurrentDictionary<string, string>(xml.ParseListAnyNS<string>("CanceledUpdates", "").ToDictionary(x => x));
                // Persisted active keys become restartable keys only; nothing is started here.
                m_restartableUpdateKeys = new ConcurrentDictionary<string, string>(xml.ParseListAnyNS<string>("ActiveUpdates", "").ToDictionary(x => x));
                m_installedUpdateKeys = new ConcurrentDictionary<string, long>(xml.ParseDictionaryAnyNS<string, long>("InstalledUpdates", "Update", "Key", "UnitId"));

                // A missing IsUpdateAutoStartEnabled element defaults to true.
                m_isUpdateAutoStartEnabled = xml.ParseElementAnyNS("IsUpdateAutoStartEnabled", true);
                LastApplicationCheckTime = xml.ParseElementAnyNS<DateTime>("LastApplicationCheckTime");
                LastGarageCheckTime = xml.ParseElementAnyNS<DateTime>("LastGarageCheckTime");
                CurrentDataPath = xml.ParseElementAnyNS<string>("CurrentDataPath");
                PreviousDataPaths = xml.ParseListAnyNS<string>("PreviousDataPaths", "");
                m_clientAppVersions = xml.ParseDictionaryAnyNS<string, string>("ClientAppVersions", "", "", "");
                // The persisted map updates are keyed by UnitId, so this holds at most one map
                // update per unit. Of several entries with the same UnitId, the first is kept.
                m_mapUpdatesToRestore = new ConcurrentDictionary<long, CoreMapUpdate>(xml.ParseListAnyNS<CoreMapUpdate>("MapUpdates", "").GroupBy(x => x.UnitId).ToDictionary(g => g.Key, g => g.First()));
                // An empty or missing saved path means the default path.
                if (string.IsNullOrEmpty(CurrentDataPath))
                {
                    CurrentDataPath = DefaultDataPath;
                }
            }
        }

        #endregion

        #region Logging

        /// <summary>
        /// Writes the persisted fields to the log. Load calls it in a verbose scope right after
        /// reading the file.
        /// </summary>
        public void Log(GLogWriter writer)
        {
            writer.Log(m_canceledUpdateKeys, "m_canceledUpdateKeys");
            writer.Log(m_restartableUpdateKeys, "m_restartableUpdateKeys");
            writer.Log(m_installedUpdateKeys, "m_installedUpdateKeys");
            writer.Log(m_mapUpdatesToRestore, "m_mapUpdatesToRestore");
            writer.Log(m_isUpdateAutoStartEnabled, "m_isUpdateAutoStartEnabled");
            writer.Log(LastApplicationCheckTime, "LastApplicationCheckTime");
            writer.Log(LastGarageCheckTime, "LastGarageCheckTime");
            writer.Log(CurrentDataPath, "CurrentDataPath");
            writer.Log(PreviousDataPaths, "PreviousDataPaths");
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Writes the whole state through Serialize to Program.PersistFilePath. Called after
        /// changes to the persisted sets, the data paths and the fetched caches.
        /// </summary>
        internal void Save()
        {
            this.SerializeToFile("UpdateManager", Program.PersistFilePath);
        }

        /// <summary>
        /// Reads the file into Deserialize; the scope then logs the restored values.
        /// </summary>
        internal void Load()
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                this.DeserializeFromFile("UpdateManager", Program.PersistFilePath);
                scope.Log(this, "Update Manager");
            }
        }

        #endregion

        #region Automatic start

        /// <summary>
        /// Does nothing when auto-start is disabled, so the result depends on Load having restored
        /// the flag first. The first firing comes after a random delay of up to an hour, without
        /// the next-hour alignment used for later runs.
        /// </summary>
        internal void StartAutoUpdateTimer()
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                if (!m_isUpdateAutoStartEnabled)
                {
                    scope.Log("Update auto-start is disabled.");
                    return;
                }

                m_autoStartTimer = new Timer(AutoStartTimer_Elapsed, null, GetNextAutoStartInterval(false), Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs one auto-start pass now on a pool thread. The pass ends by re-arming
        /// m_autoStartTimer.
        /// </summary>
        internal void CheckAutoStartAsync()
        {
            ThreadPool.QueueUserWorkItem(state => AutoStartTimer_Elapsed(null));
        }

        #endregion

        #region Fetching Updates

        /// <summary>
        /// Records the caller's version, decides whether the cache is stale, and returns a cached
        /// application update for another version, or null. CacheOnly never reaches the server.
        /// Example with CacheOrServer: a check 3 days ago with an update cached returns the cached
        /// update; a check 20 days ago fetches from the server first.
        /// </summary>
        internal CoreApplicationUpdate GetApplicationUpdate(string currentClientVersion, string appName, CacheBehavior cacheBehavior, bool isUserInitiated)
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                scope.Log(currentClientVersion, "currentClientVersion");
                scope.Log(cacheBehavior, "cacheBehavior");

                if (string.IsNullOrEmpty(currentClientVersion))
                {
                    GLog.Warning("Invalid app version: {0}", currentClientVersion);
                    return null;
                }
                if (string.IsNullOrEmpty(appName))
                {
                    GLog.Warning("Invalid app name: {0}", appName);
                    return null;
                }

                // Saved at once, so the reported version is kept even if the server check below
                // throws.
                SetClientAppVersion(appName, currentClientVersion);
                Save();                

                bool getFromServer = false;
                switch (cacheBehavior)
                {
                    case CacheBehavior.ServerOnly:
                        getFromServer = true;
                        break;

                    case CacheBehavior.CacheOrServer:
                        var timeSinceLastCheck = DateTime.UtcNow.Subtract(LastApplicationCheckTime);
                        scope.Log(timeSinceLastCheck, "Time since last application update server check");
                        if (timeSinceLastCheck >= ApplicationUpdateTimeThreshold)
                        {
                            scope.Log("Threshold exceeded. The server will be checked now.");
                            getFromServer = true;
                        }
                        else if (!this.UpdatesOfType<CoreApplicationUpdate>().Any())
                        {
                            if (isUserInitiated)
                            {
                                scope.Log("No application update is cached.");
                                scope.Log("The server will be checked for a new update.");
                                getFromServer = true;
                            }
                        }

                        break;
                }

                // Server exceptions are not caught here and reach the caller.
                // LastApplicationCheckTime then stays unchanged.
                if (getFromServer)
                {
                    GetApplicationUpdateFromServer(currentClientVersion, appName);
                }

                // Versions are compared as strings. The first cached update whose NewVersionNumber
                // text differs is returned; if every cached update matches the current version,
                // the result is null.
                return this.UpdatesOfType<CoreApplicationUpdate>().FirstOrDefault(x => x.NewVersionNumber != currentClientVersion);
            }
        }

        /// <summary>
        /// Returns the cached garage updates, fetching them first if the caller forces it or they
        /// are 28 days old or more. Fetch failures are not thrown; they are kept in the status that
        /// GetGarageContentRetrievalStatus returns.
        /// </summary>
        internal List<CoreGarageUpdate> GetGarageContent(CacheBehavior cacheBehavior)
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                scope.Log(cacheBehavior, "cacheBehavior");

                if (cacheBehavior == CacheBehavior.CacheOnly)
                {
                    return GarageUpdates();
                }

                var now = DateTime.UtcNow;
                var getFromServer = false;

                // Wait for this retrieval to complete.
                lock (m_lock)
                {
                    // Monitor.Wait releases m_lock while blocked and takes it back before the loop
                    // checks IsRetrieving again. This lets the fetching thread take the lock to
                    // publish its final status.
                    if (m_garageContentRetrievalStatus.IsRetrieving)
                    {
                        scope.Log("Waiting for garage content to be retrieved...");
                        while (m_garageContentRetrievalStatus.IsRetrieving)
                        {
                            Monitor.Wait(m_lock);
                        }
                        scope.Log("Garage content has been retrieved.");
                        return GarageUpdates();
                    }
                }

                if (cacheBehavior == CacheBehavior.ServerOnly)
                {
                    scope.Log("Server check for garage content is being forced.");
                    getFromServer = true;
                }
                else
                {
                    var timeSinceLastUpdate = now.Subtract(LastGarageCheckTime);
                    scope.Log("Time since last check for garage content: {0:0.00000} days", timeSinceLastUpdate.TotalDays);
                    var timeThreshold = GarageContentTimeThreshold;
                    if (timeSinceLastUpdate >= timeThreshold)
                    {
                        scope.Log("It has been more than {0:0.00000} days since we checked the server for garage content.", timeThreshold.TotalDays);
                        getFromServer = true;
                    }
                }

                // Publishes whether this call will fetch, so callers that check after this point
                // wait. PulseAll wakes existing waiters so they check again.
                lock (m_lock)
                {
                    m_garageContentRetrievalStatus = new CoreUpdateRetrievalStatus(getFromServer);
                    Monitor.PulseAll(m_lock);
                }

                // Both exception branches end in a CoreException, so the stored status always
                // holds that type; other errors are wrapped.
                if (getFromServer)
                {
                    CoreException exception = null;
                    try
                    {
                        scope.Log("The server will be checked for new garage content.");
                        GetGarageContentFromServer();
                    }
                    catch (CoreException x)
                    {
                        exception = x;
                    }
                    catch (Exception x)
                    {
                        exception = new CoreException(x);
                    }
                    finally
                    {
                        if (exception != null)
                        {
                            GLog.Warning("Failed to retrieve garage content.");
                            GLog.Warning(exception);
                        }

                        // The final status clears IsRetrieving and records the error, which is
                        // null on success. Waiters woken here return the cache, which a failed
                        // fetch leaves unchanged.
                        lock (m_lock)
                        {
                            m_garageContentRetrievalStatus = new CoreUpdateRetrievalStatus(false, exception);
                            Monitor.PulseAll(m_lock);
                        }
                    }
                }

                return GarageUpdates();
            }
        }

        /// <summary>
        /// Read under m_lock, so the caller gets a new status object built from the current one
        /// instead of the field's own instance.
        /// </summary>
        internal CoreUpdateRetrievalStatus GetGarageContentRetrievalStatus()
        {
            lock (m_lock)
            {
                return new CoreUpdateRetrievalStatus(m_garageContentRetrievalStatus);
            }
        }

        /// <summary>
        /// Runs the software and map retrievals for one device in parallel and joins the results,
        /// software first. Parallel.Invoke wraps failures in an AggregateException, which is logged
        /// here and rethrown.
        /// </summary>
        internal List<CoreDeviceUpdateDto> GetDeviceUpdates(CoreDevice device, CacheBehavior cacheBehavior, bool isUserInitiated)
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                List<CoreSoftwareUpdate> softwareUpdates = new List<CoreSoftwareUpdate>();
                List<CoreMapUpdate> mapUpdates = new List<CoreMapUpdate>();

                try
                {
                    Parallel.Invoke
                    (
                        () => softwareUpdates = GetSoftwareUpdates(device, cacheBehavior),
                        () => mapUpdates = GetMapUpdates(device, cacheBehavior, isUserInitiated)
                    );
                }
                catch
                {
                    GLog.Warning("An error occurred while getting software or map updates.");
                    throw;
                }

                var updates = new List<CoreDeviceUpdateDto>();
                updates.AddRange(softwareUpdates);
                updates.AddRange(mapUpdates);

                return updates;
            }
        }

        /// <summary>
        /// Combines both per-device statuses: it reports retrieving while either fetch runs, and
        /// carries the errors of both.
        /// </summary>
        internal CoreUpdateRetrievalStatus GetDeviceUpdateRetrievalStatus(long unitId)
        {
            using (new GLogScope(GLogLevel.Verbose))
            {
                var softwareStatus = DeviceSoftwareUpdateRetrievalStatus(unitId);
                var mapStatus = DeviceMapUpdateRetrievalStatus(unitId);
                var isRetrieving = softwareStatus.IsRetrieving || mapStatus.IsRetrieving;
                var errors = new List<CoreException>();
                errors.AddRange(softwareStatus.Errors);
                errors.AddRange(mapStatus.Errors);
                return new CoreUpdateRetrievalStatus(isRetrieving, errors);
            }
        }

        /// <summary>
        /// Same wait-or-fetch scheme as for garage content, but per UnitId, using the device's own
        /// SoftwareUpdateCheckInterval and LastSoftwareUpdateCheckTime. A null device gives an
        /// empty list.
        /// </summary>
        internal List<CoreSoftwareUpdate> GetSoftwareUpdates(CoreDevice device, CacheBehavior cacheBehavior)
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                if (device == null)
                {
                    GLog.Warning("Device is null.");
                    return new List<CoreSoftwareUpdate>();
                }

                scope.Log(device.UnitId, "unitId");
                scope.Log(cacheBehavior, "cacheBehavior");

                if (cacheBehavior == CacheBehavior.CacheOnly)
                {
                    return SoftwareUpdatesForDevice(device);
                }

                var unitId = device.UnitId;
                var now = DateTime.UtcNow;
                var getFromServer = false;

                // This check is outside the lock. The loop below checks again under the lock,
                // because the fetch may already have finished.
                if (DeviceSoftwareUpdateRetrievalStatus(unitId).IsRetrieving)
                {
                    scope.Log("Waiting for software updates to be retrieved for device...");
                    // Waits on the dictionary object, which is the monitor the fetching thread
                    // pulses.
                    lock (m_deviceSoftwareUpdateRetrievalStatus)
                    {
                        while (DeviceSoftwareUpdateRetrievalStatus(unitId).IsRetrieving)
                        {
                            Monitor.Wait(m_deviceSoftwareUpdateRetrievalStatus);
                        }

                        scope.Log("Software updates have been retrieved for device.");
                        return SoftwareUpdatesForDevice(device);
                    }
                }

                if (cacheBehavior == CacheBehavior.ServerOnly)
                {
                    scope.Log("Server check for software is being forced.");
                    getFromServer = true;
                }
                else
                {
                    var timeSinceLastUpdate = now.Subtract(device.LastSoftwareUpdateCheckTime);
                    scope.Log("Time since last check for software: {0:0.00000} days", timeSinceLastUpdate.TotalDays);
                    if (timeSinceLastUpdate >= device.SoftwareUpdateCheckInterval)
                    {
                        scope.Log("It has been more than {0:0.00000} days since we checked the server for software.", device.SoftwareUpdateCheckInterval.TotalDays);
                        getFromServer = true;
                    }
                }

                // The status is stored in the concurrent dictionary first; the lock is taken only
                // for PulseAll, to wake threads that are already waiting.
                m_deviceSoftwareUpdateRetrievalStatus[unitId] = new CoreUpdateRetrievalStatus(getFromServer);
                lock (m_deviceSoftwareUpdateRetrievalStatus)
                {
                    Monitor.PulseAll(m_deviceSoftwareUpdateRetrievalStatus);
                }

                if (getFromServer)
                {
                    CoreException exception = null;
                    try
                    {
                        scope.Log("The server will be checked for new software updates.");
                        GetSoftwareUpdatesFromServer(device);
                    }
                    catch (CoreException x)
                    {
                        exception = x;
                    }
                    catch (Exception x)
                    {
                        exception = new CoreException(x);
                    }
                    finally
                    {
                        if (exception != null)
                        {
                            GLog.Warning("Failed to retrieve software updates for {0}.", unitId);
                            GLog.Warning(exception);
                        }

                        // Clears IsRetrieving and keeps any error for
                        // GetDeviceUpdateRetrievalStatus.
                        m_deviceSoftwareUpdateRetrievalStatus[unitId] = new CoreUpdateRetrievalStatus(false, exception);
                        lock (m_deviceSoftwareUpdateRetrievalStatus)
                        {
                            Monitor.PulseAll(m_deviceSoftwareUpdateRetrievalStatus);
                        }
                    }
                }

                return SoftwareUpdatesForDevice(device);
            }
        }

        /// <summary>
        /// Fetches software updates for the device and reports the combined retrieval result to the
        /// WCF service. It then starts a Normal-priority download for each update whose file is not
        /// on disk and that is not already active.
        /// </summary>
        internal void DownloadSoftwareUpdates(CoreDevice device, CacheBehavior behavior)
        {
            if (device == null)
            {
                return;
            }

            var updates = GetSoftwareUpdates(device, behavior);
            CoreUpdateRetrievalStatus status = GetDeviceUpdateRetrievalStatus(device.UnitId);
            // The errors include those of the map retrieval for this unit, because the combined
            // status is used.
            CoreWcfService.Instance.OnDeviceUpdateRetrievalFinished(device.UnitId, status.Errors.ToList());

            if (updates == null || !updates.Any())
            {
                GLog.Debug("No software for device {0}.", device.UnitId);
                return;
            }

            foreach (CoreSoftwareUpdate update in updates)
            {
                CoreFile file = update.SoftwareFile;
                if (file == null)
                {
                    GLog.Warning("Software update {0} has a null core file. Skipping...", update.Key);
                    continue;
                }

                // The expected file is LocalFileName inside the update's own directory; if it
                // exists, the update counts as already downloaded.
                var path = update.GetUpdateDirectory();
                var finalDownloadPath = Path.Combine(path, file.LocalFileName);

                var iupdate = update as ICoreInternalUpdate;
                // Skipping active updates matters because StartUpdate asserts that the update is
                // not active.
                if (File.Exists(finalDownloadPath) || (iupdate.Status != null && iupdate.Status.IsActive))
                {
                    GLog.Debug("Software update {0} already exists or is currently being downloaded. Skipping...", update.Key);
                    continue;
                }

                GLog.Debug("Software does not exist on disk. Starting download.");
                
                CoreUpdateOptionsDto options = new CoreUpdateOptionsDto { Priority = CoreUpdatePriority.Normal };
                StartUpdate(update.Key, options);
            }
        }

        /// <summary>
        /// Chooses between a server fetch, restoring a persisted map update, or the cache, then
        /// returns the cached map updates for the device. Fetch and restore errors are logged and
        /// stored in the map retrieval status instead of being thrown.
        /// </summary>
        internal List<CoreMapUpdate> GetMapUpdates(CoreDevice device, CacheBehavior cacheBehavior, bool isUserInitiated)
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                if (device == null)
                {
                    GLog.Warning("Device is null.");
                    return new List<CoreMapUpdate>();
                }

                scope.Log(device.UnitId, "unitId");
                scope.Log(cacheBehavior, "cacheBehavior");

                if (cacheBehavior == CacheBehavior.CacheOnly)
                {
                    return MapUpdatesForDevice(device);
                }

                var unitId = device.UnitId;
                var now = DateTime.UtcNow;
                var getFromServer = false;
                var mapUpdatesToRestore = new List<CoreMapUpdate>();

                var isDeviceMapUpdateRetrieving = DeviceMapUpdateRetrievalStatus(unitId).IsRetrieving;
                if (isDeviceMapUpdateRetrieving)
                {
                    scope.Log("Waiting for map updates to be retrieved for device...");
                    lock (m_deviceMapUpdateRetrievalStatus)
                    {
                        while (DeviceMapUpdateRetrievalStatus(unitId).IsRetrieving)
                        {
                            Monitor.Wait(m_deviceMapUpdateRetrievalStatus);
                        }
                    }

                    scope.Log("Map updates have been retrieved for device.");
                    return MapUpdatesForDevice(device);
                }

                // Checks run in this order: a forced request, the server-set auto-check flag, the
                // disable-until time, then the interval. Example: interval 7 days, last check 8
                // days ago, auto-checks enabled and no disable time in the future gives a fetch.
                if (cacheBehavior == CacheBehavior.ServerOnly)
                {
                    scope.Log("Server check for maps is being forced.");
                    getFromServer = true;
                }
                else if (!device.IsMapUpdateAutoCheckEnabled)
                {
                    scope.Log("Map update autochecks have been disabled by the server for this device.");
                }
                else if (now < device.DisableMapUpdateChecksUntil)
                {
                    scope.Log("Map update auto checks are disabled for this device until {0}.", device.DisableMapUpdateChecksUntil);
                }
                else
                {
                    var timeSinceLastUpdate = now.Subtract(device.LastMapUpdateCheckTime);
                    scope.Log("Time since last check for maps: {0:0.00000} days", timeSinceLastUpdate.TotalDays);
                    if (timeSinceLastUpdate >= device.MapUpdateCheckInterval)
                    {
                        scope.Log("It has been more than {0:0.00000} days since we checked the server for maps.", device.MapUpdateCheckInterval.TotalDays);
                        getFromServer = true;
                    }
                }

                // A persisted map update is restored only when the server is not queried; a fresh
                // server list takes its place.
                if (!getFromServer && m_mapUpdatesToRestore.ContainsKey(device.UnitId))
                {
                    mapUpdatesToRestore.Add(m_mapUpdatesToRestore[device.UnitId]);
                }
                CoreMapUpdate map;
                // Removed in every case, so each persisted entry is used at most once, whether it
                // is restored, dropped for a fetch, or fails to restore.
                m_mapUpdatesToRestore.TryRemove(device.UnitId, out map);

                // Marked as retrieving only when there is something to fetch or restore. Otherwise
                // an idle status is stored and waiters are woken.
                m_deviceMapUpdateRetrievalStatus[unitId] = new CoreUpdateRetrievalStatus(getFromServer || mapUpdatesToRestore.Any());
                lock (m_deviceMapUpdateRetrievalStatus)
                {
                    Monitor.PulseAll(m_deviceMapUpdateRetrievalStatus);
                }

                CoreException exception = null;
                try
                {
                    if (getFromServer)
                    {
                        scope.Log("The server will be checked for new map updates.");
                        GetMapUpdatesFromServer(device, isUserInitiated);
                    }
                    else if (mapUpdatesToRestore.Any())
                    {
                        scope.Log("Restoring details of persisted map updates.");
                        RestoreAllMapUpdateDetailsFromServer(mapUpdatesToRestore);
                    }
                }
                catch (CoreException x)
                {
                    exception = x;
                }
                catch (Exception x)
                {
                    exception = new CoreException(x);
                }
                finally
                {
                    if (exception != null)
                    {
                        GLog.Warning("Failed to retrieve map updates for {0}.", unitId);
                        GLog.Warning(exception);
                    }

                    // Only a status that was set to retrieving above is reset here.
                    if (DeviceMapUpdateRetrievalStatus(unitId).IsRetrieving)
                    {
                        m_deviceMapUpdateRetrievalStatus[unitId] = new CoreUpdateRetrievalStatus(false, exception);
                        lock (m_deviceMapUpdateRetrievalStatus)
                        {
                            Monitor.PulseAll(m_deviceMapUpdateRetrievalStatus);
                        }
                    }
                }

                return MapUpdatesForDevice(device);
            }
        }

        /// <summary>
        /// ConcurrentDictionary.Values is a point-in-time copy, so the returned list does not
        /// follow later additions or removals.
        /// </summary>
        internal List<CoreUpdateDto> GetAllKnownUpdates()
        {
            return m_updates.Values.ToList();
        }

        #endregion

        #region Controlling Updates

        internal CoreUpdateDto GetUpdate(string updateKey)
        {
            return GetInternalUpdate(updateKey);
        }

        /// <summary>
        /// Unlike GetUpdate, asserts that the key exists and returns the update's ToDto form.
        /// </summary>
        internal CoreUpdateDto GetUpdateDto(string updateKey)
        {
            using (new GLogScope(GLogLevel.Verbose))
            {
                var update = GetInternalUpdate(updateKey) as ICoreInternalUpdate;
                GAssert.IsNotNull(() => update, "No update exists for key: {0}", updateKey);
                return update.ToDto();
            }
        }

        /// <summary>
        /// Sets the options and passes the update to StartNextUpdateStage on a task; from
        /// Available, Failed, Complete or Canceled this leads into Downloading. The update must
        /// exist and must not be active. StartNextUpdateStage takes m_lock, so the task proceeds
        /// only after this method releases it.
        /// </summary>
        internal void StartUpdate(string updateKey, CoreUpdateOptionsDto options)
        {
            lock (m_lock)
            {
                using (var scope = new GLogScope(GLogLevel.Verbose))
                {
                    var update = GetInternalUpdate(updateKey);
                    GAssert.IsNotNull(() => update, "No update exists for key: {0}", updateKey);

                    var iupdate = update as ICoreInternalUpdate;
                    GAssert.IsFalse(() => iupdate.Status.IsActive, "Update {0} is already active", updateKey);

                    iupdate.SetOptions(options);

                    scope.Log("Starting update with priority: {0}", options.Priority);
                    scope.Log("Data storage path is: {0}", CurrentDataPath);

                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            StartNextUpdateStage(update);
                        }
                        catch (AggregateException exception)
                        {
                            GLog.Warning("Failed to start next update stage: {0}", exception.InnerException);
                            TransitionUpdateToStage(update, CoreUpdateStage.Failed);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Only updates in Downloading or Building can be stopped: the matching manager is asked to
        /// cancel, then the update returns to Available unless transitionToAvailable is false. Any
        /// other stage, or an unknown key, returns false.
        /// </summary>
        internal bool StopUpdate(string updateKey, bool transitionToAvailable = true)
        {
            lock (m_lock)
            {
                using (var scope = new GLogScope(GLogLevel.Verbose))
                {
                    var update = GetInternalUpdate(updateKey);
                    if (update == null)
                    {
                        var msg = string.Format("No update exists for key: {0}", updateKey);
                        GLog.Error(msg);
                        return false;
                    }

                    scope.Log("Stopping update: {0}", updateKey);

                    var stage = ((ICoreInternalUpdate)update).Status.Stage;
                    switch (stage)
                    {
                        case CoreUpdateStage.Downloading:
                            CoreDownloadManager.Instance.CancelDownload((ICoreDownloadable)update);
                            break;
                        case CoreUpdateStage.Building:
                            CoreBuildManager.Instance.CancelBuild((ICoreBuildable)update);
                            break;

                        default:
                            scope.Log("Cannot stop an update in stage {0}.", stage);
                            return false;
                    }

                    if (transitionToAvailable)
                    {
                        TransitionUpdateToStage(update, CoreUpdateStage.Available);
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Stops the work without moving to Available, then marks the update Canceled. Returns
        /// false when the update is neither downloading nor building.
        /// </summary>
        internal bool CancelUpdate(string updateKey)
        {
            lock (m_lock)
            {
                using (var scope = new GLogScope(GLogLevel.Verbose))
                {
                    var update = GetInternalUpdate(updateKey);
                    if (update == null)
                    {
                        var msg = string.Format("No update exists for key: {0}", updateKey);
                        GLog.Error(msg);
                        return false;
                    }

                    if (!StopUpdate(updateKey, transitionToAvailable: false))
                    {
                        return false;
                    }

                    TransitionUpdateToStage(update, CoreUpdateStage.Canceled);

                    return true;
                }
            }
        }

        /// <summary>
        /// Stops any running work, removes the update from m_updates and moves it to Deleted. The
        /// result of the stop is ignored, so an update in any stage can be deleted.
        /// </summary>
        internal bool DeleteUpdate(string updateKey, bool notifyListeners = true)
        {
            lock (m_lock)
            {
                using (new GLogScope(GLogLevel.Verbose))
                {
                    var update = GetInternalUpdate(updateKey);
                    if (update == null)
                    {
                        var msg = string.Format("No update exists for key: {0}", updateKey);
                        GLog.Error(msg);
                        return false;
                    }

                    StopUpdate(updateKey, transitionToAvailable: false);

                    CoreUpdateDto removed;
                    m_updates.TryRemove(updateKey, out removed);
                    // Runs after the removal, so listeners told about Deleted can no longer find
                    // the key through GetUpdate.
                    TransitionUpdateToStage(update, CoreUpdateStage.Deleted, notifyListeners);
                    return true;
                }
            }
        }

        /// <summary>
        /// Looks up the map update and its device and returns the unlocks the remote service gives
        /// for the chosen part number. Failures are logged and rethrown.
        /// </summary>
        internal List<CoreUnlockDto> ActivateMapUpdate(string updateKey, string partNumber)
        {
            lock (m_lock)
            {
                using (var scope = new GLogScope(GLogLevel.Verbose))
                {
                    var update = GetInternalUpdate(updateKey) as CoreMapUpdate;
                    GAssert.IsNotNull(() => update, "No update exists for key: {0}", updateKey);

                    try
                    {
                        scope.Log("Activating map update: {0}", updateKey);

                        var device = CoreDeviceManager.Instance.GetDevice(update.UnitId);
                        return CoreRemoteService.Instance.ActivateMapUpdate(device, update, partNumber);
                    }
                    catch
                    {
                        GLog.Error("ActivateMapUpdate failed");
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Records an install: the key is mapped to the device's UnitId, the update is flagged as a
        /// reinstall, and the device manager is told the new installed map or software. The
        /// installed key is written to the file at the next Save.
        /// </summary>
        internal void CompleteDeviceUpdate(string updateKey)
        {
            lock (m_lock)
            {
                using (new GLogScope(GLogLevel.Verbose))
                {
                    var update = GetInternalUpdate(updateKey) as CoreDeviceUpdateDto;
                    GAssert.IsNotNull(() => update, "No update exists for key: {0}, or it's not a device update", updateKey);

                    m_installedUpdateKeys[updateKey] = update.UnitId;
                    update.IsReinstall = true;

                    switch (update.Type)
                    {
                        case CoreUpdateType.Map:
                            CoreMapUpdate map = update as CoreMapUpdate;
                            // Runs for any install location other than exactly Computer, for
                            // example Unit, or Unit together with Computer.
                            if (map.MapOptions.InstallLocations != CoreInstallLocations.Computer)
                            {
                                // The map being replaced is the recommended content's
                                // PartNumberToReplace; the new one is the part number the user
                                // selected.
                                CoreDeviceManager.Instance.SetDeviceInstalledMap(map.UnitId, map.RecommendedContent.PartNumberToReplace, map.MapOptions.SelectedContentPartNumber);

                                // Update which content is recommended. If the user did a takeover this
                                // may be different than it was originally.
                                var selectedPartNumber = map.MapOptions.SelectedContentPartNumber;
                                // Example: with content A (recommended before) and B, selecting B
                                // leaves only B recommended.
                                map.AvailableContent.ForEach(x => x.IsRecommended = (x.PartNumber == selectedPartNumber));
                            }
                            break;

                        case CoreUpdateType.Software:
                            CoreSoftwareUpdate sw = update as CoreSoftwareUpdate;
                            CoreDeviceManager.Instance.SetDeviceInstalledSoftware(sw.UnitId, sw.PartNumber, sw.Version);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Forgets which updates were installed on a unit, so updates fetched again for it are no
        /// longer marked as reinstalls. Saved right away, outside the lock.
        /// </summary>
        internal void ClearInstalledUpdatesForDevice(long unitId)
        {
            lock (m_lock)
            {
                using (new GLogScope(GLogLevel.Verbose))
                {
                    m_installedUpdateKeys.RemoveWhere(x => x.Value == unitId);
                }
            }

            Save();
        }

        #endregion

        #region Data Storage

        /// <summary>
        /// Moves update storage to path, or to the default when path is null or empty.
        /// String.Equals is ordinal and case-sensitive, so the same folder written with different
        /// casing counts as a new path. Active updates are stopped, the path is switched and saved,
        /// then the same updates are restarted.
        /// </summary>
        public void SetDataDirectory(string path = null)
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                if (string.IsNullOrEmpty(path))
                {
                    path = DefaultDataPath;
                }

                if (path.Equals(CurrentDataPath))
                {
                    return;
                }

                GDirectory.EnsureExists(PathType.File, path);

                // Collected before stopping, because StopUpdate returns these updates to Available
                // and they would no longer show as active.
                var activeUpdates = Instance.GetAllKnownUpdates().Cast<ICoreInternalUpdate>().Where(x => x.Status.IsActive).ToList();

                scope.Log("Stopping active updates.");
                foreach (var update in activeUpdates)
                {
                    StopUpdate(update.Key, true);
                }

                // Example: current A and no previous paths; setting B gives previous [A]. Setting
                // A again gives [A, B], and the removal below leaves [B].
                PreviousDataPaths.Add(CurrentDataPath);
                CurrentDataPath = path;

                // If the user switches back to a path used before,
                // make sure it is not also listed in previous paths
                PreviousDataPaths.Remove(path);

                Save();

                scope.Log("Restarting updates that were previously active");
                foreach (var update in activeUpdates)
                {
                    // Reuses the options set by the earlier StartUpdate, so priority and map
                    // choices are kept.
                    StartUpdate(update.Key, update.Options);
                }
            }
        }

        /// <summary>
        /// Keeps the highest version per app name. The first value for a name is stored without
        /// parsing; later values are compared as System.Version. Example: with "2.1" stored, a
        /// reported "2.10" is newer and replaces it, while "2.0" leaves "2.1". A value Version
        /// cannot parse, such as "abc", is logged and ignored.
        /// </summary>
        internal void SetClientAppVersion(string appName, string version)
        {
            try
            {
                if (!m_clientAppVersions.ContainsKey(appName))
                {
                    m_clientAppVersions.Add(appName, version);
                }
                else
                {
                    var currentVersion = new Version(m_clientAppVersions[appName]);
                    var newVersion = new Version(version);
                    // Only store this version if it is newer than the version we already have
                    if (newVersion > currentVersion)
                    {
                        // Stored as the parsed Version's ToString, the normalized form of the
                        // text.
                        m_clientAppVersions[appName] = newVersion.ToString();
                    }
                }
            } 
            catch (Exception ex)
            {
                GLog.Warning("Error parsing app version. appName: {0}, version {1}", appName, version);
                GLog.Warning(ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// One auto-start pass, run by the timer or by CheckAutoStartAsync. It gathers application
        /// updates and device map updates in Available or Failed that should start, removes
        /// duplicate keys, and starts each with Auto priority. It ends by re-arming the timer to
        /// fire between the next full hour and one hour after it.
        /// </summary>
        private void AutoStartTimer_Elapsed(object state)
        {
            // If a gate fails, nothing is fetched and the timer is just moved on.
            if (!CanAutoStartUpdates())
            {
                if (m_autoStartTimer != null)
                {
                    m_autoStartTimer.Change(GetNextAutoStartInterval(true), Timeout.Infinite);
                }
                return;
            }

            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                try
                {
                    var updatesInStage = new List<CoreUpdateDto>();

                    foreach (var kvp in m_clientAppVersions)
                    {
                        // CacheOrServer with isUserInitiated false asks the server only when the
                        // last application check is 14 or more days old. Each call also records
                        // the version again and saves.
                        var update = GetApplicationUpdate(kvp.Value, kvp.Key, CacheBehavior.CacheOrServer, false);
                        var iupdate = update as ICoreInternalUpdate;
                        if (update != null && iupdate.ShouldAutoStart)
                        {
                            if (iupdate.Status.Stage == CoreUpdateStage.Available ||
                                iupdate.Status.Stage == CoreUpdateStage.Failed)
                            {
                                scope.Log("Found auto-starting update app update for {0}: {1}, Stage={2}", kvp.Key, update.Key, iupdate.Status.Stage);
                                updatesInStage.Add(update);
                            }
                        }
                    }

                    var devices = CoreDeviceManager.Instance.GetAllDevices(false);
                    foreach (var device in devices)
                    {
                        scope.Log("Getting new updates for device: {0}", device.UnitId);
                        List<CoreMapUpdate> updates;
                        // A failure for one device is logged and skipped, so the other devices are
                        // still checked.
                        try
                        {
                            updates = GetMapUpdates(device, CacheBehavior.CacheOrServer, isUserInitiated: false);
                        }
                        catch (Exception exception)
                        {
                            GLog.Warning("Unable to get updates for {0}", device.UnitId);
                            GLog.Warning(exception);
                            continue;
                        }

                        foreach (var update in updates)
                        {
                            if (update.Status.Stage == CoreUpdateStage.Available ||
                                update.Status.Stage == CoreUpdateStage.Failed)
                            {
                                // If the update was previously active,
                                // but something prevented it from restarting,
                                // go ahead and start it up again.
                                if (m_restartableUpdateKeys.ContainsKey(update.Key))
                                {
                                    scope.Log("Found restartable update: {0}, Stage={1}", update.Key, update.Status.Stage);
                                    updatesInStage.Add(update);
                                }

                                // A map update can also start automatically when both the device
                                // and the update allow it. It may then be added twice, once here
                                // and once as restartable.
                                if (device.IsUpdateAutoStartEnabled && ((ICoreInternalUpdate)update).ShouldAutoStart)
                                {
                                    scope.Log("Found auto-starting update: {0}, Stage={1}", update.Key, update.Status.Stage);
                                    updatesInStage.Add(update);
                                }
                            }
                        }
                    }

                    // Restartable keys serve only the first pass after Load.
                    m_restartableUpdateKeys.Clear();

                    // Removes the duplicates added when an update is both restartable and
                    // auto-starting.
                    updatesInStage = updatesInStage.DistinctBy(x => x.Key).ToList();
                    scope.Log("Auto-starting updates: {0}", updatesInStage.StringJoin(x => x.Key));
                    foreach (var update in updatesInStage)
                    {
                        var mapUpdate = update as CoreMapUpdate;
                        // SupportedInstallLocations is treated as flags: any value that includes
                        // Unit installs on the unit, using the recommended content or else the
                        // first available one. If nothing is recommended and AvailableContent is
                        // empty, First throws; the outer catch logs it and the pass ends.
                        if (mapUpdate != null && mapUpdate.SupportedInstallLocations.HasFlag(CoreInstallLocations.Unit))
                        {
                            var content = mapUpdate.RecommendedContent ?? mapUpdate.AvailableContent.First();
                            var options = new CoreMapUpdateOptionsDto() { Priority = CoreUpdatePriority.Auto, InstallLocations = CoreInstallLocations.Unit, SelectedContentPartNumber = content.PartNumber };
                            StartUpdate(update.Key, options);
                        }
                        else
                        {
                            var options = new CoreUpdateOptionsDto() { Priority = CoreUpdatePriority.Auto };
                            StartUpdate(update.Key, options);
                        }
                    }
                }
                catch (Exception exception)
                {
                    GLog.Warning("AutoStartTimer_Elapsed failed");
                    GLog.Warning(exception);
                }
                finally
                {
                    // Re-armed for the next hour-aligned window, even after an exception.
                    m_autoStartTimer.Change(GetNextAutoStartInterval(true), Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Checks three gates in order: the global switch, the download manager not being in
        /// foreground mode, and a detected internet connection.
        /// </summary>
        private bool CanAutoStartUpdates()
        {
            if (!m_isUpdateAutoStartEnabled)
            {
                GLog.Info("Update auto-start is globally disabled.");
                return false;
            }

            if (CoreDownloadManager.Instance.DownloadMode == CoreDownloadMode.Foreground)
            {
                GLog.Info("Update auto-start is disabled while in foreground mode.");
                return false;
            }

            if (!GInternet.IsConnected)
            {
                GLog.Info("No internet connection detected.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Milliseconds until the next firing: a random offset from GRandom.Next(0, 3600000), plus,
        /// when startAtNextHour is true, the time left until the next full local hour. Example: at
        /// 14:20:00 with an offset of 900,000, the result is 2,400,000 + 900,000 = 3,300,000 ms,
        /// firing at 15:15.
        /// </summary>
        private int GetNextAutoStartInterval(bool startAtNextHour)
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                scope.Log(startAtNextHour, "startAtNextHour");
                var interval = 0;

                if (startAtNextHour)
                {
                    var now = DateTime.Now;
                    // Truncates to the start of the current hour and adds one hour. AddHours
                    // carries into the next day, so 23:40 gives 00:00 of the following day.
                    var nextHour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(1);
                    var timeToNextUnit = nextHour.Subtract(now);
                    scope.Log("timeToNextUnit = {0}", timeToNextUnit);
                    interval += (int)timeToNextUnit.TotalMilliseconds;
                }

                var randomization = GRandom.Next(0, 3600000);
                interval += randomization;

                scope.Log("random = {0}", TimeSpan.FromMilliseconds(randomization));
                scope.Log("interval = {0}", TimeSpan.FromMilliseconds(interval));

                return interval;
            }
        }

        /// <summary>
        /// The download object is the update itself and is cast back here. The work runs on a pool
        /// thread so the event returns at once. Clients hear about every state change, and only
        /// Failed or Complete downloads advance the stage.
        /// </summary>
        private void DownloadManager_DownloadStateChanged(object sender, DownloadStatusEventArgs e)
        {
            var update = (CoreUpdateDto)e.Download;
            var downloadStatus = e.Status;

            ThreadPool.QueueUserWorkItem(state =>
            {
                CoreWcfService.Instance.OnUpdateStatusChanged((ICoreInternalUpdate)update);

                var failed = (downloadStatus.State == CoreDownloadState.Failed);
                var downloaded = (downloadStatus.State == CoreDownloadState.Complete);
                if (failed || downloaded)
                {
                    StartNextUpdateStage(update);
                }
            });
        }

        /// <summary>
        /// Runs synchronously on the thread that raised the event. It passes progress to the WCF
        /// service and then to DownloadProgress subscribers, and does not change the stage.
        /// </summary>
        private void DownloadManager_DownloadProgress(object sender, DownloadStatusEventArgs e)
        {
            var update = (CoreUpdateDto)e.Download;
            var downloadStatus = e.Status;

            CoreWcfService.Instance.OnDownloadProgress((ICoreInternalUpdate)update, downloadStatus);

            var download = DownloadProgress;
            if (download != null)
            {
                download(update, downloadStatus);
            }
        }

        /// <summary>
        /// A completion for an update that is no longer in Building is ignored, such as one that
        /// StopUpdate has moved to Available or Canceled. Otherwise the next stage is chosen on a
        /// pool thread.
        /// </summary>
        private void BuildManager_BuildCompleted(object sender, BuildCompletedEventArgs e)
        {
            var update = (CoreUpdateDto)e.Build;
            if (((ICoreInternalUpdate)update).Status.Stage != CoreUpdateStage.Building)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(state => StartNextUpdateStage(update));
        }

        /// <summary>
        /// Picks and enters the next stage under m_lock. Available, Failed, Complete and Canceled
        /// start a download. A finished download leads to Failed, Building or Complete, and a
        /// finished build to Failed or Complete. An unfinished download or build is queued again.
        /// Deleted updates stay where they are, and any other stage throws InvalidDataException.
        /// </summary>
        private void StartNextUpdateStage(CoreUpdateDto update)
        {
            lock (m_lock)
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                var stage = ((ICoreInternalUpdate)update).Status.Stage;
                switch (stage)
                {
                    case CoreUpdateStage.Available:
                    case CoreUpdateStage.Failed:
                    case CoreUpdateStage.Complete:
                    case CoreUpdateStage.Canceled:
                        // The transition first gives StageStatus a download status, a new one
                        // unless one already exists, before the download manager gets the update.
                        TransitionUpdateToStage(update, CoreUpdateStage.Downloading);
                        CoreDownloadManager.Instance.QueueDownload((ICoreDownloadable)update);
                        break;

                    case CoreUpdateStage.Downloading:
                        var downloadable = (ICoreDownloadable)update;
                        var downloadState = downloadable.DownloadStatus.State;
                        switch (downloadState)
                        {
                            case CoreDownloadState.Failed:
                                GLog.Warning("Update download failed: {0}", update.Key);
                                TransitionUpdateToStage(update, CoreUpdateStage.Failed);
                                break;

                            case CoreDownloadState.Complete:
                                // Only a buildable update whose ShouldBuild is true goes through
                                // Building; every other update is Complete right after its
                                // download.
                                if (typeof(ICoreBuildable).IsAssignableFrom(update.GetType()) && ((ICoreBuildable)update).ShouldBuild)
                                {
                                    TransitionUpdateToStage(update, CoreUpdateStage.Building);
                                    CoreBuildManager.Instance.QueueBuild((ICoreBuildable)update);
                                }
                                else
                                {
                                    TransitionUpdateToStage(update, CoreUpdateStage.Complete);
                                }
                                break;

                            case CoreDownloadState.Downloading:
                            default:
                                // If the download is found still running, or in any other state,
                                // it is queued again.
                                CoreDownloadManager.Instance.QueueDownload(downloadable);
                                break;
                        }
                        break;

                    case CoreUpdateStage.Building:
                        var buildable = (ICoreBuildable)update;
                        var buildState = buildable.BuildStatus.State;
                        switch (buildState)
                        {
                            case CoreBuildState.Failed:
                                GLog.Warning("Update build failed: {0}", update.Key);
                                TransitionUpdateToStage(update, CoreUpdateStage.Failed);
                                break;

                            case CoreBuildState.Complete:
                                TransitionUpdateToStage(update, CoreUpdateStage.Complete);
                                break;

                            case CoreBuildState.Building:
                            default:
                                CoreBuildManager.Instance.QueueBuild(buildable);
                                break;
                        }
                        break;

                    case CoreUpdateStage.Deleted:
                        GLog.Info("Unable to start next stage. Current stage: Deleted");
                        break;

                    default:
                        throw new InvalidDataException("Invalid CoreUpdateStage");
                }
            }
        }

        /// <summary>
        /// Returns null and logs a warning for an unknown key. A null key makes
        /// ConcurrentDictionary.TryGetValue throw ArgumentNullException.
        /// </summary>
        private CoreUpdateDto GetInternalUpdate(string updateKey)
        {
            CoreUpdateDto update = null;
            m_updates.TryGetValue(updateKey, out update);
            if (update == null)
            {
                GLog.Warning("UpdateManager has no update with the key {0}", updateKey);
            }
            return update;
        }

        /// <summary>
        /// Moves an update to stage by changing its status object in place. It sets StageStatus to
        /// fit the new stage, updates the canceled set, and saves when that set or IsActive
        /// changed. Then it sets Stage and, unless notifyListeners is false, tells the WCF service
        /// and UpdateStatusChanged subscribers.
        /// </summary>
        private void TransitionUpdateToStage(CoreUpdateDto update, CoreUpdateStage stage, bool notifyListeners = true)
        {
            var status = ((ICoreInternalUpdate)update).Status;
            if(status.Stage != stage)
            {
                GLog.Info("Transitioning update {0} from {1} stage to {2} stage", update.Key, status.Stage, stage);
            }
            var needsSave = false;
            // Read before StageStatus changes, so a change in IsActive can be detected; saving on
            // that change keeps the saved ActiveUpdates list current.
            var isOldUpdateActive = status.IsActive;
            lock (m_lock)
            {
                switch (stage)
                {
                    case CoreUpdateStage.Available:
                    case CoreUpdateStage.Complete:
                    case CoreUpdateStage.Deleted:
                    default:
                        status.StageStatus = null;
                        break;

                    case CoreUpdateStage.Downloading:
                        // An existing download status is kept, so entering Downloading again keeps
                        // the earlier progress data.
                        if (!(status.StageStatus is CoreDownloadStatusDto))
                        {
                            status.StageStatus = new CoreDownloadStatusDto();
                        }
                        break;

                    case CoreUpdateStage.Building:
                        if (!(status.StageStatus is CoreBuildStatusDto))
                        {
                            status.StageStatus = new CoreBuildStatusDto();
                        }
                        break;

                    case CoreUpdateStage.Failed:
                        if (!(status.StageStatus is CoreFailedStatusDto))
                        {
                            // Stage still holds the old value here, because it is assigned only
                            // later. FailedStage is therefore the stage that failed, and the
                            // exception from its stage status, if any, is carried over.
                            status.StageStatus = new CoreFailedStatusDto
                            {
                                FailedStage = status.Stage,
                                Exception = status.StageStatus == null ? null : status.StageStatus.Exception
                            };
                        }
                        break;
                }
            }

            // Cancelled keys are persisted so that AddNewDeviceUpdate can put a refreshed copy of
            // the same update straight back into Cancelled. Any other stage but Deleted (a
            // retrieval deletes the old copy first) takes the key out of that set again.
            if (stage == CoreUpdateStage.Canceled)
            {
                if (m_canceledUpdateKeys.TryAdd(update.Key, update.Key))
                {
                    needsSave = true;
                }
            }
            else if (stage != CoreUpdateStage.Deleted)
            {
                string dummy;
                if (m_canceledUpdateKeys.TryRemove(update.Key, out dummy))
                {
                    needsSave = true;
                }
            }

            // Only changes to the canceled set or to the active state write the file; other
            // transitions do not save.
            if (needsSave || isOldUpdateActive != status.IsActive)
            {
                Save();
            }

            // Assigned after the stage status and the persisted sets are updated, so the listeners
            // below see the new stage.
            status.Stage = stage;

            if (notifyListeners)
            {
                CoreWcfService.Instance.OnUpdateStatusChanged((ICoreInternalUpdate)update);

                var args = this.UpdateStatusChanged;
                if (args != null)
                {
                    ICoreInternalUpdate iupdate = (ICoreInternalUpdate)update;
                    args(update, iupdate.Status);
                }
            }
        }

        #endregion

        #region Update Management Helper Methods

        /// <summary>
        /// Asks the server for an update to appName at currentVersion; failures are logged and
        /// rethrown. On success the check time is stamped. A returned update with a new key
        /// replaces every cached application update, while null or an already known key leaves the
        /// cache as it is.
        /// </summary>
        private void GetApplicationUpdateFromServer(string currentVersion, string appName)
        {
            using (new GLogScope(GLogLevel.Debug))
            {
                CoreApplicationUpdate appUpdate = null;
                try
                {
                    appUpdate = CoreRemoteService.Instance.GetApplicationUpdate(currentVersion, appName);
                }
                catch
                {
                    GLog.Error("GetApplicationUpdate failed");
                    throw;
                }

                lock (m_lock)
                {
                    LastApplicationCheckTime = DateTime.UtcNow;

                    if (appUpdate != null && !m_updates.ContainsKey(appUpdate.Key))
                    {
                        // Remove our old cache of app updates
                        DeleteUpdatesOfType<CoreApplicationUpdate>();

                        // Stored directly, without a stage transition, so its status is whatever
                        // the returned object holds.
                        m_updates[appUpdate.Key] = appUpdate;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches all garage content and replaces the cached garage updates with it; an empty
        /// result clears them. The check time is stamped only after a successful call.
        /// </summary>
        private void GetGarageContentFromServer()
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                var garageContent = new List<CoreGarageUpdate>();
                try
                {
                    garageContent.AddRange(CoreRemoteService.Instance.GetGarageContent());
                }
                catch
                {
                    GLog.Error("GetGarageContent failed");
                    throw;
                }

                lock (m_lock)
                {
                    LastGarageCheckTime = DateTime.UtcNow;
                    DeleteUpdatesOfType<CoreGarageUpdate>();
                    // Added directly to m_updates, with no stage transition or notification.
                    garageContent.ForEach(x => { m_updates[x.Key] = x; });
                }
            }
        }

        /// <summary>
        /// Fetches the device's software updates and passes each one through AddNewDeviceUpdate,
        /// which keeps an active cached copy with the same key. Cached updates whose part numbers
        /// the server no longer returns stay in the cache.
        /// </summary>
        private void GetSoftwareUpdatesFromServer(CoreDevice device)
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                var updates = new List<CoreSoftwareUpdate>();
                var now = DateTime.UtcNow;
                try
                {
                    updates.AddRange(CoreRemoteService.Instance.GetSoftwareUpdates(device));
                    // now is taken before the request and stored only if the request succeeds, so
                    // the next interval counts from the start of this check.
                    device.LastSoftwareUpdateCheckTime = now;
                }
                catch
                {
                    GLog.Error("GetSoftwareUpdates failed");
                    throw;
                }

                lock (m_lock)
                {
                    var oldUpdates = SoftwareUpdatesForDevice(device);
                    // Delete any updates already cached with the same part number
                    // but a different version
                    foreach (var update in updates)
                    {
                        var deleteUpdates = from x in oldUpdates
                                            where ((x.PartNumber == update.PartNumber) && !x.Version.Equals(update.Version))
                                            select x;
                        if (deleteUpdates.Any())
                        {
                            scope.Log("Found old cached map update(s) for part number {0}. Deleting them.", update.PartNumber);
                            deleteUpdates.ForEach(x => DeleteUpdate(x.Key));
                        }

                        AddNewDeviceUpdate(update);
                    }
                }

                Save();
            }
        }

        /// <summary>
        /// Replaces the device's cached map updates with the server's list, then restarts those
        /// that were active and are still offered, using their previous options. Example: cached A
        /// (active) and B, server returns A and C. A and B are deleted, A and C are added as new
        /// entries, and A is started again. An active update the server no longer lists is deleted
        /// and not restarted.
        /// </summary>
        private void GetMapUpdatesFromServer(CoreDevice device, bool isUserInitiated)
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                List<CoreMapUpdate> updates;
                var now = DateTime.UtcNow;
                try
                {
                    updates = CoreRemoteService.Instance.GetMapUpdates(device, isUserInitiated);
                    device.LastMapUpdateCheckTime = now;
                }
                catch
                {
                    GLog.Error("GetMapUpdates failed");
                    throw;
                }

                lock (m_lock)
                {
                    var oldUpdates = MapUpdatesForDevice(device);
                    // Restart active updates at the refreshed version
                    var activeMapUpdates = oldUpdates.Join(updates, ex => ex.Key, up => up.Key, (ex, up) => { return ex; }).Where(x => x.Status.IsActive).ToList();
                    scope.Log("Updates to restart: {0}", string.Join(", ", activeMapUpdates.Select(x => x.Key)));
                    // Deleting first stops running work and frees the keys. AddNewDeviceUpdate
                    // then adds the new copies as Available, or as Canceled if their key was
                    // canceled before.
                    oldUpdates.ForEach(x => DeleteUpdate(x.Key));
                    updates.ForEach(x => AddNewDeviceUpdate(x));
                    activeMapUpdates.ForEach(x => StartUpdate(x.Key, x.Options));
                }

                Save();
            }
        }

        /// <summary>
        /// Fetches details for each persisted map update, then adds them all to the cache and
        /// saves. On the first failure, that update is removed from the caller's list and the
        /// exception is rethrown, so none of the list is added; GetMapUpdates records the error.
        /// </summary>
        private void RestoreAllMapUpdateDetailsFromServer(List<CoreMapUpdate> mapUpdatesToRestore)
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                scope.Log("Restoring details of persisted map updates.");
                // Looping over a copy lets the catch remove items from mapUpdatesToRestore.
                var copiedList = new List<CoreMapUpdate>(mapUpdatesToRestore);
                foreach (var update in copiedList)
                {
                    try
                    {
                        CoreRemoteService.Instance.RetrieveMapUpdateDetails(update);
                    }
                    catch
                    {
                        GLog.Warning("Failed to retrieve map update details.");
                        GLog.Warning("Forgetting this map update.");
                        mapUpdatesToRestore.Remove(update);
                        throw;
                    }
                }

                lock (m_lock)
                {
                    mapUpdatesToRestore.ForEach(x => AddNewDeviceUpdate(x));
                }

                Save();
            }
        }

        /// <summary>
        /// Adds or refreshes a software or map update under m_lock. An existing active copy is kept
        /// and the new one is discarded. Otherwise the new object takes its place. A refreshed
        /// update keeps the old stage without notifying listeners, except Complete, which becomes
        /// Available. An update not seen before starts as Canceled if its key was canceled,
        /// otherwise as Available.
        /// </summary>
        private void AddNewDeviceUpdate(CoreDeviceUpdateDto update)
        {
            lock (m_lock)
            {
                bool updateExists = m_updates.ContainsKey(update.Key);
                CoreUpdateStage existingStage = CoreUpdateStage.Available;
                if (updateExists)
                {
                    CoreUpdateDto existing = m_updates[update.Key];
                    CoreUpdateStatusDto existingStatus = ((ICoreInternalUpdate)existing).Status;
                    existingStage = existingStatus.Stage;
                    GLog.Info("Update {0} already exists in stage {1}.", existing.Key, existingStage);
                    if (existingStatus.IsActive)
                    {
                        GLog.Info("Keeping the existing update and discarding the new one.");
                        return;
                    }
                }

                if (m_installedUpdateKeys.ContainsKey(update.Key))
                {
                    // A key in m_installedUpdateKeys means the update is already installed on a
                    // device.
                    update.IsReinstall = true;
                }

                m_updates[update.Key] = update;

                if (updateExists)
                {
                    GLog.Info("Updated a previously existing update: {0}", update.Key);
                    // Example: an existing update in Failed gives the new copy Failed; one in
                    // Complete gives Available.
                    CoreUpdateStage stage = (existingStage == CoreUpdateStage.Complete) ? CoreUpdateStage.Available : existingStage;
                    TransitionUpdateToStage(update, stage, false);
                }
                else if (m_canceledUpdateKeys.ContainsKey(update.Key))
                {
                    GLog.Info("Added a previously canceled update: {0}", update.Key);
                    TransitionUpdateToStage(update, CoreUpdateStage.Canceled);
                }
                else
                {
                    GLog.Info("Added a new available update: {0}", update.Key);
                    TransitionUpdateToStage(update, CoreUpdateStage.Available);
                }
            }
        }

        #endregion

        #region Query Helper Methods

        /// <summary>
        /// Filters by runtime type. Values is a snapshot, so callers can change m_updates while
        /// enumerating the result.
        /// </summary>
        private IEnumerable<T> UpdatesOfType<T>()
        {
            return m_updates.Values.OfType<T>();
        }

        private void DeleteUpdatesOfType<T>()
        {
            lock (m_lock)
            {
                // Keys are collected first, then each goes through DeleteUpdate, so running work
                // is stopped and a Deleted notification is sent for every removed update.
                m_updates.Where(e => e.Value is T).Select(x => x.Value.Key).ToList().ForEach(key => DeleteUpdate(key));
            }
        }

        /// <summary>
        /// Matches on UnitId only, across every cached software update.
        /// </summary>
        private List<CoreSoftwareUpdate> SoftwareUpdatesForDevice(CoreDevice device)
        {
            return UpdatesOfType<CoreSoftwareUpdate>().Where(x => x.UnitId == device.UnitId).ToList();
        }

        private List<CoreMapUpdate> MapUpdatesForDevice(CoreDevice device)
        {
            return UpdatesOfType<CoreMapUpdate>().Where(x => x.UnitId == device.UnitId).ToList();
        }

        private List<CoreGarageUpdate> GarageUpdates()
        {
            return UpdatesOfType<CoreGarageUpdate>().ToList();
        }

        /// <summary>
        /// GetOrAdd stores a not-retrieving status for a unit seen for the first time, so callers
        /// never get null. The default object is built on each call, even when the unit already has
        /// a status.
        /// </summary>
        private CoreUpdateRetrievalStatus DeviceSoftwareUpdateRetrievalStatus(long unitId)
        {
            return m_deviceSoftwareUpdateRetrievalStatus.GetOrAdd(unitId, new CoreUpdateRetrievalStatus(false));
        }

        /// <summary>
        /// Map version of the same GetOrAdd default.
        /// </summary>
        private CoreUpdateRetrievalStatus DeviceMapUpdateRetrievalStatus(long unitId)
        {
            return m_deviceMapUpdateRetrievalStatus.GetOrAdd(unitId, new CoreUpdateRetrievalStatus(false));
        }

        #endregion
    }
}
