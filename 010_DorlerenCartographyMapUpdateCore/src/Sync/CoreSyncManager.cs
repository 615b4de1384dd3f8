/*
 * Runs device sync for the map-update service: it decides what work a device needs and queues ANT
 * update, upload, server download, firmware and legacy-proxy operations on one shared operation
 * queue. StartSync applies its guards and then runs PrepareForSync on a background task.
 * PrepareForSync asks the server for pending file messages and either queues downloads plus an
 * upload or falls through to ContinueSyncs and the proxy folder sync. Each run's progress lives in
 * a dictionary of status objects keyed per unit and sync type. Operation events write back into
 * that dictionary, and UpdateSyncStatus classifies errors, pushes each change to the service and
 * sends a report once nothing is left running for the unit. File watchers on the legacy proxy
 * folder wait for new files to settle for each device and then start another sync.
 */
namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Dorleren.Cartography.MapUpdate.CoreLibrary;
    using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
    using Dorleren.Cartography.MapUpdate.CoreService.Device;
    using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
    using Dorleren.Cartography.MapUpdate.CoreService.Sync.Operations;
    using Dorleren.Cartography.MapUpdate.CoreService.Update;
    using Dorleren.Cartography.MapUpdate.CoreService.Util;
    using Dorleren.Cartography.MapUpdate.Device.DataTypes;
    using Dorleren.Cartography.MapUpdate.Device.Detection;
    using Dorleren.Cartography.MapUpdate.Device.IO;
    using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
    using Dorleren.Cartography.MapUpdate.GLib;
    using Dorleren.Cartography.MapUpdate.GLib.IO;
    using Dorleren.Cartography.MapUpdate.GLib.Logging;
    using Dorleren.Cartography.MapUpdate.GLib.Operation;
    using Dorleren.Cartography.MapUpdate.GLib.Testing;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using CoreExceptionTypes = Dorleren.Cartography.MapUpdate.CoreLibrary.CoreExceptionTypes;

    /// <summary>
    /// The core sync manager.
    /// </summary>
    public sealed class CoreSyncManager
    {
        #region Constants

        /// <summary>
        /// Server-relative path for a device's settings FIT file; AntOpFinished appends the unit
        /// id, so unit 123 gives this path followed by "123".
        /// </summary>
        private const string ConnectGetSettingsUrlBase = "/device-service/deviceservice/all-settings/fit/";
        /// <summary>
        /// Server-relative path for sport settings; AntOpFinished appends the account display name
        /// rather than the unit id.
        /// </summary>
        private const string ConnectGetSportUrlBase = "/wellness-service/wellness/wellness-sport-settings/fit/";

        #endregion

        #region Fields

        /// <summary>
        /// The instance.
        /// </summary>
        private static readonly CoreSyncManager s_instance;

        /// <summary>
        /// The legacy proxy support path.
        /// </summary>
        private static string LegacyProxySupportPath = GPath.MakeProgramDataPath("LegacyProxy", string.Empty);

        /// <summary>
        /// The message content types.
        /// </summary>
        public static readonly Dictionary<string, FitDataType> MessageContentTypes = new Dictionary<string, FitDataType>
        {
            { "activities", FitDataType.Activities },    // fitness_activities
            { "courses", FitDataType.Courses },          // courses
            { "workouts", FitDataType.Workouts },        // workouts
            { "personal-records", FitDataType.PersonalRecords },   // personal_record_in
            { "schedules", FitDataType.Schedules },       // schedules_in
            { "goals", FitDataType.Goals },              // fitness_activity_goals
            { "sports", FitDataType.Sports },               // sports
            { "device-settings", FitDataType.Settings },   // device_settings_in
            { "language-settings", FitDataType.Invalid },  // language_settings_in - doesn't exist
            { "settings", FitDataType.Settings },          // settings
            { "user-profile", FitDataType.UserProfile },   // user_profiles
            { "segment-leaders", FitDataType.SegmentLeaders },    // segment_leaders_in
            { "install_app", FitDataType.IQApps }
        };

        /// <summary>
        /// Held by the operation progress, running-state and finished handlers while they change
        /// file statuses, so that two operation callbacks do not interleave their writes to the
        /// same status.
        /// </summary>
        private readonly object m_stateLock = new object();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes static members of the CoreSyncManager class.
        /// </summary>
        static CoreSyncManager()
        {
            // The only instance is built here. Its constructor subscribes to device-manager events
            // and starts the file watchers, so all of that happens the first time the class is
            // touched.
            s_instance = new CoreSyncManager();
        }

        /// <summary>
        /// Prevents a default instance of the CoreSyncManager class from being created.
        /// </summary>
        private CoreSyncManager()
        {
            // These collections must exist before the event subscriptions below, because the
            // handlers read them as soon as an event fires.
            this.m_operationQueue = new GOperationQueue();
            this.m_syncStatuses = new Dictionary<string, CoreSyncStatusDto>();
            this.m_proxiesWatchTimers = new Dictionary<long, Timer>();

            // Every operation on the queue that starts or stops comes through this handler. It
            // feeds file progress into the statuses and detects when a unit has nothing left to
            // run.
            this.m_operationQueue.OperationIsRunningChanged += this.OperationQueue_OperationIsRunningChanged;
            DeviceManager.Instance.KnownAntDeviceHasNewData += this.DeviceManager_KnownAntDeviceHasNewData;
            DeviceManager.Instance.AntStickStatusChanged += this.DeviceManager_AntStickStatusChanged;

            // FileSystemWatcher throws if its folder does not exist, so the root proxy folder is
            // created here before the two watchers are built.
            this.EnsureProxyFolders();

            // watchers for any legacy \NewFiles\<deviceid>\<file>.XXX that are added 
            this.m_fileWatcher = new FileSystemWatcher(LegacyProxySupportPath, "*.FIT");
            // The FIT and TCX watchers share one handler, which reads the unit id from the first
            // folder under the proxy root. IncludeSubdirectories lets them see files dropped into
            // each device's NewFiles folder.
            this.m_fileWatcher.Created += this.FileWatcherOnCreated;
            this.m_fileWatcher.EnableRaisingEvents = true;
            this.m_fileWatcher.IncludeSubdirectories = true;

            // A second watcher is needed because one FileSystemWatcher takes only a single filter
            // pattern.
            this.m_tcxFileWatcher = new FileSystemWatcher(LegacyProxySupportPath, "*.TCX");
            this.m_tcxFileWatcher.Created += this.FileWatcherOnCreated;
            this.m_tcxFileWatcher.EnableRaisingEvents = true;
            this.m_tcxFileWatcher.IncludeSubdirectories = true;
        }

        #endregion

        // keep track of when new files are added while the Sync operation is running
        /// <summary>
        /// The proxies watch timers.
        /// </summary>
        private readonly Dictionary<long, Timer> m_proxiesWatchTimers;

        /// <summary>
        /// The sync statuses.
        /// </summary>
        private readonly Dictionary<string, CoreSyncStatusDto> m_syncStatuses;

        /// <summary>
        /// The m file watcher.
        /// </summary>
        private readonly FileSystemWatcher m_fileWatcher;

        /// <summary>
        /// The m tcx file watcher.
        /// </summary>
        private readonly FileSystemWatcher m_tcxFileWatcher;

        /// <summary>
        /// The operation queue.
        /// </summary>
        private readonly GOperationQueue m_operationQueue;

        #region Public Properties

        /// <summary>
        /// Gets the resource lock_ network.
        /// </summary>
        public static string ResourceLock_Network
        {
            get
            {
                return "Network";
            }
        }

        /// <summary>
        /// Gets the resource lock_ device.
        /// </summary>
        public static string ResourceLock_Device
        {
            get
            {
                // Format string; {0} takes the unit id. StartSync turns unit 123 into "Device_123"
                // and appends that to a named system-lock prefix.
                return "Device_{0}";
            }
        }

        /// <summary>
        /// Gets the resource lock_ upload.
        /// </summary>
        public static string ResourceLock_Upload
        {
            get
            {
                // Format string with {0} for the unit id, following the same pattern as the device
                // lock.
                return "Upload_{0}";
            }
        }

        /// <summary>
        /// Gets the resource lock_ download.
        /// </summary>
        public static string ResourceLock_Download
        {
            get
            {
                // Format string with {0} for the unit id, following the same pattern as the device
                // lock.
                return "Download_{0}";
            }
        }

        /// <summary>
        /// Gets the resource lock_ a nt.
        /// </summary>
        public static string ResourceLock_ANT
        {
            get
            {
                return "ANT";
            }
        }

        /// <summary>
        /// Gets the client id.
        /// </summary>
        public static string ClientId
        {
            get
            {
                return "YOUR_CLIENT_ID";
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static CoreSyncManager Instance
        {
            get
            {
                // Returns the instance built in the static constructor; no later call creates
                // another.
                return s_instance;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The initialize.
        /// </summary>
        internal void Initialize()
        {
        }

        /// <summary>
        /// The start sync.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="userInitiated">The user initiated.</param>
        /// <param name="initiatedFromClient">The initiated from client.</param>
        /// <param name="updateFirmware">The update firmware.</param>
        internal void StartSync(CoreDevice device, bool userInitiated, bool initiatedFromClient, bool updateFirmware)
        {
            // A device with no mount point cannot be reached, so nothing is queued and no status
            // is created.
            if (device.MountPoint == null)
            {
                return;
            }

            // A null IsSupportedByConnect counts as supported; only an explicit false stops the
            // sync.
            if (device.IsSupportedByConnect.GetValueOrDefault(true) == false)
            {
                GLog.Warning("Device not supported by Connect. Market segment for device {0}: {1}", device.UnitId, device.MarketSegment);
                return;
            }

            // Watch and Equipment devices sync only when stored OAuth credentials exist for the
            // unit. The credentials themselves are not used here.
            if (device.MarketSegment == CoreMarketSegment.Watch || device.MarketSegment == CoreMarketSegment.Equipment)
            {
                CoreOAuthDto oauth;
                if (OAuthUtilities.RetrieveOAuth(device.UnitId, out oauth) == false)
                {
                    return;
                }
            }

            // This runs on every sync, so for ANT devices the proxy folder and its device XML are
            // created or rewritten before any work is queued.
            this.EnsureProxyFolder(device);

            // Only non-ANT storage gets a named system lock. ANT devices are never given one here.
            if (device.MountPoint != null
                && device.MountPoint.DeviceStorageType != DeviceMountPoint.StorageType.AntFS
                && device.MountPoint.DeviceStorageType != DeviceMountPoint.StorageType.DorlerenModeAnt)
            {
                string deviceLock = string.Format(ResourceLock_Device, device.UnitId);
                // The queue maps the "Device_<unitId>" resource name to a named system lock, so
                // that unit 123 maps to the fixed prefix plus "Device_123".
                this.m_operationQueue.SetSystemLock(deviceLock, "Global\\DorlerenOMT_495211E9-7770-4A6A-A66E-5CD2C12E7392_" + deviceLock);
            }

            // When the request came from the client, its updateFirmware flag is used unchanged.
            // Otherwise the market segment can override it below.
            bool startFirmware = updateFirmware;

            if (!initiatedFromClient)
            {
                // Automatic syncs of AntSDK devices always look for firmware, whatever the caller
                // passed.
                if (device.MarketSegment == CoreMarketSegment.AntSDK)
                {
                    startFirmware = true;
                }
                else
                {
                    // FitnessEquipment and FileSource devices on mass storage decide firmware by
                    // process lookup. Devices of these segments on other storage types keep the
                    // caller's flag.
                    if (device.MarketSegment == CoreMarketSegment.FitnessEquipment || device.MarketSegment == CoreMarketSegment.FileSource)
                    {
                        if (device.MountPoint != null
                            && device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.MassStorage)
                        {
                            bool express = false;
                            try
                            {
                                Process[] p = Process.GetProcessesByName("Express");
                                // The flag is true only when no process named "Express" is found,
                                // so firmware is skipped while that process runs.
                                express = p.Length == 0;
                            }
                            catch (Exception e)
                            {
                                // If the process lookup throws, express stays false, so the
                                // firmware update is skipped rather than risked.
                                GLog.Warning("Failed to get processes. Couldn't determine if Express is running.");
                                GLog.Warning(e);
                            }

                            // Don't do firmware updates if the client is running
                            startFirmware = express;
                        }
                    }
                }
            }

            // The server request and queueing run off the caller's thread. A fault in
            // PrepareForSync is only logged through the OnlyOnFaulted continuation and never
            // reaches the caller.
            Task.Factory.StartNew(
                () =>
                {
                    this.PrepareForSync(device, userInitiated, startFirmware);
                })
                .ContinueWith((result) => GLog.Warning("Error preparing for sync: {0}", result.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// The get ephemeris data.
        /// </summary>
        /// <param name="device">The device.</param>
        internal void GetEphemerisData(CoreDevice device)
        {
            // Nothing is queued unless the device reports an ephemeris data type.
            DeviceDataType type = device.EphemerisDataType();
            if (type != null)
            {
                var op = new GetEphemerisOperation(device);
                this.m_operationQueue.QueueOperation(op);
            }
        }

        /// <summary>
        /// The get sync status.
        /// </summary>
        /// <param name="unitID">The unit id.</param>
        /// <param name="type">The kind.</param>
        /// <param name="updateKey">The update key.</param>
        /// <returns>The <see cref="CoreSyncStatusDto"/>.</returns>
        internal CoreSyncStatusDto GetSyncStatus(long unitID, CoreSyncType type, string updateKey = null)
        {
            // Only firmware statuses are keyed by an update key, because one device can have
            // several firmware operations. For every other sync type the key is dropped, so there
            // is one status per unit and type.
            if (type != CoreSyncType.Firmware)
            {
                updateKey = null;
            }

            CoreSyncStatusDto status;
            // Returns null when no status has been stored under this key. TryGetValue leaves the
            // out value null on a miss.
            this.m_syncStatuses.TryGetValue(CoreSyncStatusDto.MakeKey(unitID, type, updateKey), out status);
            return status;
        }

        /// <summary>
        /// The get sync statuses for device.
        /// </summary>
        /// <param name="unitID">The unit id.</param>
        /// <returns>The <see cref="List"/>.</returns>
        internal List<CoreSyncStatusDto> GetSyncStatusesForDevice(long unitID)
        {
            // Returns a new list of every status for the unit, all sync types and firmware keys
            // together.
            return this.m_syncStatuses.Values.Where(x => x.UnitID == unitID).ToList();
        }

        /// <summary>
        /// The update sync status.
        /// </summary>
        /// <param name="unitID">The unit id.</param>
        /// <param name="status">The status.</param>
        /// <param name="error">The error.</param>
        internal void UpdateSyncStatus(long unitID, CoreSyncStatusDto status, Exception error = null)
        {
            // TotalProgress is the plain mean of the file progress values. For example, files at
            // 0.2, 0.5 and 0.8 sum to 1.5, and 1.5 / 3 gives 0.5. A status with no files reports
            // 0.
            double sumprogress = status.Files.Sum(fileStatus => fileStatus.Progress);
            status.TotalProgress = status.Files.Count == 0 ? 0 : (sumprogress / status.Files.Count);

            if (error == null)
            {
                // With no explicit error, the first failed file's error becomes the error of the
                // whole status.
                CoreSyncFileStatusDto firstError = status.Files.FirstOrDefault(x => x.Error != null);
                if (firstError != null)
                {
                    error = firstError.Error;
                }
            }

            if (error != null)
            {
                status.Error = error;
                var coreEx = error as CoreException;
                // Error codes are chosen in order: tracker conflict, then network (the error or
                // its direct inner exception is a WebException), then ANT connection failure, then
                // the remaining checks. Only the first match counts.
                if (coreEx != null && coreEx.Type == CoreExceptionTypes.ActivityTrackerConflict)
                {
                    status.ErrorCode = CoreSyncErrorCode.TrackerConflict;
                }
                else if (error is WebException || error.InnerException is WebException)
                {
                    status.ErrorCode = CoreSyncErrorCode.Network;
                }
                else if (error is AntConnectionFailedException || error.InnerException is AntConnectionFailedException)
                {
                    status.ErrorCode = CoreSyncErrorCode.AntDeviceNotFound;
                }
                else
                {
                    CoreDevice device;
                    bool isAnt = false;
                    // A unit that is not known, or whose record is null, counts as non-ANT here.
                    if (CoreDeviceManager.Instance.TryGetDevice(unitID, out device) && device != null)
                    {
                        isAnt = device.IsAnt();
                    }

                    // An ANT device with a stick that is neither available nor busy is reported as
                    // NoAntStick, before the file results are looked at.
                    if (DeviceManager.Instance.AntStickStatus != AntStickStatus.ConnectedAvailable && DeviceManager.Instance.AntStickStatus != AntStickStatus.Busy && isAnt)
                    {
                        status.ErrorCode = CoreSyncErrorCode.NoAntStick;
                    }
                    else
                    {
                        // A mix of failed and successful files gives PartialFailure. All files
                        // failed, or no file errors at all with some other error, gives Generic.
                        if (status.Files.Any(x => x.Error != null))
                        {
                            if (status.Files.Any(x => x.Error == null))
                            {
                                status.ErrorCode = CoreSyncErrorCode.PartialFailure;
                            }
                            else
                            {
                                status.ErrorCode = CoreSyncErrorCode.Generic;
                            }
                        }
                        else
                        {
                            status.ErrorCode = CoreSyncErrorCode.Generic;
                        }
                    }
                }
            }

            // Every call pushes the status to the service, including calls made right after a
            // status is created with no files yet.
            CoreWcfService.Instance.OnSyncStatusChanged(unitID, status);

            // The report is sent only when no download, upload or firmware status for the unit is
            // still unfinished. It then carries the first error found across all of the unit's
            // statuses, or null if there is none.
            if (!this.IsSyncRunning(unitID, CoreSyncType.SyncDownload)
                && !this.IsSyncRunning(unitID, CoreSyncType.SyncUpload)
                && !this.IsSyncRunning(unitID, CoreSyncType.Firmware))
            {
                var deviceStatus = this.GetSyncStatusesForDevice(unitID).FirstOrDefault(x => x.Error != null);
                var syncEx = deviceStatus == null ? null : deviceStatus.Error;
                // A device not (or no longer) in the known list, such as a new device's first
                // sync, gets no report.
                CoreDevice reportedDevice;
                if (CoreDeviceManager.Instance.TryGetDevice(unitID, out reportedDevice))
                {
                    CoreRemoteService.Instance.TransmitSyncEventReport(reportedDevice, syncEx);
                }
            }
        }

        /// <summary>
        /// Upload sync files.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="updateFirmware">
        /// The update firmware.
        /// </param>
        private void UploadSyncFiles(CoreDevice device, bool updateFirmware)
        {
            // An unfinished upload status for the unit blocks a second upload, so a repeat request
            // only logs.
            if (this.IsSyncRunning(device.UnitId, CoreSyncType.SyncUpload))
            {
                GLog.Info("Sync upload already running for device {0}", device.UnitId);
                return;
            }

            var syncStatus = new CoreSyncStatusDto();
            syncStatus.UnitID = device.UnitId;
            syncStatus.Type = CoreSyncType.SyncUpload;

            // Storing the status before queueing means IsSyncRunning sees the upload as running
            // while the operation is still waiting in the queue.
            this.m_syncStatuses[syncStatus.Key] = syncStatus;

            var op = new SyncUploadOperation(device, syncStatus);

            // UploadOperationFinished writes the final error into this status and then
            // unsubscribes itself.
            op.Finished += this.UploadOperationFinished;

            if (updateFirmware)
            {
                // Firmware is queued from the upload's TransferComplete event, so a firmware
                // install never starts before this upload's transfer ends.
                op.TransferComplete += this.QueueFirmwareOnUploadSuccess;
            }

            this.m_operationQueue.QueueOperation(op);

            // Status files are not set here; TotalProgress stays 0 until the files hold progress.
            this.UpdateSyncStatus(device.UnitId, syncStatus);
        }

        /// <summary>
        /// Prepare for sync.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="userInitiated">
        /// The user initiated.
        /// </param>
        /// <param name="updateFirmware">
        /// The update firmware.
        /// </param>
        private void PrepareForSync(CoreDevice device, bool userInitiated, bool updateFirmware)
        {
            long unitID = device.UnitId;

            // While a download is still unfinished, no new server request is made. Only the user
            // upload and the proxy check in ContinueSyncs can run.
            if (this.IsSyncRunning(unitID, CoreSyncType.SyncDownload) == true)
            {
                this.ContinueSyncs(device, userInitiated, updateFirmware);
                return;
            }

            List<DeviceMessage> syncResponse;

            GetDeviceMessagesDelegate requestDelegate;

            try
            {
                // The server is asked for the messages pending for this device; the request
                // delegate is built per device.
                requestDelegate = new GetDeviceMessagesDelegate(device);
                var serverAccess = new CoreServerRequest<List<DeviceMessage>>(requestDelegate);
                syncResponse = serverAccess.PerformRequest();
            }
            catch (Exception e)
            {
                // A failed request is logged and does not end the sync, which falls through to
                // ContinueSyncs.
                GLog.Error("Failed to retrieve Connect Sync download queue for device {0}", unitID);
                GLog.Error(e);
                this.ContinueSyncs(device, userInitiated, updateFirmware);
                return;
            }
            
            // Only file messages lead to downloads; other message kinds in the response are
            // ignored here.
            var deviceFileMessages = syncResponse.OfType<DeviceFileMessage>();
            if (deviceFileMessages.Any())
            {
                // When there are files to download, the ANT update and the upload are queued
                // first, regardless of userInitiated. Here ContinueSyncs is not called, so no
                // proxy folder sync is queued on this path.
                this.UpdateANTDevice(device);
                this.UploadSyncFiles(device, updateFirmware);

                // One download status collects all files from this response. It replaces any
                // earlier download status for the unit in the dictionary, because the key is the
                // same.
                var syncStatus = new CoreSyncStatusDto();
                syncStatus.UnitID = unitID;
                syncStatus.Type = CoreSyncType.SyncDownload;
                syncStatus.Files = new List<CoreSyncFileStatusDto>();
                this.m_syncStatuses[syncStatus.Key] = syncStatus;

                foreach (var fileMessage in deviceFileMessages)
                {
                    // A message whose file path cannot be built is skipped and gets no file
                    // status, so it does not count toward TotalProgress.
                    string destFile = this.GetDeviceFilePath(device, fileMessage);
                    if (destFile == null)
                    {
                        GLog.Warning("Could not determine device file path for device {0}. Skipping download...", device.UnitId);
                        continue;
                    }

                    // Server downloads need an acknowledgment (true) carrying the message id.
                    // DownloadOperation_Finished sends it once the file arrives without error.
                    var op = new SyncDownloadFileOperation(device, fileMessage.MessageUrl, destFile, true, fileMessage.MessageID, fileMessage.IsUrlAbsolute);
                    op.ProgressChanged += this.DownloadOperation_ProgressChanged;
                    op.Finished += this.DownloadOperation_Finished;

                    var fileStatus = new CoreSyncFileStatusDto();
                    fileStatus.DisplayName = fileMessage.MessageName;
                    fileStatus.OperationKey = op.Key;
                    fileStatus.State = CoreSyncFileState.Waiting;
                    fileStatus.Phase = CoreSyncFilePhase.Download;
                    syncStatus.Files.Add(fileStatus);

                    // A message type missing from MessageContentTypes is recorded as
                    // FitDataType.Invalid rather than dropped.
                    FitDataType type;
                    if (MessageContentTypes.TryGetValue(fileMessage.MessageType, out type) == false)
                    {
                        type = FitDataType.Invalid;
                    }

                    fileStatus.Type = type;

                    this.m_operationQueue.QueueOperation(op);
                }

                // If every message was skipped, the status is pushed with no files and a
                // TotalProgress of 0.
                this.UpdateSyncStatus(device.UnitId, syncStatus);
            }
            else
            {
                // With no file messages, the sync behaves as it does when the server request
                // fails.
                this.ContinueSyncs(device, userInitiated, updateFirmware);
            }
        }

        /// <summary>
        /// Continue syncs.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="userInitiated">The user initiated.</param>
        /// <param name="updateFirmware">The update firmware.</param>
        private void ContinueSyncs(CoreDevice device, bool userInitiated, bool updateFirmware)
        {
            // If a user initiated upload was scheduled while the download operation was getting device
            // messages, the user operation should still be run. Automatically-scheduled ANT uploads
            // should only be run if the download failed or repeated proxy uploads should not be run, though.
            if (userInitiated)
            {
                // The ANT update is queued before the upload, so an ANT device is refreshed first.
                this.UpdateANTDevice(device);
                this.UploadSyncFiles(device, updateFirmware);
            }

            // And queue a repeated proxy folder sync if another download isn't running
            if (!this.IsSyncRunning(device.UnitId, CoreSyncType.SyncDownload))
            {
                // The proxy folder is scanned only when no download status is unfinished, so the
                // proxy files do not replace a running download status.
                this.QueueProxyFolderSync(device);
            }
        }

        /// <summary>
        /// The update ant device.
        /// </summary>
        /// <param name="device">The device.</param>
        private void UpdateANTDevice(CoreDevice device)
        {
            // Only AntFS and DorlerenModeAnt storage need the ANT update operation; other storage
            // returns without queueing.
            bool isAnt = device.DeviceStorageType == DeviceMountPoint.StorageType.AntFS || device.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeAnt;
            if (isAnt)
            {
                // Don't allow multiple UpdateANTDevice operations for the same device.
                if (this.m_operationQueue.AllOperations.OfType<UpdateANTDeviceOperation>().All(x => x.Device.UnitId != device.UnitId))
                {
                    var op = new UpdateANTDeviceOperation(device);
                    // AntOpFinished may push settings and sports to the device once this operation
                    // ends.
                    op.Finished += this.AntOpFinished;

                    this.m_operationQueue.QueueOperation(op);
                }
            }
        }

        /// <summary>
        /// The install firmware.
        /// </summary>
        /// <param name="device">The device.</param>
        private void InstallFirmware(CoreDevice device)
        {
            // Only one unfinished firmware status per unit is allowed; a repeat request is
            // dropped.
            if (this.IsSyncRunning(device.UnitId, CoreSyncType.Firmware))
            {
                GLog.Debug("Ignoring firmware install request for device {0}. Firmware operation is already running.", device.UnitId);
                return;
            }

            List<CoreSoftwareUpdate> softwareUpdates;
            // Mass-storage devices always ask the server for updates. Other storage types may use
            // the cached list.
            if (device.MountPoint != null && (device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.MassStorage))
            {
                softwareUpdates = CoreUpdateManager.Instance.GetSoftwareUpdates(device, CacheBehavior.ServerOnly);
            }
            else
            {
                softwareUpdates = CoreUpdateManager.Instance.GetSoftwareUpdates(device, CacheBehavior.CacheOrServer);
            }

            // Nothing is done when the list is null or holds only reinstalls.
            if (softwareUpdates == null || softwareUpdates.All(x => x.IsReinstall) == true)
            {
                GLog.Debug("No software to install to ANT device {0}.", device.UnitId);
                return;
            }

            long sumsize = 0;
            long primarysize = 0;

            CoreSoftwareUpdate primaryFirmware = null;

            var prunedUpdates = new List<CoreSoftwareUpdate>();
            // Only non-reinstalls are kept, and only if they are primary firmware or Recommended
            // or Optional in severity. Other severities are left out of the size sums as well.
            foreach (var softwareUpdate in softwareUpdates.Where(x => x.IsReinstall == false
                        && (x.IsPrimaryFirmware || x.ChangeSeverity == CoreSoftwareSeverity.Recommended
                            || x.ChangeSeverity == CoreSoftwareSeverity.Optional)))
            {
                double updateVersion;
                long connectDeviceVersion;
                // The check runs only when both versions parse. If either one fails to parse, the
                // update is kept without comparison.
                if (long.TryParse(device.SoftwareVersion, out connectDeviceVersion)
                    && double.TryParse(softwareUpdate.Version, out updateVersion))
                {
                    // The update version is scaled by 100 to match the device's integer version.
                    // For example, "3.20" becomes 320, and a device reporting 320 or more skips
                    // that primary firmware. The check applies only to primary firmware.
                    long updateVersionRounded = (long)Math.Round(updateVersion * 100.0);
                    if (softwareUpdate.IsPrimaryFirmware && connectDeviceVersion >= updateVersionRounded)
                    {
                        GLog.Info(
                            "Primary firmware update {0} is older than device software {1}. Skipping...",
                            updateVersion,
                            connectDeviceVersion);
                        continue;
                    }
                }

                prunedUpdates.Add(softwareUpdate);
                // sumsize adds up ExpectedKB over all kept updates. primarysize holds the
                // primary's size, and a later primary in the list overwrites an earlier one.
                sumsize += softwareUpdate.SoftwareFile.ExpectedKB;

                if (softwareUpdate.IsPrimaryFirmware)
                {
                    primarysize = softwareUpdate.SoftwareFile.ExpectedKB;
                    primaryFirmware = softwareUpdate;
                }
            }

            // Every candidate can be removed by the filter and the version check, which leaves
            // nothing to install.
            if (!prunedUpdates.Any())
            {
                GLog.Debug("No software to install found.");
                return;
            }

            if (device.MountPoint != null
                && (device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.MassStorage))
            {
                // Free space is checked only on mass storage. The comparison is strict, so free
                // space equal to the total size still counts as not enough.
                long available = CoreDeviceIO.Instance.FreeInternalSpace(device.MountPoint);
                if (available <= sumsize)
                {
                    GLog.Info("Firmware wont fit on device, trying primary only. ({0} free < {1} required)", available, sumsize);

                    // When everything does not fit, only the primary firmware is tried, and only
                    // if the free space is strictly larger than its size.
                    if (available > primarysize)
                    {
                        GLog.Info("Primary firmware fits. Installing primary, ignoring others");
                        this.QueueFirmware(device, new List<CoreSoftwareUpdate> { primaryFirmware });
                    }
                    else
                    {
                        GLog.Info("Primary firmware wont fit, skipping.  ({0} free < {1} required)", available, sumsize);
                    }
                }
                else
                {
                    // When everything fits on mass storage, each update gets its own firmware
                    // operation and status.
                    foreach (var update in prunedUpdates)
                    {
                        this.QueueFirmware(device, new List<CoreSoftwareUpdate> { update });
                    }
                }
            }
            else
            {
                // AntFS devices get one operation carrying all kept updates. Other
                // non-mass-storage types queue nothing.
                if (device.MountPoint != null && device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS)
                {
                    this.QueueFirmware(device, prunedUpdates);
                }
            }
        }

        /// <summary>
        /// The queue firmware.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="installSoftware">The install software.</param>
        private void QueueFirmware(CoreDevice device, IEnumerable<CoreSoftwareUpdate> installSoftware)
        {
            // Each firmware operation gets a fresh status with no files, set up before the
            // operation is built so that the operation can hold it.
            var syncStatus = new CoreSyncStatusDto
            {
                UnitID = device.UnitId,
                Type = CoreSyncType.Firmware,
                Files = new List<CoreSyncFileStatusDto>()
            };

            var op = new SyncFirmwareOperation(device, installSoftware, syncStatus);
            op.Finished += this.SyncFirmwareOperationFinished;

            // OperationKey is set before the status goes into the dictionary. Firmware lookups
            // pass the operation key as updateKey, so several firmware statuses can exist for one
            // unit.
            syncStatus.OperationKey = op.Key;

            // The status must be stored before queueing, so that the running-state and progress
            // handlers can find it.
            this.m_syncStatuses[syncStatus.Key] = syncStatus;

            this.m_operationQueue.QueueOperation(op);

            this.UpdateSyncStatus(device.UnitId, syncStatus);
        }

        /// <summary>
        /// Event fired when a ANT device with new data is detected (no user interaction is required).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        private void DeviceManager_KnownAntDeviceHasNewData(object sender, DeviceEventArgs args)
        {
            if (args == null)
            {
                GLog.Warning("Could not start sync. No event args provided.");
                return;
            }

            // The event gives only a unit id; an unknown unit is logged and ignored.
            CoreDevice device = CoreDeviceManager.Instance.GetDevice(args.UnitID);
            if (device == null)
            {
                GLog.Warning("Could not start sync. No record for device {0} found.", args.UnitID);
                return;
            }

            GLog.Debug("ANT beacon for device {0} indicates new data.", device.UnitId);

            // A beacon sync counts as user-initiated so that ContinueSyncs still queues an upload.
            // Firmware is requested only for AntSDK devices.
            this.StartSync(device, true, false, device.MarketSegment == CoreMarketSegment.AntSDK);
        }

        /// <summary>
        /// The device manager_ ant stick status changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void DeviceManager_AntStickStatusChanged(object sender, AntStickEventArgs e)
        {
            // The stick status is only forwarded to the service; no sync state changes here.
            CoreWcfService.Instance.OnAntStickConnectionChanged(e.Status);
        }

        /// <summary>
        /// The operation queue_ operation is running changed.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="isRunning">The is running.</param>
        private void OperationQueue_OperationIsRunningChanged(IGOperation operation, bool isRunning)
        {
            // Only file operations update a file status here. Other operations go straight to the
            // completion check below.
            var fileOp = operation as ISyncFileOperation;
            if (fileOp != null)
            {
                lock (this.m_stateLock)
                {
                    // The operation key is passed as the update key. It matters only for firmware
                    // statuses, which are stored under it.
                    var syncStatus = this.GetSyncStatus(fileOp.UnitID, fileOp.Type, operation.Key);

                    // Only update if the sync isn't completed state. If the user cancels something, then we will be in completed
                    // state with some pending files in the list.
                    if (syncStatus.State != CoreSyncState.Finished)
                    {
                        // Assumes file operations report their progress as FileOpProgress.
                        var progress = fileOp.Progress as FileOpProgress;
                        var fileStatus = this.GetFileStatusForOperation(fileOp);
                        if (fileStatus != null)
                        {
                            fileStatus.State = fileOp.FileState;
                            fileStatus.Phase = fileOp.FilePhase;
                            fileStatus.Progress = progress.Progress;
                            fileStatus.SpeedKBPS = progress.SpeedKB;
                            fileStatus.TotalKB = progress.TotalKB;
                        }

                        this.UpdateSyncStatus(fileOp.UnitID, syncStatus);
                    }
                }
            }

            // When a download and upload complete (sync complete), invoke the complete handler
            long unitID = this.GetUnitID(operation);
            // GetUnitID returns 0 for operation types it does not track, so those never trigger a
            // completion.
            if (unitID != 0 && isRunning == false)
            {
                // SyncComplete fires once no queued operation of any tracked type remains for the
                // unit, whether the operations before it succeeded or failed.
                var unitOps = this.m_operationQueue.AllOperations.Where(x => this.GetUnitID(x) == unitID);
                if (!unitOps.Any())
                {
                    CoreWcfService.Instance.SyncComplete(unitID);
                }
            }
        }

        /// <summary>
        /// The download operation_ progress changed.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="progress">The progress.</param>
        private void DownloadOperation_ProgressChanged(IGOperation operation, IGOperationProgress progress)
        {
            var fileOp = operation as ISyncFileOperation;
            if (fileOp != null)
            {
                lock (this.m_stateLock)
                {
                    // No update key is passed, so this lookup finds non-firmware statuses only.
                    var syncStatus = this.GetSyncStatus(fileOp.UnitID, fileOp.Type);

                    // Only update if the sync isn't completed state. If the user cancels something, then we will be in completed
                    // state with some pending files in the list.
                    if (syncStatus.State != CoreSyncState.Finished)
                    {
                        var progressData = fileOp.Progress as FileOpProgress;
                        var fileStatus = this.GetFileStatusForOperation(fileOp);
                        if (fileStatus != null)
                        {
                            fileStatus.State = fileOp.FileState;
                            fileStatus.Phase = fileOp.FilePhase;
                            fileStatus.Progress = progressData.Progress;
                            fileStatus.SpeedKBPS = progressData.SpeedKB;
                            fileStatus.TotalKB = progressData.TotalKB;
                        }

                        // The sync stays Preparing while every file is still Waiting. As soon as
                        // one file moves, it becomes Transferring.
                        bool allComplete = syncStatus.Files.All(x => x.State == CoreSyncFileState.Waiting);
                        if (allComplete)
                        {
                            syncStatus.State = CoreSyncState.Preparing;
                        }
                        else
                        {
                            syncStatus.State = CoreSyncState.Transferring;
                        }

                        this.UpdateSyncStatus(fileOp.UnitID, syncStatus);
                    }
                }
            }
        }

        /// <summary>
        /// The download_ operation_ finished.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="error">The error.</param>
        private void DownloadOperation_Finished(IGOperation operation, Exception error)
        {
            // Unsubscribing first means this handler runs only once per operation and stops
            // further progress events from updating the file.
            operation.ProgressChanged -= this.DownloadOperation_ProgressChanged;
            operation.Finished -= this.DownloadOperation_Finished;

            var fileOp = operation as ISyncFileOperation;
            if (fileOp != null)
            {
                lock (this.m_stateLock)
                {
                    var fileStatus = this.GetFileStatusForOperation(fileOp);
                    if (fileStatus != null)
                    {
                        // A finished file always has its speed set to 0. A failure is kept as a
                        // CoreException that wraps the original error.
                        fileStatus.State = CoreSyncFileState.Finished;
                        fileStatus.SpeedKBPS = 0.0;
                        fileStatus.Error = error == null ? null : new CoreException(error);
                    }

                    var syncStatus = this.GetSyncStatus(fileOp.UnitID, fileOp.Type);

                    // The status becomes Finished only when all of its files are Finished. This is
                    // what makes IsSyncRunning return false for the download.
                    bool allComplete = syncStatus.Files.All(x => x.State == CoreSyncFileState.Finished);
                    if (allComplete)
                    {
                        syncStatus.State = CoreSyncState.Finished;
                    }

                    // The original error, or null, is passed so that UpdateSyncStatus can classify
                    // it and fall back to the first failed file.
                    this.UpdateSyncStatus(fileOp.UnitID, syncStatus, error);

                    var downloadOp = operation as SyncDownloadFileOperation;
                    // Acknowledgment is sent only for successful downloads that asked for it.
                    // QueueFitDownload builds its operations without that flag.
                    if (downloadOp != null && error == null && downloadOp.NeedsAcknowlegment)
                    {
                        int messageID = downloadOp.MessageID;

                        // Send the acknowlegment
                        try
                        {
                            // The acknowledgment is started asynchronously. Only exceptions thrown
                            // while starting it reach this catch.
                            var requestDelegate = new AcknowledgeDeviceMessageDelegate(downloadOp.UnitID, messageID);
                            var serverAccess = new CoreServerRequest<bool>(requestDelegate);
                            serverAccess.PerformAsyncRequest();
                        }
                        catch (Exception e)
                        {
                            GLog.Warning("Failed to notify Connect that messageID {0} was received by device", messageID);
                            GLog.Warning(e);
                        }
                    }
                }

                // An authentication failure, in the error or its direct inner exception, marks the
                // unit for re-authentication and tells the client. This runs after the lock is
                // released.
                if (error != null)
                {
                    if (error is AuthIOException || error.InnerException is AuthIOException)
                    {
                        CoreDeviceManager.Instance.SetDeviceNeedsReAuthentication(fileOp.UnitID, true);
                        CoreWcfService.Instance.SyncAuthenticationFail(fileOp.UnitID);
                    }
                }
            }
        }

        /// <summary>
        /// The get file status for operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <returns>
        /// The <see cref="CoreSyncFileStatusDto"/>.
        /// </returns>
        private CoreSyncFileStatusDto GetFileStatusForOperation(ISyncFileOperation operation)
        {
            // For non-firmware types the key is ignored, so this finds the unit's single status of
            // that type and then the file entry that matches the operation key.
            CoreSyncStatusDto status = this.GetSyncStatus(operation.UnitID, operation.Type, operation.Key);
            return status.Files.FirstOrDefault(x => x.OperationKey == operation.Key);
        }

        /// <summary>
        /// The is sync running.
        /// </summary>
        /// <param name="unitID">The unit id.</param>
        /// <param name="type">The kind.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool IsSyncRunning(long unitID, CoreSyncType type)
        {
            // A sync counts as running while any status of that unit and type is not Finished.
            // This includes statuses whose operations are still waiting in the queue.
            int count = this.m_syncStatuses.Values.Count(
                            x => x.UnitID == unitID && x.Type == type && x.State != CoreSyncState.Finished);
            return count > 0;
        }

        /// <summary>
        /// The queue firmware on upload success.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="args">The args.</param>
        private void QueueFirmwareOnUploadSuccess(object obj, EventArgs args)
        {
            var op = obj as SyncUploadOperation;
            if (op != null)
            {
                // Unsubscribing makes this a one-shot: each upload can trigger at most one
                // firmware install.
                op.TransferComplete -= this.QueueFirmwareOnUploadSuccess;
                this.InstallFirmware(op.Device);
            }
        }

        /// <summary>
        /// The upload operation finished.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="error">The error.</param>
        private void UploadOperationFinished(IGOperation operation, Exception error)
        {
            var op = operation as SyncUploadOperation;
            if (op != null)
            {
                if (error != null)
                {
                    // An authentication failure, in the error or its direct inner exception, marks
                    // the unit for re-authentication and tells the client before the status is
                    // updated.
                    if (error is AuthIOException || error.InnerException is AuthIOException)
                    {
                        CoreDeviceManager.Instance.SetDeviceNeedsReAuthentication(op.Device.UnitId, true);
                        CoreWcfService.Instance.SyncAuthenticationFail(op.Device.UnitId);
                    }
                }

                // The upload status is looked up by the unit id taken from the operation, and it
                // receives the error for classification.
                var status = this.GetSyncStatus(this.GetUnitID(operation), CoreSyncType.SyncUpload);
                this.UpdateSyncStatus(this.GetUnitID(operation), status, error);

                op.Finished -= this.UploadOperationFinished;
            }
        }

        /// <summary>
        /// The install firmware operation finished.
        /// </summary>
        /// <param name="operation">
        /// The operation.
        /// </param>
        /// <param name="error">
        /// The error.
        /// </param>
        private void SyncFirmwareOperationFinished(IGOperation operation, Exception error)
        {
            var op = operation as SyncFirmwareOperation;

            if (op != null)
            {
                // Only the authentication case is handled here; all other firmware errors are left
                // to the status the operation holds.
                if (error != null)
                {
                    if (error is AuthIOException || error.InnerException is AuthIOException)
                    {
                        CoreDeviceManager.Instance.SetDeviceNeedsReAuthentication(op.UnitID, true);
                        CoreWcfService.Instance.SyncAuthenticationFail(op.UnitID);
                    }
                }

                // Detaches this handler so it runs once per firmware operation.
                op.Finished -= this.SyncFirmwareOperationFinished;
            }
        }

        /// <summary>
        /// The ant op finished.
        /// </summary>
        /// <param name="operation">
        /// The operation.
        /// </param>
        /// <param name="error">
        /// The error.
        /// </param>
        private void AntOpFinished(IGOperation operation, Exception error)
        {
            var op = operation as UpdateANTDeviceOperation;
            if (op == null)
            {
                GLog.Warning("Not performing post update ANT operation actions. The update ANT operationis null.");
                return;
            }

            CoreDevice device = op.Device;
            if (device == null)
            {
                GLog.Warning("Not performing post update ANT operation actions. The device is null.");
                return;
            }

            // Settings and sport are pushed to a device only when its setup is reported as
            // incomplete.
            if (op.Device.IsSetupIncomplete)
            {
                GLog.Info("Device setup is incomplete. Attempting to push settings.");

                var syncStatus = new CoreSyncStatusDto
                {
                    UnitID = device.UnitId,
                    Type = CoreSyncType.SyncDownload,
                    Files = new List<CoreSyncFileStatusDto>()
                };

                // This new download status replaces any download status already stored for the
                // unit, because the key is the same.
                this.m_syncStatuses[syncStatus.Key] = syncStatus;

                // The settings URL ends with the unit id; QueueFitDownload drops the request if
                // the device has no input path for settings.
                string settingsDownloadUrl = ConnectGetSettingsUrlBase + device.UnitId;
                this.QueueFitDownload(device, FitDataType.Settings, settingsDownloadUrl, syncStatus);

                // The sport URL needs the account display name. A blank name skips the sport push
                // but not the settings push.
                string username = device.SocialProfile.DisplayName;
                if (!string.IsNullOrWhiteSpace(username))
                {
                    string sportDownloadUrl = ConnectGetSportUrlBase + username;
                    this.QueueFitDownload(device, FitDataType.Sports, sportDownloadUrl, syncStatus);
                }
                else
                {
                    GLog.Warning("Could not push goals or sport to device. Connect display name is empty");
                }
            }

            // Unlike the other finished handlers, this one checks only the inner exception for an
            // authentication error.
            if (error != null && error.InnerException is AuthIOException)
            {
                CoreDeviceManager.Instance.SetDeviceNeedsReAuthentication(op.Device.UnitId, true);
                CoreWcfService.Instance.SyncAuthenticationFail(op.Device.UnitId);
            }

            // Detached last, after the setup push and the authentication handling.
            op.Finished -= this.AntOpFinished;
        }

        /// <summary>
        /// The get unit id.
        /// </summary>
        /// <param name="operation">
        /// The operation.
        /// </param>
        /// <returns>
        /// The <see cref="long"/>.
        /// </returns>
        private long GetUnitID(IGOperation operation)
        {
            // ISyncFileOperation is checked first, so an operation that also matches a later type
            // takes its id from the file interface.
            if (operation is ISyncFileOperation)
            {
                return ((ISyncFileOperation)operation).UnitID;
            }

            if (operation is SyncUploadOperation)
            {
                return ((SyncUploadOperation)operation).Device.UnitId;
            }

            if (operation is SyncFirmwareOperation)
            {
                return ((SyncFirmwareOperation)operation).UnitID;
            }

            if (operation is UpdateANTDeviceOperation)
            {
                return ((UpdateANTDeviceOperation)operation).Device.UnitId;
            }

            // 0 means the operation is not tied to a tracked unit, and the completion check treats
            // it that way.
            return 0;
        }

        /// <summary>
        /// The get device file path.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="fileMessage">
        /// The file message.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string GetDeviceFilePath(CoreDevice device, DeviceFileMessage fileMessage)
        {
            // Picks the first data type whose name matches the message type case-insensitively,
            // has the Input flag among possibly others, and has a file path.
            DeviceDataType dataType = device.DataTypes.Where(x => x.Name.EqualsIgnoreCase(fileMessage.DeviceXmlDataType) && x.TransferDirection.HasFlag(TransferDirectionType.Input)).FirstOrDefault(x => x.FilePath != null);

            // A message type with no matching input data type fails this assertion.
            GAssert.IsNotNull(() => dataType, "Unsupported content type: {0}", fileMessage.DeviceXmlDataType);

            // A fresh GUID gives each download its own file name, so repeated downloads of the
            // same type do not overwrite each other.
            string uuid = Guid.NewGuid().ToString();

            string path = dataType.FilePath;
            string fileBase = dataType.FileBase;
            string fileExtension = dataType.FileExtension;

            string filename;
            // These case labels match exactly, although the lookup above ignores case, so a
            // differently cased type falls to the default naming.
            switch (fileMessage.DeviceXmlDataType)
            {
                case "FitnessCourses":
                    filename = string.Format("course_{0}.{1}", uuid, fileExtension);
                    break;
                case "FitnessWorkouts":
                    filename = string.Format("workout_{0}.{1}", uuid, fileExtension);
                    break;
                case "FitnessActivityGoals":
                    filename = string.Format("goal_{0}.{1}", uuid, fileExtension);
                    break;
                case "UserProfile":
                    // The user profile uses a fixed name, fileBase or "UserProfile", so each new
                    // download replaces the previous profile file.
                    filename = !string.IsNullOrEmpty(fileBase) ?
                        string.Format("{0}.{1}", fileBase, fileExtension) :
                        string.Format("UserProfile.{0}", fileExtension);
                    break;
                default:
                    // Default naming is "<fileBase>_<guid>.<ext>", or "<guid>.<ext>" when no base
                    // is set.
                    filename = string.IsNullOrEmpty(fileBase) ?
                        string.Format("{0}.{1}", uuid, fileExtension) :
                        string.Format("{0}_{1}.{2}", fileBase, uuid, fileExtension);
                    break;
            }

            // The file is written into the data type's own folder on the device.
            return GPath.SafeCombine(path, filename);
        }

        /// <summary>
        /// The queue fit download.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="dataType">
        /// The data type.
        /// </param>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <param name="status">
        /// The status.
        /// </param>
        private void QueueFitDownload(CoreDevice device, FitDataType dataType, string url, CoreSyncStatusDto status)
        {
            // Determine the directory to store the file
            FitDataTypeEntry fitType = Constants.FitDataTypes[dataType];
            // The null check decides whether the data type is known here; an unknown type queues
            // nothing and leaves the status unchanged.
            if (fitType == null)
            {
                GLog.Warning("Not queueing download operation. Unknown FIT data type: {0}", dataType);
                return;
            }

            // Looking up a missing name in an ILookup yields an empty sequence, so a device
            // without this type falls through to the null check.
            var devicesDataTypes = device.DataTypes.ToLookup(x => x.Name);
            var deviceTypes = devicesDataTypes[fitType.FitName];

            // Requires an exact Input direction, not just the flag, plus a non-blank path.
            DeviceDataType deviceType = deviceTypes.FirstOrDefault(x => x.TransferDirection == TransferDirectionType.Input && (!string.IsNullOrWhiteSpace(x.FilePath)));
            if (deviceType == null)
            {
                GLog.Warning("Not queueing download operation. Device does not support input for FIT datatype: {0}", dataType);
                return;
            }

            // Every FIT push writes to "file.fit" in the type's device folder.
            string dest = Path.Combine(deviceType.FilePath, "file.fit");

            // No acknowledgment and message id 0: these files are not server messages.
            var op = new SyncDownloadFileOperation(device, url, dest, false, 0, false);

            var fileStatus = new CoreSyncFileStatusDto
            {
                DisplayName = "FIT File",
                OperationKey = op.Key,
                State = CoreSyncFileState.Waiting,
                Phase = CoreSyncFilePhase.Download,
                Type = dataType
            };
            status.Files.Add(fileStatus);

            op.ProgressChanged += this.DownloadOperation_ProgressChanged;
            op.Finished += this.DownloadOperation_Finished;

            this.m_operationQueue.QueueOperation(op);

            // The caller stores the status before calling, and this push also covers the file just
            // added.
            this.UpdateSyncStatus(device.UnitId, status);
        }

        /// <summary>
        /// The queue proxy folder sync.
        /// </summary>
        /// <param name="device">The device.</param>
        private void QueueProxyFolderSync(CoreDevice device)
        {
            // Each device has its own proxy folder named after its unit id; nothing is scanned if
            // that folder is missing.
            string path = Path.Combine(LegacyProxySupportPath, device.UnitId.ToString());
            if (!Directory.Exists(path))
            {
                return;
            }

            // Searches every subfolder. Files are filtered below by extension, data type and, for
            // FIT files, by their folder.
            IEnumerable<string> filenames = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories);
            if (!filenames.Any())
            {
                return;
            }

            // The status is built up front but stored only when a first file is queued. If no file
            // qualifies, the dictionary is never changed.
            var syncStatus = new CoreSyncStatusDto();
            syncStatus.UnitID = device.UnitId;
            syncStatus.Type = CoreSyncType.SyncDownload;
            syncStatus.Files = new List<CoreSyncFileStatusDto>();

            foreach (string filename in filenames)
            {
                FitDataTypeEntry fitType;

                var devicesDataTypes = device.DataTypes.ToLookup(x => x.Name);
                IEnumerable<DeviceDataType> deviceTypes;

                // EnumerateFiles returns paths that already start with path, so when path is
                // rooted this combine returns the name unchanged.
                var file = Path.Combine(path, filename);

                if (Path.GetExtension(file).EqualsIgnoreCase(".tcx"))
                {
                    // For TCX files the data type comes from the folder relative to the device
                    // folder. For example, "<root>\123\Sub\a.tcx" gives "Sub", which is then
                    // looked up in TcxDataTypes.
                    string deviceFileRelativePath = Path.GetDirectoryName(filename);
                    deviceFileRelativePath = deviceFileRelativePath.Replace(path, "");
                    deviceFileRelativePath = deviceFileRelativePath.Trim(Path.DirectorySeparatorChar);

                    fitType = Constants.TcxDataTypes[deviceFileRelativePath];
                    if (fitType == null)
                    {
                        GLog.Warning("Not queuing proxy download. Unknown data type");
                        continue;
                    }

                    deviceTypes = devicesDataTypes[fitType.TcxName];
                }
                else
                {
                    if (!Path.GetExtension(file).EqualsIgnoreCase(".fit"))
                    {
                        continue;
                    }

                    // FIT files are typed by the file-type field that FitFileIdParser reads from
                    // the file itself, not by their folder. A missing or Invalid type skips the
                    // file.
                    var fitFileId = new FitFileIdParser(file);
                    if (!fitFileId.FileType.HasValue || fitFileId.FileType.Value == Dynastream.Fit.File.Invalid)
                    {
                        GLog.Warning("Legacy Proxy Folder Watcher: Unable to get fit file info");
                        continue;
                    }

                    Dynastream.Fit.File dynastreamFileType = fitFileId.FileType.Value;

                    // The FIT file-type value is cast straight to FitDataType, so this lookup
                    // depends on the two enums sharing numeric values.
                    fitType = Constants.FitDataTypes[(FitDataType)dynastreamFileType];
                    if (fitType == null)
                    {
                        GLog.Warning("Not queuing proxy download. Unknown data type");
                        continue;
                    }

                    deviceTypes = devicesDataTypes[fitType.FitName];
                }

                // Exact Input direction is required, as in QueueFitDownload; a device with none
                // for this type skips the file.
                var dataTypesFileInput = deviceTypes.Where(x => x.TransferDirection == TransferDirectionType.Input).ToList();
                if (!dataTypesFileInput.Any())
                {
                    GLog.Info("Not queuing proxy download. Device does not support input for {0}.", fitType.FitName);
                    continue;
                }

                var inputFileType = dataTypesFileInput.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.FilePath));
                if (inputFileType == null)
                {
                    GLog.Info("Not queuing proxy download. File path not found for data type {0}.", fitType.FitName);
                    continue;
                }

                // Only FIT files must sit directly in a folder named NewFiles. TCX files are
                // located by their type folder instead.
                if (".fit".EqualsIgnoreCase(Path.GetExtension(filename)))
                {
                    // check to make sure its in the right location
                    var parentDir = new DirectoryInfo(file).Parent;
                    string parent = null;
                    if (parentDir != null)
                    {
                        parent = GPath.Standardize(parentDir.Name);
                    }

                    if (parent == null)
                    {
                        GLog.Info("Not queuing proxy download. Could not determine parent for file {0}.", file);
                        continue;
                    }

                    // strange problem where it was copying all the original activity files out of the FIT folder 
                    // Should have already been deleted... but in any case
                    if (!parent.EqualsIgnoreCase("NewFiles"))
                    {
                        GLog.Info("Not queuing proxy download. File does not exist in the \"NewFiles\" folder.");
                        continue;
                    }
                }

                // FIT and TCX files alike go to "file.fit" in the device input folder. This
                // constructor takes no acknowledgment arguments.
                var path1 = Path.Combine(inputFileType.FilePath, "file.fit");
                var op = new SyncDownloadFileOperation(device, file, path1);

                var fileStatus = new CoreSyncFileStatusDto
                {
                    DisplayName = "Sync File",
                    OperationKey = op.Key,
                    State = CoreSyncFileState.Waiting,
                    Phase = CoreSyncFilePhase.Proxy,
                    Type = fitType.FitType
                };
                syncStatus.Files.Add(fileStatus);

                op.ProgressChanged += this.DownloadOperation_ProgressChanged;
                op.Finished += this.DownloadOperation_Finished;

                this.m_operationQueue.QueueOperation(op);

                // The same status is stored and pushed again after each queued file, so the client
                // sees the file list grow.
                this.m_syncStatuses[syncStatus.Key] = syncStatus;

                this.UpdateSyncStatus(device.UnitId, syncStatus);
            }
        }

        /// <summary>
        /// The ensure proxy folders.
        /// </summary>
        private void EnsureProxyFolders()
        {
            // Runs from the constructor, so the root exists before the watchers start.
            if (!Directory.Exists(LegacyProxySupportPath))
            {
                Directory.CreateDirectory(LegacyProxySupportPath);
            }

            // Only devices without a proxy folder are passed on. EnsureProxyFolder still filters
            // out non-ANT and AntSDK devices.
            List<CoreDevice> devices = CoreDeviceManager.Instance.GetAllDevices(false);

            foreach (CoreDevice device in devices)
            {
                string folderOutputPath = Path.Combine(LegacyProxySupportPath, device.UnitId.ToString());
                if (!Directory.Exists(folderOutputPath))
                {
                    this.EnsureProxyFolder(device);
                }
            }
        }

        /// <summary>
        /// The ensure proxy folder.
        /// </summary>
        /// <param name="device">The device.</param>
        private void EnsureProxyFolder(CoreDevice device)
        {
            // Only ANT devices outside the AntSDK segment get a proxy folder.
            if(!device.IsAnt() || device.MarketSegment == CoreMarketSegment.AntSDK)
            {
                return;
            }

            long deviceID = device.UnitId;
            string folderOutputPath = Path.Combine(LegacyProxySupportPath, deviceID.ToString());
            
            try
            {
                // Create new files directory in project support folder.
                string newFilesFolderPath = Path.Combine(folderOutputPath, "NewFiles");
                // CreateDirectory also creates the device folder and does nothing when the folder
                // already exists.
                Directory.CreateDirectory(newFilesFolderPath);
                string dorlerenDeviceXmlPath = Path.Combine(folderOutputPath, "DorlerenDevice.xml");
                // File.WriteAllText overwrites the device XML each time, and StartSync calls this
                // on every sync.
                File.WriteAllText(dorlerenDeviceXmlPath, device.DorlerenDeviceXmlText);
            }
            catch (IOException)
            {
                // Folder errors are logged and not rethrown, so the sync continues without a proxy
                // folder.
                GLog.Warning("Failed to create the proxy folder for device {0}", deviceID);
            }
            catch (UnauthorizedAccessException)
            {
                GLog.Warning("Unauthorized to create the proxy folder for device {0}", deviceID);
            }
        }

        /// <summary>
        /// The file watcher on created.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        private void FileWatcherOnCreated(object sender, FileSystemEventArgs args)
        {
            // The unit id is the first folder below the proxy root. For example,
            // "<root>\123\NewFiles\a.FIT" leaves "\123\NewFiles\a.FIT", which trims to
            // "123\NewFiles\a.FIT" and gives 123.
            var changedFolder = args.FullPath;
            var relativePath = changedFolder.Replace(LegacyProxySupportPath, string.Empty); // relative to the legacy proxy directory
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                GLog.Warning("Legacy Proxy Folder Watcher: Unknown folder ");
                return;
            }

            // get the device with this unitID
            long unitID = 0;
            string trimmedRelative = relativePath.Trim(Path.DirectorySeparatorChar);
            string firstComponentInPath = trimmedRelative.Split(Path.DirectorySeparatorChar).FirstOrDefault();
            if (!long.TryParse(firstComponentInPath, out unitID))
            {
                GLog.Warning("Legacy Proxy Folder Watcher: Can't parse Unit ID ");
                return;
            }

            CoreDevice device = null;
            try
            {
                // An unknown unit that GetDevice reports with an ArgumentException is logged and
                // ignored.
                device = CoreDeviceManager.Instance.GetDevice(unitID);
            }
            catch (ArgumentException)
            {
                GLog.Warning("Legacy Proxy Folder Watcher: Unknown Device ");
                return;
            }

            // Using a timer so that there can be a settle down period since multiple files can be changing in the same folder
            // Give it 2 second settle down period
            lock (this.m_proxiesWatchTimers)
            {
                // One timer per unit acts as a 2000 ms debounce. The period of -1 makes it fire
                // once, and each new file pushes the deadline back, so only the last file in a
                // burst starts a sync.
                Timer folderTimer = null;
                this.m_proxiesWatchTimers.TryGetValue(device.UnitId, out folderTimer);

                if (folderTimer == null)
                {
                    // no timeout present, start a timer
                    folderTimer = new Timer(this.StartProxyFolderSync, device, 2000, -1);
                    this.m_proxiesWatchTimers.Add(device.UnitId, folderTimer);
                }
                else
                {
                    // already a timer. Just reset it so that it will fire again in 2 seconds
                    folderTimer.Change(2000, -1);
                }
            }
        }

        /// <summary>
        /// The start proxy folder sync.
        /// </summary>
        /// <param name="deviceObj">The device obj.</param>
        private void StartProxyFolderSync(object deviceObj)
        {
            //  remove from our dictionary of timers
            var device = (CoreDevice)deviceObj;

            lock (this.m_proxiesWatchTimers)
            {
                // The timer entry is removed before the sync starts, so a file that arrives during
                // the sync creates a new timer. The sync runs as user-initiated with no firmware,
                // which queues an upload and then the proxy folder scan.
                this.m_proxiesWatchTimers.Remove(device.UnitId);
            }

            // time to start the sync with the new files that have been added
            this.StartSync(device, true, false, false);
        }

        #endregion
    }
}
