/*
 * Declares the duplex, session-based WCF operation set through which clients drive the core
 * service: device discovery and acceptance, update retrieval and installation, downloads,
 * settings, logs, OAuth, apps, sync and Connect actions. Most device operations key on a long unit
 * id, and most update operations key on a string update key. Several kinds of work are split into
 * a void Begin... call and separate getters for status or results, while six AsyncPattern pairs
 * each form one asynchronous operation. Every operation but Ping declares a CoreException fault,
 * and six also declare CoreWebException.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Messages;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// SessionMode.Required makes WCF refuse bindings that cannot carry a session, so every call
    /// through one proxy belongs to the same session. CallbackContract makes the contract duplex,
    /// so clients must open the channel with an ICoreServiceCallbackContract implementation, for
    /// example through DuplexChannelFactory, over a binding that supports duplex.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ICoreServiceCallbackContract))]
    public interface ICoreServiceContract
    {
        /// <summary>
        /// This is the only operation here with no fault contract, so its failures reach the client
        /// as untyped faults or communication exceptions, never as
        /// FaultException&lt;CoreException&gt;.
        /// </summary>
        [OperationContract]
        bool Ping();

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void BroadcastMessage(CoreMessage message);

        /// <summary>
        /// No callback address is passed. In a duplex session the service can get the caller's
        /// callback channel from the operation context, and the client name is the only explicit
        /// input.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void RegisterForCoreEvents(string clientName);

        /// <summary>
        /// Takes no arguments, so the calling session, not any parameter, determines which
        /// registration is meant.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void UnregisterForCoreEvents();

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void NotifyEventOccurred();

        //Notifications
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        [FaultContract(typeof(CoreWebException))]
        List<CoreNotificationDto> GetNotifications();

        // Core
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        DateTime GetLastApplicationCheckTime();

        /// <summary>
        /// One of the six operations that also declare CoreWebException, so callers should catch
        /// FaultException&lt;CoreWebException&gt; as well as FaultException&lt;CoreException&gt;.
        /// </summary>
        [FaultContract(typeof(CoreWebException))]
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreApplicationUpdateDto GetApplicationUpdate(string currentClientVersion, string appName, CacheBehavior cacheBehavior);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        string GetClientLanguage();

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetClientLanguage(string localeCode);

        // Garage
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        List<CoreGarageUpdateDto> GetGarageContent();

        /// <summary>
        /// Returns nothing to the caller. GetGarageContentRetrievalStatus and GetGarageContent are
        /// the getters that report on garage content, and like this call they take no key.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void BeginRetrievingGarageContentFromServer();

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreUpdateRetrievalStatus GetGarageContentRetrievalStatus();

        // Devices
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void BeginRefreshingAttachedDevices(bool includeIgnored);

        /// <summary>
        /// Takes no argument and does not echo the includeIgnored flag given to
        /// BeginRefreshingAttachedDevices.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreAttachedDevicesRefreshStatus GetAttachedDevicesRefreshStatus();

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreDeviceDto GetDevice(long unitId);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void IgnoreDevice(long unitId, bool permanent);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void AcceptNewDevice(long unitId);

        /// <summary>
        /// This is a separately named operation because WCF operation names must be unique within a
        /// contract. A plain overload of AcceptNewDevice would need an explicit OperationContract
        /// Name.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void AcceptNewDevices(List<long> unitIds);

        /// <summary>
        /// AsyncPattern joins this method and EndAcceptDevice into one WCF operation named
        /// AcceptDevice. The End method must stay without OperationContract and must receive the
        /// IAsyncResult returned here. Its return type becomes the operation's reply.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(CoreException))]
        IAsyncResult BeginAcceptDevice(long unitID, AsyncCallback callback, object state);

        /// <summary>
        /// Not an operation on its own. Call it with the IAsyncResult from BeginAcceptDevice,
        /// typically inside the supplied callback, to get the CoreDeviceDto reply.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        CoreDeviceDto EndAcceptDevice(IAsyncResult result);

        /// <summary>
        /// Same pattern for a list of unit ids. The reply arrives as one list from
        /// EndAcceptDevices, not per device.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(CoreException))]
        IAsyncResult BeginAcceptDevices(List<long> unitIDs, AsyncCallback callback, object state);

        [FaultContract(typeof(CoreException))]
        List<CoreDeviceDto> EndAcceptDevices(IAsyncResult result);

        /// <summary>
        /// Carries a client name besides the unit id; EndAuthenticateDevice yields the bool reply.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(CoreException))]
        IAsyncResult BeginAuthenticateDevice(long unitID, string clientName, AsyncCallback callback, object state);

        [FaultContract(typeof(CoreException))]
        bool EndAuthenticateDevice(IAsyncResult result);

        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(CoreException))]
        IAsyncResult BeginFactoryResetDevice(long unitID, AsyncCallback callback, object state);

        [FaultContract(typeof(CoreException))]
        bool EndFactoryResetDevice(IAsyncResult result);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void SetDeviceFriendlyName(long unitId, string friendlyName);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetDeviceLanguagePacks(long unitId, List<string> locales);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetDeviceRejectedMaps(long unitId, List<string> rejectedMaps);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void SetDeviceIsUpdateAutoStartEnabled(long unitId, bool isUpdateAutoStartEnabled);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetDeviceCanSendUsageData(long unitId, bool canSendUsageData);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void SetDeviceShouldAlwaysBackup(long unitId, bool shouldAlwaysBackup);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void SetDeviceHasSeenActivityTrackerError(long unitId, bool hasSeenActivityTrackerError);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetDeviceHistoricalTransferRate(long unitId, double transferRate);

        /// <summary>
        /// One generic setter keyed by a CoreSyncSetting value, instead of a dedicated method per
        /// flag like the SetDevice... calls above it.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetDeviceSyncSetting(long unitId, CoreSyncSetting setting, bool value);

        /// <summary>
        /// The default of false is filled in by the C# compiler at call sites that use this
        /// interface. Over the wire the flag is an ordinary parameter.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        List<CoreDeviceDto> GetAllDevices(bool includeUnsupported = false);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        List<CoreDeviceDto> GetNewDevices();

        /// <summary>
        /// The blacklist is given as full CoreDeviceDto objects, not unit ids. EndGetNewAntDevice
        /// yields a single CoreDeviceDto.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(CoreException))]
        IAsyncResult BeginGetNewAntDevice(List<CoreDeviceDto> blacklist, AsyncCallback callback, object state);

        [FaultContract(typeof(CoreException))]
        CoreDeviceDto EndGetNewAntDevice(IAsyncResult result);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void ForgetDevice(long unitId);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        DateTime GetLastSoftwareCheckTime(long unitId);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        DateTime GetLastMapCheckTime(long unitId);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        DateTime GetLastSyncTime(long unitId);

        /// <summary>
        /// Unlike the status getter that follows it, this also declares CoreWebException.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreWebException))]
        [FaultContract(typeof(CoreException))]
        List<CoreDeviceUpdateDto> GetDeviceUpdates(long unitId);

        /// <summary>
        /// Same split as the garage calls but per unit: this call, GetDeviceUpdateRetrievalStatus
        /// and GetDeviceUpdates all take the same unit id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void BeginRetrievingDeviceUpdatesFromServer(long unitId);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreUpdateRetrievalStatus GetDeviceUpdateRetrievalStatus(long unitId);

        [FaultContract(typeof(CoreWebException))]
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void RegisterContactForDevice(long unitId, string emailAddress, bool didOptIn);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void PostponeDeviceRegistration(long unitId);

        /// <summary>
        /// fitData and passKey travel as byte arrays inside the message, base64-encoded on text
        /// encodings. The storage type is the nested DeviceMountPoint.StorageType enum.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreDeviceDto MigrateAntDevice(long unitId, DeviceMountPoint.StorageType storageType, byte[] fitData, byte[] passKey, string friendlyName, CoreDeviceRegistrationState registrationState);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreDeviceDto MigrateXmlDevice(long unitId, string deviceXml, string friendlyName, CoreDeviceRegistrationState registrationState);

        /// <summary>
        /// Obsolete without the error flag only produces a compiler warning for C# callers. The
        /// attribute does not affect WCF dispatch, so this operation, with the same parameters as
        /// MigrateXmlDevice, stays callable remotely.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [Obsolete("Method has been moved to MigrateXmlDevice")]
        [OperationContract]
        CoreDeviceDto MigrateDeviceInfo(long unitId, string deviceXml, string friendlyName, CoreDeviceRegistrationState registrationState);

        /// <summary>
        /// Same start-and-query split for device details, keyed by the unit id that
        /// GetDeviceDetailRetrievalStatus also takes.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void BeginRetrievingDeviceDetailsFromServer(long unitId);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreDeviceDetailRetrievalStatus GetDeviceDetailRetrievalStatus(long unitId);

        /// <summary>
        /// WCF strips only the Begin prefix, so this operation is named GetSerialNumberAsync.
        /// Renaming either half breaks the pairing with EndGetSerialNumberAsync.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(CoreException))]
        IAsyncResult BeginGetSerialNumberAsync(long unitId, AsyncCallback callback, object state);

        [FaultContract(typeof(CoreException))]
        string EndGetSerialNumberAsync(IAsyncResult result);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void DisablePing();

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        bool IsAntStickConnected(bool forceRefresh);

        // Updates
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        List<CoreUpdateDto> GetAllKnownUpdates();

        /// <summary>
        /// From here on, update operations key on a string updateKey instead of a unit id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreUpdateDto GetUpdate(string updateKey);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreUpdateStatusDto GetUpdateStatus(string updateKey);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreUpdateOptionsDto GetUpdateOptions(string updateKey);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreUpdateDetailsDto GetUpdateDetails(string updateKey);

        /// <summary>
        /// Batch form of GetUpdateDetails: one list of keys in, one list of details back, in a
        /// single round trip.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        List<CoreUpdateDetailsDto> GetAllUpdateDetails(List<string> updateKeys);

        /// <summary>
        /// The options parameter has the type that GetUpdateOptions returns, so a caller can fetch
        /// options, change them and pass them back here.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void StartUpdate(string updateKey, CoreUpdateOptionsDto options);

        /// <summary>
        /// StopUpdate, CancelUpdate and DeleteUpdate return bool instead of void, so a refusal can
        /// be reported without a fault.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        bool StopUpdate(string updateKey);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        bool CancelUpdate(string updateKey);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        bool DeleteUpdate(string updateKey);

        /// <summary>
        /// partNumber defaults to null only at C# call sites. This operation also declares
        /// CoreWebException.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        [FaultContract(typeof(CoreWebException))]
        List<CoreUnlockDto> ActivateMapUpdate(string updateKey, string partNumber = null);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void CompleteMapUpdate(string updateKey);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void CompleteDeviceUpdate(string updateKey);

        /// <summary>
        /// Unlike the per-key calls above, this takes no key and reports a single bool for all
        /// active updates.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        bool StopActiveUpdates();

        // Customer
        [OperationContract]
        [FaultContract(typeof(CoreWebException))]
        [FaultContract(typeof(CoreException))]
        CoreCustomerDto AuthenticateLogIn(string language, string serviceTicket, string serviceUrl);

        // Download manager
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreDownloadScheduleDto GetDownloadSchedule();

        /// <summary>
        /// Takes the same CoreDownloadScheduleDto type that GetDownloadSchedule returns, so the
        /// schedule can be read, edited and written back whole.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetDownloadSchedule(CoreDownloadScheduleDto schedule);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreDownloadMode GetDownloadMode();

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetDownloadMode(CoreDownloadMode mode);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreProxySettingsDto GetProxySettings();

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetProxySettings(CoreProxySettingsDto proxySettings);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void PauseDownloads();

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void ResumeDownloads();

        /// <summary>
        /// BeginCalculatingBandwidth, declared next, returns nothing; this getter is the one that
        /// returns a bandwidth value.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        double GetLastKnownBandwidth();

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void BeginCalculatingBandwidth();

        // *** Core Settings ***
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        string GetDataDirectory();

        /// <summary>
        /// path defaults to null at C# call sites, so SetDataDirectory() sends an explicit null.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void SetDataDirectory(string path = null);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        GLogLevel GetLogLevel();

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetLogLevel(GLogLevel level);

        /// <summary>
        /// The whole log payload goes in one message as a byte array, so its size is limited by the
        /// binding's maximum received message size and reader quotas.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        int SendLogsToServer(byte[] logData, string referenceCode);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreLogCollectorResults CollectLogs();

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreOAuthDto GetOAuthToken(string url, string ticket);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreOAuthDto MigrateOAuthToken(string token);

        /// <summary>
        /// SetOAuthData and GetOAuthData key the CoreOAuthDto by unit id, so each device can hold
        /// its own token data.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void SetOAuthData(long unitId, CoreOAuthDto oauth);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreOAuthDto GetOAuthData(long unitId);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void BeginRetrievingAppsUpdatesFromServer(long unitId);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void BeginRetrievingDownloadedAppsFromServer(long unitId, AppType appType);

        /// <summary>
        /// App ids travel here as strings, while IIqApp exposes AppId as a Guid, so callers must
        /// convert between the two forms.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void BeginRetrievingAppsIconsFromServer(List<string> appIds);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void BeginInstallApps(InstallAppsRequest installAppsRequest);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        AppsResponse GetInstalledApps(GetInstalledAppsRequest request);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        AppsResponse UpdateInstalledApps(UpdateInstalledAppsRequest request);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void GetAppsAutoUpdateFromServer(long unitId);

        /// <summary>
        /// Returns bool instead of void, unlike GetAppsAutoUpdateFromServer just above, which
        /// returns nothing.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        bool SetAppsAutoUpdate(long unitId, bool autoUpdate);

        // *** Sync
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        void BeginRegisterDeviceWithConnect(long unitId, Sync.RegistrationOverrideOptions overrideOption);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void BeginRetrievingSocialProfileFromServer(long unitId);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        List<CoreSyncStatusDto> GetSyncStatusesForDevice(long unitId);

        /// <summary>
        /// Narrows GetSyncStatusesForDevice to the single status for one CoreSyncType.
        /// </summary>
        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreSyncStatusDto GetSyncStatus(long unitId, CoreSyncType type);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        bool StartSync(long unitId, bool userInitiated, bool updateFirmware);

        // *** Connect
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        CoreConnectAccountDto GetConnectAccount(long unitId);

        /// <summary>
        /// Sends the same CoreWellnessDataDto type that GetWellnessDataFromConnect returns, so the
        /// data can round-trip.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        bool SendWellnessDataToConnect(long unitId, CoreWellnessDataDto wellnessData);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        CoreWellnessDataDto GetWellnessDataFromConnect(long unitId);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        void SendTimezoneToConnect(long unitId);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        string GetAuthenticatedConnectUrl(long unitId);

        /// <summary>
        /// Takes the flag before the unit id, unlike its neighbours, so positional callers must
        /// keep this order.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        bool SetDeviceRetiredStatusOnConnect(bool isRetired, long unitId);

        [FaultContract(typeof(CoreException))]
        [OperationContract]
        bool SetDeviceWifiStatusOnConnect(long unitId, bool isWifiSetup);

        [OperationContract]
        [FaultContract(typeof(CoreException))]
        bool DeleteDeviceFromConnect(long unitId);

        /// <summary>
        /// The language is the nested CoreConstants.ConnectDeviceLanguage enum, not a locale string
        /// as in SetClientLanguage.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CoreException))]
        bool SetDeviceLanguageOnConnect(long unitId, CoreConstants.ConnectDeviceLanguage language);
    }
}
