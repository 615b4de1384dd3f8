/*
 * Connects this process to the Core service over a single duplex net.tcp session and exposes the
 * service's operations and callbacks as plain methods and events. Every operation goes through
 * Call, which gets the session from GetChannel (opening it and registering ClientName when
 * needed), turns service faults into the exceptions they carry, and aborts a session that broke. A
 * timer drives KeepConnected, which reopens a lost session or pings an idle one. Callbacks arrive
 * on CallbackSink and, like status changes, are queued by Raise to run on the thread pool in
 * arrival order. The session, its factory, the registered name and the status are shared under
 * m_lock, while the pending-call count and the last activity time decide when to send the idle
 * Ping.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Messages;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Client of the Core service on this machine: one duplex netTcp session of
    /// ICoreServiceContract, shared by the whole process. Service faults reach callers as the
    /// CoreException/CoreWebException they carry; a service that cannot be reached as
    /// CoreServiceUnavailableException, a call that breaks on the way as
    /// CoreServiceCallFailedException. A lost session is reopened in the background, and
    /// ApiStatusChanged tells which state the connection is in.
    /// </summary>
    public sealed class CoreService
    {
        /// <summary>
        /// appSettings key (in the program's .config) holding the TCP port of the service.
        /// </summary>
        public const string PortSettingName = "CoreServicePort";

        /// <summary>
        /// Environment variable holding the TCP port; it wins over the appSettings key.
        /// </summary>
        public const string PortEnvironmentVariable = "DORLEREN_CORESERVICE_PORT";

        /// <summary>
        /// Used when the configured port is absent, is not an integer, or lies outside 1 to 65535.
        /// </summary>
        public const int DefaultPort = 8731;

        /// <summary>
        /// 64 × 1024 × 1024 = 67,108,864 bytes. CreateBinding applies this one limit to the message
        /// size, the buffer size and the array, string and bytes-per-read reader quotas.
        /// </summary>
        private const int MaxMessageSize = 64 * 1024 * 1024;

        /// <summary>
        /// How often a lost session is retried, and how long the session may stay idle before
        /// a Ping checks that the service is still there (and keeps the service's session alive).
        /// Under Mono a session whose service went away stays Opened and its calls hang until
        /// they time out, so only this Ping, with its short timeout, finds out.
        /// </summary>
        private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// A Ping needs more than this much time since the last call finished. With a tick every
        /// RetryInterval, a session idle since t = 0 s is pinged on the first tick after t = 30 s,
        /// so by t = 35 s. The Ping is itself a call, so later Pings come about every 35 s.
        /// </summary>
        private static readonly TimeSpan IdleInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Set on the channel only for the Ping in KeepConnected, then put back to CallTimeout.
        /// </summary>
        private static readonly TimeSpan PingTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Also the binding's SendTimeout, which WCF uses as a client channel's default
        /// OperationTimeout. That makes it the right value for KeepConnected to restore after a
        /// Ping.
        /// </summary>
        private static readonly TimeSpan CallTimeout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Lazy in its default thread-safe mode runs the private constructor once. The timer and
        /// the exit handler are therefore set up once per process, on the first read of Instance.
        /// </summary>
        private static readonly Lazy<CoreService> s_instance = new Lazy<CoreService>(() => new CoreService());

        /// <summary>
        /// Guards m_channel, m_factory, m_registeredName and m_status. GetChannel holds it while
        /// opening, so callers arriving during an open wait and then share the new session.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Only orders appends to m_events; the handlers themselves run outside it.
        /// </summary>
        private readonly object m_eventLock = new object();
        private readonly CallbackSink m_sink;
        private readonly Timer m_timer;
        /// <summary>
        /// Kept beside the channel because each session has its own factory, which Drop aborts
        /// together with it.
        /// </summary>
        private DuplexChannelFactory<ICoreServiceContract> m_factory;
        private ICoreServiceContract m_channel;
        private string m_clientName;
        /// <summary>
        /// The name RegisterForCoreEvents succeeded with on the current session. It is reset to
        /// null when a new session opens or the session is dropped, which makes the next GetChannel
        /// register again.
        /// </summary>
        private string m_registeredName;
        /// <summary>
        /// Stays Initializing until the first open attempt; after that only Connecting, Available
        /// and Unavailable are set.
        /// </summary>
        private CoreApiStatus m_status = CoreApiStatus.Initializing;
        /// <summary>
        /// Tail of the event queue: each Raise chains onto it. Starting from a completed task lets
        /// the first event run at once.
        /// </summary>
        private Task m_events = Task.FromResult(0);
        /// <summary>
        /// Counts calls in progress; an async call counts from its Begin until its End.
        /// KeepConnected pings only when this is zero.
        /// </summary>
        private int m_pendingCalls;
        /// <summary>
        /// 1 while a KeepConnected tick runs, 0 otherwise. It is set with Interlocked.Exchange so
        /// that overlapping ticks skip.
        /// </summary>
        private int m_keepingConnected;
        /// <summary>
        /// Set when each call finishes, failed ones included. KeepConnected compares it against
        /// IdleInterval.
        /// </summary>
        private DateTime m_lastActivity = DateTime.UtcNow;

        private CoreService()
        {
            m_sink = new CallbackSink(this);
            // A due time of zero makes the first KeepConnected run right away on a thread-pool
            // thread. The session thus starts opening in the background as soon as Instance is
            // first read, then the tick repeats every RetryInterval.
            m_timer = new Timer(_ => KeepConnected(), null, TimeSpan.Zero, RetryInterval);
            // Under Mono closing a duplex channel waits out its timeout, so the session is aborted.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Drop(m_channel);
        }

        /// <summary>
        /// Always returns the same instance, so every user in the process shares one session and
        /// one set of events.
        /// </summary>
        public static CoreService Instance { get { return s_instance.Value; } }

        /// <summary>
        /// net.tcp://127.0.0.1:&lt;port&gt;/CoreService; the port comes from the environment variable
        /// PortEnvironmentVariable, else the appSettings key PortSettingName, else DefaultPort.
        /// The service listens on the same address, on loopback only (Mono binds to the address
        /// given; .NET does so with HostNameComparisonMode.Exact).
        /// </summary>
        public static Uri ServiceAddress
        {
            get
            {
                int port;
                if (!int.TryParse(CoreOverride.ReadSetting(PortSettingName, PortEnvironmentVariable), out port) || port <= 0 || port > 65535)
                    port = DefaultPort;
                // Built on every read; GetChannel reads it again for each new session.
                return new Uri(string.Format("net.tcp://127.0.0.1:{0}/CoreService", port));
            }
        }

        /// <summary>
        /// The binding both ends use: no security (the service listens on loopback only),
        /// large messages for zipped logs, and a receive timeout long enough that an idle session
        /// stays open (kept below int.MaxValue milliseconds, which Mono cannot go past).
        /// </summary>
        public static NetTcpBinding CreateBinding()
        {
            // OpenTimeout bounds how long GetChannel's Open can hold m_lock when the service does
            // not answer, and SendTimeout makes CallTimeout apply to every call. The receive
            // timeout of 20 days is 1,728,000,000 ms, below int.MaxValue (2,147,483,647 ms, about
            // 24.8 days).
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = MaxMessageSize,
                MaxBufferSize = MaxMessageSize,
                OpenTimeout = TimeSpan.FromSeconds(10),
                SendTimeout = CallTimeout,
                ReceiveTimeout = TimeSpan.FromDays(20),
                HostNameComparisonMode = HostNameComparisonMode.Exact,
            };
            // The reader quotas are separate limits, so they are raised too; otherwise a message
            // within MaxReceivedMessageSize could still be refused while it is read.
            binding.ReaderQuotas.MaxArrayLength = MaxMessageSize;
            binding.ReaderQuotas.MaxStringContentLength = MaxMessageSize;
            binding.ReaderQuotas.MaxBytesPerRead = MaxMessageSize;
            binding.ReaderQuotas.MaxDepth = 128;
            return binding;
        }

        /// <summary>
        /// The name this program registers for events under. Setting it connects and registers
        /// (RegisterForCoreEvents); the registration is repeated whenever the session is reopened.
        /// </summary>
        public string ClientName
        {
            get { return m_clientName; }
            set
            {
                // Stored before connecting, so if the attempt below fails, a later GetChannel run
                // by KeepConnected still registers this name.
                m_clientName = value;
                try
                {
                    // A call that does nothing itself; its only effect is GetChannel, which opens
                    // the session if needed and registers the name when it differs from the one
                    // already registered. Setting the same name twice registers it once, and a
                    // null name registers nothing.
                    Call(c => true);
                }
                catch (Exception)
                {
                    // Logged on the way; the background retry registers once the service is there.
                }
            }
        }

        /// <summary>
        /// The value SetStatus last stored.
        /// </summary>
        public CoreApiStatus ApiStatus { get { return m_status; } }

        /// <summary>
        /// Raised through Raise, so it runs on the thread pool, queued in one order with the
        /// service's events.
        /// </summary>
        public event CoreApiStatusChangedEventHandler ApiStatusChanged;

        #region Events (one per service callback)

        /// <summary>
        /// Each of these is raised by CallbackSink when the matching callback arrives. Handlers run
        /// one at a time on the thread pool and may call this service again; an exception a handler
        /// throws is only logged.
        /// </summary>
        public event CoreAttachedDevicesRefreshFinishedEventHandler AttachedDevicesRefreshFinished;
        public event CoreDevicesAttachedEventHandler DevicesAttached;
        public event CoreDevicesAttachedEventHandlerV2 DevicesAttachedV2;
        public event CoreUnsupportedDevicesAttachedEventHandler UnsupportedDevicesAttached;
        public event CoreDevicesDetachedEventHandlerV2 DevicesDetachedV2;
        public event CoreDevicesUpdatedEventHandler DevicesUpdated;
        public event CoreDeviceUpdateRetrievalFinishedEventHandler DeviceUpdateRetrievalFinished;
        public event CoreGarageContentRetrievalFinishedEventHandler GarageContentRetrievalFinished;
        public event CoreUpdateStatusChangedEventHandler UpdateStatusChanged;
        public event CoreDownloadProgressEventHandler DownloadProgress;
        public event CoreMessageReceivedEventHandler MessageReceived;
        public event CoreBandwidthCalculatedEventHandler BandwidthCalculated;
        public event CoreAuthenticationFailEventHandler AuthenticationFail;
        public event CoreRegisterDeviceFinishedEventHandler RegisterDeviceFinished;
        public event CoreSocialProfileRetrievalFinishedEventHandler SocialProfileRetrievalFinished;
        public event CoreSyncStatusChangedEventHandler SyncStatusChanged;
        public event CoreSyncCompleteEventHandler SyncComplete;
        public event CoreSyncAuthenticationFailEventHandler SyncAuthenticationFail;
        public event CoreAntStickConnectionStatusEventHandler AntStickConnectionStatus;
        /// <summary>
        /// These four are declared with plain Action delegates instead of named handler types;
        /// CallbackSink raises them like the others.
        /// </summary>
        public event Action<InstallAppsRequest, List<InstallAppsResponse>, CoreException> InstallAppsFinished;
        public event Action<long, List<AppItem>, CoreException> DownloadedAppsRetrievalFinished;
        public event Action<long, bool, CoreException> CoreAppsAutoUpdateRetrievalFinished;
        public event Action<List<string>, List<AppIcon>, CoreException> AppsIconsRetrievalFinished;

        #endregion

        #region Operations

        /// <summary>
        /// Every operation below is a one-line pass-through to Call, so each one opens the session
        /// on demand and reports failures the same way. CallerMemberName supplies the wrapper's own
        /// name, here "BroadcastMessage", for log and exception messages.
        /// </summary>
        public void BroadcastMessage(CoreMessage message)
        {
            Call(c => c.BroadcastMessage(message));
        }

        public void NotifyEventOccurred()
        {
            Call(c => c.NotifyEventOccurred());
        }

        public List<CoreNotificationDto> GetNotifications()
        {
            return Call(c => c.GetNotifications());
        }

        public CoreApplicationUpdateDto GetApplicationUpdate(string currentClientVersion, string appName, CacheBehavior cacheBehavior)
        {
            return Call(c => c.GetApplicationUpdate(currentClientVersion, appName, cacheBehavior));
        }

        public void SetClientLanguage(string localeCode)
        {
            Call(c => c.SetClientLanguage(localeCode));
        }

        // Garage
        public List<CoreGarageUpdateDto> GetGarageContent()
        {
            return Call(c => c.GetGarageContent());
        }

        public void BeginRetrievingGarageContentFromServer()
        {
            Call(c => c.BeginRetrievingGarageContentFromServer());
        }

        // Devices
        public void BeginRefreshingAttachedDevices(bool includeIgnored)
        {
            Call(c => c.BeginRefreshingAttachedDevices(includeIgnored));
        }

        public void IgnoreDevice(long unitId, bool permanent)
        {
            Call(c => c.IgnoreDevice(unitId, permanent));
        }

        /// <summary>
        /// Unlike the blocking operations, the three Async ones return a task that completes when
        /// the service's End arrives. It fails with the same exceptions Call would throw.
        /// </summary>
        public Task<CoreDeviceDto> AcceptDeviceAsync(long unitId)
        {
            return CallAsync((c, done) => c.BeginAcceptDevice(unitId, done, null), (c, result) => c.EndAcceptDevice(result));
        }

        public Task<bool> AuthenticateDeviceAsync(long unitId, string clientName)
        {
            return CallAsync((c, done) => c.BeginAuthenticateDevice(unitId, clientName, done, null), (c, result) => c.EndAuthenticateDevice(result));
        }

        public Task<CoreDeviceDto> GetNewAntDeviceAsync(List<CoreDeviceDto> blacklist)
        {
            return CallAsync((c, done) => c.BeginGetNewAntDevice(blacklist, done, null), (c, result) => c.EndGetNewAntDevice(result));
        }

        public void SetDeviceFriendlyName(long unitId, string friendlyName)
        {
            Call(c => c.SetDeviceFriendlyName(unitId, friendlyName));
        }

        public void SetDeviceLanguagePacks(long unitId, List<string> locales)
        {
            Call(c => c.SetDeviceLanguagePacks(unitId, locales));
        }

        public void SetDeviceRejectedMaps(long unitId, List<string> rejectedMaps)
        {
            Call(c => c.SetDeviceRejectedMaps(unitId, rejectedMaps));
        }

        public void SetDeviceCanSendUsageData(long unitId, bool canSendUsageData)
        {
            Call(c => c.SetDeviceCanSendUsageData(unitId, canSendUsageData));
        }

        public void SetDeviceShouldAlwaysBackup(long unitId, bool shouldAlwaysBackup)
        {
            Call(c => c.SetDeviceShouldAlwaysBackup(unitId, shouldAlwaysBackup));
        }

        public void SetDeviceHasSeenActivityTrackerError(long unitId, bool hasSeenActivityTrackerError)
        {
            Call(c => c.SetDeviceHasSeenActivityTrackerError(unitId, hasSeenActivityTrackerError));
        }

        public void SetDeviceHistoricalTransferRate(long unitId, double transferRate)
        {
            Call(c => c.SetDeviceHistoricalTransferRate(unitId, transferRate));
        }

        public List<CoreDeviceDto> GetAllDevices(bool includeUnsupported = false)
        {
            return Call(c => c.GetAllDevices(includeUnsupported));
        }

        public List<CoreDeviceDto> GetNewDevices()
        {
            return Call(c => c.GetNewDevices());
        }

        public void ForgetDevice(long unitId)
        {
            Call(c => c.ForgetDevice(unitId));
        }

        public DateTime GetLastSyncTime(long unitId)
        {
            return Call(c => c.GetLastSyncTime(unitId));
        }

        public List<CoreDeviceUpdateDto> GetDeviceUpdates(long unitId)
        {
            return Call(c => c.GetDeviceUpdates(unitId));
        }

        public void BeginRetrievingDeviceUpdatesFromServer(long unitId)
        {
            Call(c => c.BeginRetrievingDeviceUpdatesFromServer(unitId));
        }

        public CoreUpdateRetrievalStatus GetDeviceUpdateRetrievalStatus(long unitId)
        {
            return Call(c => c.GetDeviceUpdateRetrievalStatus(unitId));
        }

        public void RegisterContactForDevice(long unitId, string emailAddress, bool didOptIn)
        {
            Call(c => c.RegisterContactForDevice(unitId, emailAddress, didOptIn));
        }

        public void PostponeDeviceRegistration(long unitId)
        {
            Call(c => c.PostponeDeviceRegistration(unitId));
        }

        public CoreDeviceDto MigrateAntDevice(long unitId, DeviceMountPoint.StorageType storageType, byte[] fitData, byte[] passKey, string friendlyName, CoreDeviceRegistrationState registrationState)
        {
            return Call(c => c.MigrateAntDevice(unitId, storageType, fitData, passKey, friendlyName, registrationState));
        }

        public CoreDeviceDto MigrateXmlDevice(long unitId, string deviceXml, string friendlyName, CoreDeviceRegistrationState registrationState)
        {
            return Call(c => c.MigrateXmlDevice(unitId, deviceXml, friendlyName, registrationState));
        }

        public void BeginRetrievingDeviceDetailsFromServer(long unitId)
        {
            Call(c => c.BeginRetrievingDeviceDetailsFromServer(unitId));
        }

        public CoreDeviceDetailRetrievalStatus GetDeviceDetailRetrievalStatus(long unitId)
        {
            return Call(c => c.GetDeviceDetailRetrievalStatus(unitId));
        }

        public bool IsAntStickConnected(bool forceRefresh)
        {
            return Call(c => c.IsAntStickConnected(forceRefresh));
        }

        // Updates
        public List<CoreUpdateDto> GetAllKnownUpdates()
        {
            return Call(c => c.GetAllKnownUpdates());
        }

        public CoreUpdateDto GetUpdate(string updateKey)
        {
            return Call(c => c.GetUpdate(updateKey));
        }

        public CoreUpdateStatusDto GetUpdateStatus(string updateKey)
        {
            return Call(c => c.GetUpdateStatus(updateKey));
        }

        public CoreUpdateOptionsDto GetUpdateOptions(string updateKey)
        {
            return Call(c => c.GetUpdateOptions(updateKey));
        }

        public void StartUpdate(string updateKey, CoreUpdateOptionsDto options)
        {
            Call(c => c.StartUpdate(updateKey, options));
        }

        public bool StopUpdate(string updateKey)
        {
            return Call(c => c.StopUpdate(updateKey));
        }

        public bool DeleteUpdate(string updateKey)
        {
            return Call(c => c.DeleteUpdate(updateKey));
        }

        public List<CoreUnlockDto> ActivateMapUpdate(string updateKey, string partNumber = null)
        {
            return Call(c => c.ActivateMapUpdate(updateKey, partNumber));
        }

        public void CompleteDeviceUpdate(string updateKey)
        {
            Call(c => c.CompleteDeviceUpdate(updateKey));
        }

        public bool StopActiveUpdates()
        {
            return Call(c => c.StopActiveUpdates());
        }

        // Downloads and settings
        public CoreDownloadScheduleDto GetDownloadSchedule()
        {
            return Call(c => c.GetDownloadSchedule());
        }

        public void SetDownloadSchedule(CoreDownloadScheduleDto schedule)
        {
            Call(c => c.SetDownloadSchedule(schedule));
        }

        public void SetDownloadMode(CoreDownloadMode mode)
        {
            Call(c => c.SetDownloadMode(mode));
        }

        public CoreProxySettingsDto GetProxySettings()
        {
            return Call(c => c.GetProxySettings());
        }

        public void SetProxySettings(CoreProxySettingsDto proxySettings)
        {
            Call(c => c.SetProxySettings(proxySettings));
        }

        public double GetLastKnownBandwidth()
        {
            return Call(c => c.GetLastKnownBandwidth());
        }

        public void BeginCalculatingBandwidth()
        {
            Call(c => c.BeginCalculatingBandwidth());
        }

        public string GetDataDirectory()
        {
            return Call(c => c.GetDataDirectory());
        }

        public void SetDataDirectory(string path = null)
        {
            Call(c => c.SetDataDirectory(path));
        }

        public int SendLogsToServer(byte[] logData, string referenceCode)
        {
            return Call(c => c.SendLogsToServer(logData, referenceCode));
        }

        public CoreLogCollectorResults CollectLogs()
        {
            return Call(c => c.CollectLogs());
        }

        // OAuth
        public CoreOAuthDto GetOAuthToken(string url, string ticket)
        {
            return Call(c => c.GetOAuthToken(url, ticket));
        }

        public CoreOAuthDto MigrateOAuthToken(string token)
        {
            return Call(c => c.MigrateOAuthToken(token));
        }

        public void SetOAuthData(long unitId, CoreOAuthDto oauth)
        {
            Call(c => c.SetOAuthData(unitId, oauth));
        }

        // Apps
        public void BeginRetrievingDownloadedAppsFromServer(long unitId, AppType appType)
        {
            Call(c => c.BeginRetrievingDownloadedAppsFromServer(unitId, appType));
        }

        public void BeginRetrievingAppsIconsFromServer(List<string> appIds)
        {
            Call(c => c.BeginRetrievingAppsIconsFromServer(appIds));
        }

        public void BeginInstallApps(InstallAppsRequest installAppsRequest)
        {
            Call(c => c.BeginInstallApps(installAppsRequest));
        }

        public AppsResponse GetInstalledApps(GetInstalledAppsRequest request)
        {
            return Call(c => c.GetInstalledApps(request));
        }

        public AppsResponse UpdateInstalledApps(UpdateInstalledAppsRequest request)
        {
            return Call(c => c.UpdateInstalledApps(request));
        }

        /// <summary>The answer comes through CoreAppsAutoUpdateRetrievalFinished.</summary>
        public void BeginGetAppsAutoUpdate(long unitId)
        {
            // Calls the service's GetAppsAutoUpdateFromServer, but log and exception messages name
            // this method, because CallerMemberName takes the caller's name.
            Call(c => c.GetAppsAutoUpdateFromServer(unitId));
        }

        public bool SetAppsAutoUpdate(long unitId, bool autoUpdate)
        {
            return Call(c => c.SetAppsAutoUpdate(unitId, autoUpdate));
        }

        // Sync and Connect
        public void BeginRegisterDeviceWithConnect(long unitId, RegistrationOverrideOptions overrideOption = RegistrationOverrideOptions.None)
        {
            Call(c => c.BeginRegisterDeviceWithConnect(unitId, overrideOption));
        }

        public void BeginRetrievingSocialProfileFromServer(long unitId)
        {
            Call(c => c.BeginRetrievingSocialProfileFromServer(unitId));
        }

        public List<CoreSyncStatusDto> GetSyncStatusesForDevice(long unitId)
        {
            return Call(c => c.GetSyncStatusesForDevice(unitId));
        }

        public CoreSyncStatusDto GetSyncStatus(long unitId, CoreSyncType type)
        {
            return Call(c => c.GetSyncStatus(unitId, type));
        }

        public bool StartSync(long unitId, bool userInitiated, bool updateFirmware)
        {
            return Call(c => c.StartSync(unitId, userInitiated, updateFirmware));
        }

        public CoreConnectAccountDto GetConnectAccount(long unitId)
        {
            return Call(c => c.GetConnectAccount(unitId));
        }

        public bool SendWellnessDataToConnect(long unitId, CoreWellnessDataDto wellnessData)
        {
            return Call(c => c.SendWellnessDataToConnect(unitId, wellnessData));
        }

        public CoreWellnessDataDto GetWellnessDataFromConnect(long unitId)
        {
            return Call(c => c.GetWellnessDataFromConnect(unitId));
        }

        public void SendTimezoneToConnect(long unitId)
        {
            Call(c => c.SendTimezoneToConnect(unitId));
        }

        public string GetAuthenticatedConnectUrl(long unitId)
        {
            return Call(c => c.GetAuthenticatedConnectUrl(unitId));
        }

        /// <summary>
        /// The retired flag comes first and the unit second, the same order the service call takes
        /// them in.
        /// </summary>
        public bool SetDeviceRetiredStatusOnConnect(bool isRetired, long unitId)
        {
            return Call(c => c.SetDeviceRetiredStatusOnConnect(isRetired, unitId));
        }

        public bool DeleteDeviceFromConnect(long unitId)
        {
            return Call(c => c.DeleteDeviceFromConnect(unitId));
        }

        public bool SetDeviceLanguageOnConnect(long unitId, CoreConstants.ConnectDeviceLanguage language)
        {
            return Call(c => c.SetDeviceLanguageOnConnect(unitId, language));
        }

        #endregion

        #region Channel

        /// <summary>
        /// Passes the operation name on explicitly; if it were left to CallerMemberName, the inner
        /// Call would log "Call" instead of the wrapper's name. The channel stays null, so
        /// GetChannel supplies the current session.
        /// </summary>
        private void Call(Action<ICoreServiceContract> call, [CallerMemberName] string operation = null)
        {
            Call(c => { call(c); return true; }, null, operation);
        }

        /// <summary>
        /// Runs one operation on the session (opened first if need be, or the given one). Faults
        /// are unwrapped; a broken session is aborted and left for the background retry.
        /// </summary>
        private T Call<T>(Func<ICoreServiceContract, T> call, ICoreServiceContract channel = null, [CallerMemberName] string operation = null)
        {
            // Counted before GetChannel, so a call waiting for m_lock during an open already keeps
            // KeepConnected from pinging.
            Interlocked.Increment(ref m_pendingCalls);
            try
            {
                // A channel passed in (the Ping's, or the one an async Begin went out on) is used
                // as it is and never reopened.
                channel = channel ?? GetChannel();
                return call(channel);
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the general one; otherwise a service fault would drop the session. A
                // typed fault that has a detail rethrows the detail itself, CoreWebException
                // checked before CoreException, and the session is kept.
                var webFault = e as FaultException<CoreWebException>;
                if (webFault != null && webFault.Detail != null)
                    throw webFault.Detail;
                var coreFault = e as FaultException<CoreException>;
                if (coreFault != null && coreFault.Detail != null)
                    throw coreFault.Detail;
                // Handles an untyped fault, or a typed one without detail. The session is dropped
                // only when WCF has put it in the Faulted state, and callers get
                // CoreServiceCallFailedException with the fault inside. Exceptions thrown in this
                // clause skip the general clause below.
                GLog.Warning(string.Format("CoreService {0} faulted: {1}", operation, e.Message));
                if (((ICommunicationObject)channel).State == CommunicationState.Faulted)
                    Drop(channel);
                throw new CoreServiceCallFailedException(string.Format("Call to CoreService {0} failed.", operation), e);
            }
            catch (Exception e)
            {
                // Only transport failures are handled here. Anything else propagates unchanged and
                // leaves the session alone.
                if (!(e is CommunicationException || e is TimeoutException || e is ObjectDisposedException))
                    throw;
                GLog.Warning(string.Format("Call to CoreService {0} failed; dropping the session.", operation));
                GLog.Warning(e);
                // Drop ignores a null channel and a channel that is no longer current, so a
                // failure on an older session never tears down a newer one.
                Drop(channel);
                throw new CoreServiceCallFailedException(string.Format("Call to CoreService {0} failed.", operation), e);
            }
            finally
            {
                // This runs in finally, so failed calls restart the idle clock too. A failed Ping
                // on a session that is kept waits another IdleInterval before the next Ping; a
                // dropped session is reopened on the next tick instead.
                m_lastActivity = DateTime.UtcNow;
                Interlocked.Decrement(ref m_pendingCalls);
            }
        }

        /// <summary>
        /// Runs an AsyncPattern operation through its Begin/End pair (a Task-based client contract
        /// hangs under Mono); the End runs on the session the Begin went out on.
        /// </summary>
        private Task<T> CallAsync<T>(Func<ICoreServiceContract, AsyncCallback, IAsyncResult> begin, Func<ICoreServiceContract, IAsyncResult, T> end, [CallerMemberName] string operation = null)
        {
            // The End's result or error reaches callers only through completion, so the task
            // completes on whatever thread WCF runs the callback on.
            var completion = new TaskCompletionSource<T>();
            // Counted as pending until the End, so the idle Ping does not queue behind it.
            Interlocked.Increment(ref m_pendingCalls);
            // Runs however the task ends, with a result or an exception, and runs synchronously,
            // so the count drops as soon as the task completes.
            completion.Task.ContinueWith(_ => Interlocked.Decrement(ref m_pendingCalls), TaskContinuationOptions.ExecuteSynchronously);
            try
            {
                // The Begin goes through Call, so it opens the session and maps errors like any
                // other call. The callback runs the End through Call on the same channel c, so a
                // session reopened in the meantime is never asked for a result it did not start.
                // While the End runs, the call counts twice in m_pendingCalls.
                Call(c => begin(c, result =>
                {
                    try
                    {
                        // The Try forms are used so that if the task has already completed, the
                        // later attempt is ignored instead of throwing.
                        completion.TrySetResult(Call(x => end(x, result), c, operation));
                    }
                    catch (Exception e)
                    {
                        completion.TrySetException(e);
                    }
                }), null, operation);
            }
            catch (Exception e)
            {
                // Errors from the Begin itself, such as an unavailable service, fail the task
                // instead of being thrown from the Async method.
                completion.TrySetException(e);
            }
            return completion.Task;
        }

        /// <summary>
        /// The open session, opening it and registering ClientName for events if need be.
        /// </summary>
        private ICoreServiceContract GetChannel()
        {
            // Held for the whole open and registration. SetStatus and Drop take the same lock
            // again, which Monitor allows on the same thread.
            lock (m_lock)
            {
                ICoreServiceContract channel = m_channel;
                DuplexChannelFactory<ICoreServiceContract> factory = null;
                try
                {
                    if (channel == null)
                    {
                        // Only the first connection attempt reports Connecting. Reopening after a
                        // loss goes from Unavailable straight to Available, or stays Unavailable.
                        if (m_status == CoreApiStatus.Initializing)
                            SetStatus(CoreApiStatus.Connecting);
                        // A new factory each time: under Mono aborting a channel disposes its factory.
                        factory = new DuplexChannelFactory<ICoreServiceContract>(
                            new InstanceContext(m_sink), CreateBinding(), new EndpointAddress(ServiceAddress));
                        // The Faulted handler captures this channel. If it fires after a newer
                        // session has replaced this one, Drop only aborts the old channel.
                        channel = factory.CreateChannel();
                        ((IClientChannel)channel).Open();
                        ((IClientChannel)channel).Faulted += (s, e) => Drop(channel);
                        // Stored only after Open succeeds, so a failed open never leaves a
                        // half-open channel in m_channel.
                        m_channel = channel;
                        m_factory = factory;
                        // A new session starts with no registration, whatever the previous one
                        // had.
                        m_registeredName = null;
                    }
                    // Read once, so the name registered and the name recorded are the same even if
                    // ClientName is set in the meantime. Example: with "A" registered, setting
                    // ClientName to "B" makes the next GetChannel register "B" on the open session
                    // without reopening it.
                    string clientName = m_clientName;
                    if (clientName != null && clientName != m_registeredName)
                    {
                        channel.RegisterForCoreEvents(clientName);
                        m_registeredName = clientName;
                    }
                }
                catch (Exception e)
                {
                    // Only the first failure is logged; the retry runs every few seconds.
                    if (m_status != CoreApiStatus.Unavailable)
                    {
                        GLog.Warning(string.Format("CoreService at {0} is unavailable.", ServiceAddress));
                        GLog.Warning(e);
                    }
                    // Every failure ends here, registration included. If the failing channel is
                    // the current session, Drop clears it together with its factory. A channel
                    // that was never stored is only aborted there, and its factory is aborted on
                    // the next line.
                    Drop(channel);
                    factory?.Abort();
                    // Drop may already have set Unavailable; SetStatus ignores the repeat, so
                    // ApiStatusChanged fires only once.
                    SetStatus(CoreApiStatus.Unavailable);
                    throw new CoreServiceUnavailableException(e);
                }
                // Set on every successful GetChannel. SetStatus returns early when nothing
                // changed, so only a real transition raises ApiStatusChanged.
                SetStatus(CoreApiStatus.Available);
                return channel;
            }
        }

        /// <summary>
        /// Aborts a session (closing a duplex channel hangs under Mono) and forgets it, with its
        /// factory, if it is the current one.
        /// </summary>
        private void Drop(ICoreServiceContract channel)
        {
            // Null does occur: Call may fail before it has a channel, and an open may fail before
            // CreateChannel returns.
            if (channel == null)
                return;
            DuplexChannelFactory<ICoreServiceContract> factory = null;
            lock (m_lock)
            {
                // Only the current session clears shared state and reports Unavailable. A stale
                // channel, such as one raising a late Faulted event or a failed call still holding
                // an older session, is just aborted.
                if (ReferenceEquals(channel, m_channel))
                {
                    factory = m_factory;
                    m_channel = null;
                    m_factory = null;
                    m_registeredName = null;
                    SetStatus(CoreApiStatus.Unavailable);
                }
            }
            ((ICommunicationObject)channel).Abort();
            // factory is non-null only when the dropped channel was the current one.
            factory?.Abort();
        }

        /// <summary>
        /// Timer tick: reopens a lost session, or Pings an idle one to find out early that the
        /// service went away (a restarted service then gets this client's registration again).
        /// </summary>
        private void KeepConnected()
        {
            // A tick can outlast RetryInterval, because an open may take up to 10 s and a Ping up
            // to PingTimeout. A tick that finds the flag set returns at once instead of stacking
            // more work.
            if (Interlocked.Exchange(ref m_keepingConnected, 1) == 1)
                return;
            try
            {
                // Read once. If it changes afterwards, Drop's reference check keeps a failed Ping
                // on this channel from touching a newer session.
                ICoreServiceContract channel = m_channel;
                // With no session, a call that does nothing goes through GetChannel, which reopens
                // the session and registers ClientName again. GetChannel logs the first failure,
                // and the next tick tries again.
                if (channel == null)
                    Call(c => true);
                else if (Volatile.Read(ref m_pendingCalls) == 0 && DateTime.UtcNow - m_lastActivity > IdleInterval)
                {
                    // Reached only when no calls are pending and more than IdleInterval has passed
                    // since the last call finished.
                    var context = (IContextChannel)channel;
                    // OperationTimeout is set on the shared session, which is why finally puts it
                    // back whether or not the Ping succeeds.
                    context.OperationTimeout = PingTimeout;
                    try
                    {
                        // The channel is passed in, so a Ping never opens a session. If the Ping
                        // fails, Call drops this session; the next tick then reopens it, which
                        // also registers ClientName with a restarted service.
                        Call(c => c.Ping(), channel);
                    }
                    finally
                    {
                        context.OperationTimeout = CallTimeout;
                    }
                }
            }
            catch (Exception)
            {
                // Logged on the way; tried again on the next tick.
            }
            finally
            {
                // Cleared in finally so that one failed tick never stops later ones.
                Volatile.Write(ref m_keepingConnected, 0);
            }
        }

        private void SetStatus(CoreApiStatus status)
        {
            // The comparison and the store both happen under m_lock, so two threads setting the
            // same status raise only one event.
            lock (m_lock)
            {
                if (m_status == status)
                    return;
                m_status = status;
            }
            GLog.Info(string.Format("CoreService status: {0}", status));
            // Queued through Raise, so handlers run later on the thread pool, never inside
            // GetChannel's locked section.
            Raise(() => ApiStatusChanged, handler => handler(status));
        }

        /// <summary>
        /// Raises an event on the thread pool, in the order the service sent them, so that handlers
        /// may call the service again and a failing handler does not break the session.
        /// </summary>
        private void Raise<T>(Func<T> getHandler, Action<T> raise) where T : class
        {
            // m_eventLock keeps two callers from chaining onto the same tail, which would let
            // their handlers run concurrently or out of order.
            lock (m_eventLock)
            {
                // ContinueWith without options runs after the previous task however it ended, and
                // the catch below means no task in the chain faults anyway.
                m_events = m_events.ContinueWith(_ =>
                {
                    try
                    {
                        // The handler is read when the queued item runs, not when Raise is called,
                        // so a subscriber added in between still receives the event.
                        T handler = getHandler();
                        if (handler != null)
                            raise(handler);
                    }
                    catch (Exception e)
                    {
                        // Logged and swallowed: the next queued event still runs, and the callback
                        // that queued this one has already returned to the service.
                        GLog.Error("A CoreService event handler failed.");
                        GLog.Error(e);
                    }
                }, TaskScheduler.Default);
            }
        }

        #endregion

        /// <summary>
        /// Receives the service's callbacks and turns them into this class's events.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Single)]
        private sealed class CallbackSink : ICoreServiceCallbackContract
        {
            /// <summary>
            /// UseSynchronizationContext = false makes callbacks arrive on WCF's own threads rather
            /// than a UI thread, and ConcurrencyMode.Single lets only one run at a time. Each
            /// callback only queues work through Raise, so it returns at once.
            /// </summary>
            private readonly CoreService m_owner;

            public CallbackSink(CoreService owner)
            {
                m_owner = owner;
            }

            /// <summary>
            /// Every callback below only queues the matching event through Raise, passing its
            /// arguments on unchanged; none waits for handlers.
            /// </summary>
            public void OnAttachedDevicesRefreshFinished(CoreException error)
            {
                m_owner.Raise(() => m_owner.AttachedDevicesRefreshFinished, handler => handler(error));
            }

            public void OnDevicesAttached(List<CoreDeviceDto> knownDevicesJustAttached, List<CoreDeviceDto> newDevicesJustAttached)
            {
                m_owner.Raise(() => m_owner.DevicesAttached, handler => handler(knownDevicesJustAttached, newDevicesJustAttached));
            }

            public void OnDevicesAttachedV2(List<CoreDeviceDto> knownDevices, List<CoreDeviceDto> newDevices)
            {
                m_owner.Raise(() => m_owner.DevicesAttachedV2, handler => handler(knownDevices, newDevices));
            }

            public void OnUnsupportedDevicesAttached(List<CoreDeviceDto> devicesJustAttached)
            {
                m_owner.Raise(() => m_owner.UnsupportedDevicesAttached, handler => handler(devicesJustAttached));
            }

            public void OnDevicesDetached(List<CoreDeviceDto> devicesJustDetached)
            {
                // Clients listen to OnDevicesDetachedV2, which the service sends right after this one.
            }

            public void OnDevicesDetachedV2(List<CoreDeviceDto> known, List<CoreDeviceDto> unknown)
            {
                m_owner.Raise(() => m_owner.DevicesDetachedV2, handler => handler(known, unknown));
            }

            public void OnDevicesUpdated(List<CoreDeviceDto> devicesJustUpdated, List<CoreDeviceDetailRetrievalStatus> statuses)
            {
                m_owner.Raise(() => m_owner.DevicesUpdated, handler => handler(devicesJustUpdated, statuses));
            }

            public void OnDeviceUpdateRetrievalFinished(long unitId, List<CoreException> errors)
            {
                m_owner.Raise(() => m_owner.DeviceUpdateRetrievalFinished, handler => handler(unitId, errors));
            }

            public void OnGarageContentRetrievalFinished(CoreException error)
            {
                m_owner.Raise(() => m_owner.GarageContentRetrievalFinished, handler => handler(error));
            }

            public void OnUpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status)
            {
                m_owner.Raise(() => m_owner.UpdateStatusChanged, handler => handler(update, status));
            }

            public void OnDownloadProgress(CoreUpdateDto update, CoreDownloadStatusDto status)
            {
                m_owner.Raise(() => m_owner.DownloadProgress, handler => handler(update, status));
            }

            public void OnMessageReceived(CoreMessage message)
            {
                m_owner.Raise(() => m_owner.MessageReceived, handler => handler(message));
            }

            public void OnBandwidthCalculated(double bandwidth)
            {
                m_owner.Raise(() => m_owner.BandwidthCalculated, handler => handler(bandwidth));
            }

            public void OnAuthenticationFail(CoreException error)
            {
                m_owner.Raise(() => m_owner.AuthenticationFail, handler => handler(error));
            }

            public void OnRegisterDeviceFinished(long unitId, CoreSyncDeviceRegistrationDto result, CoreException error)
            {
                m_owner.Raise(() => m_owner.RegisterDeviceFinished, handler => handler(unitId, result, error));
            }

            public void OnSocialProfileRetrievalFinished(long unitId, CoreSocialProfileDto result, CoreException error)
            {
                m_owner.Raise(() => m_owner.SocialProfileRetrievalFinished, handler => handler(unitId, result, error));
            }

            public void OnSyncStatusChanged(long unitId, CoreSyncStatusDto syncStatus)
            {
                m_owner.Raise(() => m_owner.SyncStatusChanged, handler => handler(unitId, syncStatus));
            }

            public void OnSyncComplete(long unitId)
            {
                m_owner.Raise(() => m_owner.SyncComplete, handler => handler(unitId));
            }

            public void OnSyncAuthenticationFail(long unitId)
            {
                m_owner.Raise(() => m_owner.SyncAuthenticationFail, handler => handler(unitId));
            }

            /// <summary>
            /// Forwards to AntStickConnectionStatus.
            /// </summary>
            public void OnAntSickConnectionChanged(AntStickStatus status)
            {
                m_owner.Raise(() => m_owner.AntStickConnectionStatus, handler => handler(status));
            }

            public void OnInstallAppsFinished(InstallAppsRequest request, List<InstallAppsResponse> result, CoreException error)
            {
                m_owner.Raise(() => m_owner.InstallAppsFinished, handler => handler(request, result, error));
            }

            public void OnDownloadedAppsRetrievalFinished(long unitId, List<AppItem> result, CoreException error)
            {
                m_owner.Raise(() => m_owner.DownloadedAppsRetrievalFinished, handler => handler(unitId, result, error));
            }

            /// <summary>
            /// Forwards to CoreAppsAutoUpdateRetrievalFinished, the event a caller of
            /// BeginGetAppsAutoUpdate waits for.
            /// </summary>
            public void OnAppsAutoUpdateRetrievalFinished(long unitId, bool result, CoreException error)
            {
                m_owner.Raise(() => m_owner.CoreAppsAutoUpdateRetrievalFinished, handler => handler(unitId, result, error));
            }

            public void OnAppsIconsRetrievalFinished(List<string> appIds, List<AppIcon> result, CoreException error)
            {
                m_owner.Raise(() => m_owner.AppsIconsRetrievalFinished, handler => handler(appIds, result, error));
            }
        }
    }
}
