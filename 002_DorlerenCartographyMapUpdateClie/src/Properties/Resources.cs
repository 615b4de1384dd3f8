/*
 * Exposes each text key in the embedded resources as a static read-only property that fetches the
 * string on every read. The ResourceManager is built on first use and then reused. Every property
 * passes the shared Culture to GetString, so one assignment to Culture changes the language of all
 * later reads. No strings are cached here; the only caching is what ResourceManager keeps per
 * culture.
 */
using System.Globalization;
using System.Resources;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Properties
{
    /// <summary>
    /// Strongly-typed access to the texts in Resources.resx, looked up for Culture (the current UI
    /// culture when null) and falling back to the neutral texts. Texts with {0}-style
    /// placeholders are format strings.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs; nothing else assigns it.
        /// </summary>
        private static ResourceManager s_resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                // The null test puts off building the manager until a text is first needed, so
                // merely loading the class does no resource work.
                if (s_resourceManager == null)
                {
                    // The base name must equal the manifest name of the embedded resources, which
                    // is the namespace plus "Resources". If it differs, the first GetString throws
                    // MissingManifestResourceException rather than returning null. Texts for a
                    // specific culture are searched in satellite assemblies of the assembly that
                    // holds this class.
                    s_resourceManager = new ResourceManager("Dorleren.Cartography.MapUpdate.Client.renu.Properties.Resources", typeof(Resources).Assembly);
                }
                return s_resourceManager;
            }
        }

        /// <summary>
        /// Each property reads this afresh, so a change affects strings fetched afterwards but not
        /// ones a caller already holds. When it is null, GetString uses the calling thread's
        /// CurrentUICulture at that moment, so threads with different UI cultures can get different
        /// texts.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Every property follows this pattern. The key string is the property name spelled
        /// exactly, and the lookup is case-sensitive. Renaming a property does no harm to the
        /// lookup, but changing its key string without changing the resx entry does.
        /// </summary>
        public static string About { get { return ResourceManager.GetString("About", Culture); } }

        public static string Accept { get { return ResourceManager.GetString("Accept", Culture); } }

        public static string Activities { get { return ResourceManager.GetString("Activities", Culture); } }

        public static string ActivitySummary { get { return ResourceManager.GetString("ActivitySummary", Culture); } }

        /// <summary>
        /// When no culture in the fallback chain has the key, GetString returns null, so the caller
        /// gets null rather than an exception.
        /// </summary>
        public static string ActivityTrackerSyncConflictError { get { return ResourceManager.GetString("ActivityTrackerSyncConflictError", Culture); } }

        public static string AddADevice { get { return ResourceManager.GetString("AddADevice", Culture); } }

        public static string AddNetwork { get { return ResourceManager.GetString("AddNetwork", Culture); } }

        public static string AddNewDevice { get { return ResourceManager.GetString("AddNewDevice", Culture); } }

        public static string AdvancedSection { get { return ResourceManager.GetString("AdvancedSection", Culture); } }

        public static string Alert { get { return ResourceManager.GetString("Alert", Culture); } }

        public static string Allow { get { return ResourceManager.GetString("Allow", Culture); } }

        public static string AllowPairing { get { return ResourceManager.GetString("AllowPairing", Culture); } }

        public static string AllowPairingInfo { get { return ResourceManager.GetString("AllowPairingInfo", Culture); } }

        public static string AlwaysBackup { get { return ResourceManager.GetString("AlwaysBackup", Culture); } }

        public static string Am { get { return ResourceManager.GetString("Am", Culture); } }

        public static string AntAgentDetected { get { return ResourceManager.GetString("AntAgentDetected", Culture); } }

        public static string AntHelpBody { get { return ResourceManager.GetString("AntHelpBody", Culture); } }

        public static string AntHelpTitle { get { return ResourceManager.GetString("AntHelpTitle", Culture); } }

        public static string AppClosingCaption { get { return ResourceManager.GetString("AppClosingCaption", Culture); } }

        public static string AppCounterMessage { get { return ResourceManager.GetString("AppCounterMessage", Culture); } }

        public static string Applications { get { return ResourceManager.GetString("Applications", Culture); } }

        public static string ApplicationsLower { get { return ResourceManager.GetString("ApplicationsLower", Culture); } }

        public static string ApplicationUpdatePending { get { return ResourceManager.GetString("ApplicationUpdatePending", Culture); } }

        public static string ApplicationUpToDate { get { return ResourceManager.GetString("ApplicationUpToDate", Culture); } }

        public static string ApplyChanges { get { return ResourceManager.GetString("ApplyChanges", Culture); } }

        public static string ApplyChangesBody { get { return ResourceManager.GetString("ApplyChangesBody", Culture); } }

        public static string AppManagementTextSettings { get { return ResourceManager.GetString("AppManagementTextSettings", Culture); } }

        public static string Apps { get { return ResourceManager.GetString("Apps", Culture); } }

        public static string AppsAutoUpdate { get { return ResourceManager.GetString("AppsAutoUpdate", Culture); } }

        public static string AppsUpdateMultiple { get { return ResourceManager.GetString("AppsUpdateMultiple", Culture); } }

        public static string AppsUpdateSingle { get { return ResourceManager.GetString("AppsUpdateSingle", Culture); } }

        public static string AttachDevice { get { return ResourceManager.GetString("AttachDevice", Culture); } }

        public static string AutoInstall { get { return ResourceManager.GetString("AutoInstall", Culture); } }

        public static string AviationUpdates { get { return ResourceManager.GetString("AviationUpdates", Culture); } }

        public static string AviationUpdatesButton { get { return ResourceManager.GetString("AviationUpdatesButton", Culture); } }

        public static string AviationUpdatesMessage { get { return ResourceManager.GetString("AviationUpdatesMessage", Culture); } }

        public static string Back { get { return ResourceManager.GetString("Back", Culture); } }

        public static string BackingUpDevice { get { return ResourceManager.GetString("BackingUpDevice", Culture); } }

        public static string BackToTop { get { return ResourceManager.GetString("BackToTop", Culture); } }

        public static string BackupComplete { get { return ResourceManager.GetString("BackupComplete", Culture); } }

        public static string BackupError { get { return ResourceManager.GetString("BackupError", Culture); } }

        public static string BackUpNow { get { return ResourceManager.GetString("BackUpNow", Culture); } }

        public static string BackupSection { get { return ResourceManager.GetString("BackupSection", Culture); } }

        /// <summary>
        /// With Culture set to de-AT, GetString first tries the de-AT resources, then de, then the
        /// neutral resources in the main assembly, and returns the first match.
        /// </summary>
        public static string BloodPressure { get { return ResourceManager.GetString("BloodPressure", Culture); } }

        public static string BroadcastDefinitions { get { return ResourceManager.GetString("BroadcastDefinitions", Culture); } }

        public static string Browse { get { return ResourceManager.GetString("Browse", Culture); } }

        public static string Cancel { get { return ResourceManager.GetString("Cancel", Culture); } }

        public static string CancelConfirm { get { return ResourceManager.GetString("CancelConfirm", Culture); } }

        public static string ChangeAccount { get { return ResourceManager.GetString("ChangeAccount", Culture); } }

        public static string ChangeNotes { get { return ResourceManager.GetString("ChangeNotes", Culture); } }

        public static string ChangeProxySettings { get { return ResourceManager.GetString("ChangeProxySettings", Culture); } }

        public static string CheckForAppUpdates { get { return ResourceManager.GetString("CheckForAppUpdates", Culture); } }

        public static string CheckForUpdates { get { return ResourceManager.GetString("CheckForUpdates", Culture); } }

        public static string CheckingUpdates { get { return ResourceManager.GetString("CheckingUpdates", Culture); } }

        public static string ClearSelections { get { return ResourceManager.GetString("ClearSelections", Culture); } }

        public static string CloseApplication { get { return ResourceManager.GetString("CloseApplication", Culture); } }

        public static string CloseButtonText { get { return ResourceManager.GetString("CloseButtonText", Culture); } }

        public static string ConfirmStopBody { get { return ResourceManager.GetString("ConfirmStopBody", Culture); } }

        public static string ConnectDevice { get { return ResourceManager.GetString("ConnectDevice", Culture); } }

        public static string ConnectToLinkAccount { get { return ResourceManager.GetString("ConnectToLinkAccount", Culture); } }

        public static string ConnectToManageNetworks { get { return ResourceManager.GetString("ConnectToManageNetworks", Culture); } }

        public static string Continue { get { return ResourceManager.GetString("Continue", Culture); } }

        public static string ContinueUpdates { get { return ResourceManager.GetString("ContinueUpdates", Culture); } }

        public static string CoreServiceStopped { get { return ResourceManager.GetString("CoreServiceStopped", Culture); } }

        public static string Courses { get { return ResourceManager.GetString("Courses", Culture); } }

        public static string CreateAccount { get { return ResourceManager.GetString("CreateAccount", Culture); } }

        public static string DailyAlert { get { return ResourceManager.GetString("DailyAlert", Culture); } }

        public static string DataFields { get { return ResourceManager.GetString("DataFields", Culture); } }

        public static string DataFieldsLower { get { return ResourceManager.GetString("DataFieldsLower", Culture); } }

        public static string Debug { get { return ResourceManager.GetString("Debug", Culture); } }

        public static string Decline { get { return ResourceManager.GetString("Decline", Culture); } }

        public static string DeleteActivitiesBody { get { return ResourceManager.GetString("DeleteActivitiesBody", Culture); } }

        public static string DeleteActivitiesTitle { get { return ResourceManager.GetString("DeleteActivitiesTitle", Culture); } }

        public static string DeleteBackups { get { return ResourceManager.GetString("DeleteBackups", Culture); } }

        public static string DeleteDevice { get { return ResourceManager.GetString("DeleteDevice", Culture); } }

        public static string DeleteDeviceBody { get { return ResourceManager.GetString("DeleteDeviceBody", Culture); } }

        public static string DeviceAdded { get { return ResourceManager.GetString("DeviceAdded", Culture); } }

        public static string DeviceConnectionRequired { get { return ResourceManager.GetString("DeviceConnectionRequired", Culture); } }

        public static string DeviceInfoSection { get { return ResourceManager.GetString("DeviceInfoSection", Culture); } }

        public static string DeviceNeedsRestart { get { return ResourceManager.GetString("DeviceNeedsRestart", Culture); } }

        public static string DeviceNotCompatible { get { return ResourceManager.GetString("DeviceNotCompatible", Culture); } }

        public static string DeviceRestartWillBeRequired { get { return ResourceManager.GetString("DeviceRestartWillBeRequired", Culture); } }

        public static string DevicesAdded { get { return ResourceManager.GetString("DevicesAdded", Culture); } }

        public static string Done { get { return ResourceManager.GetString("Done", Culture); } }

        public static string DoNotDisconnect { get { return ResourceManager.GetString("DoNotDisconnect", Culture); } }

        public static string DoNotDisconnectBody { get { return ResourceManager.GetString("DoNotDisconnectBody", Culture); } }

        public static string DontAllow { get { return ResourceManager.GetString("DontAllow", Culture); } }

        public static string DontApply { get { return ResourceManager.GetString("DontApply", Culture); } }

        public static string DorlerenConnectSection { get { return ResourceManager.GetString("DorlerenConnectSection", Culture); } }

        public static string DorlerenModeSupport { get { return ResourceManager.GetString("DorlerenModeSupport", Culture); } }

        public static string Download { get { return ResourceManager.GetString("Download", Culture); } }

        public static string DownloadedApps { get { return ResourceManager.GetString("DownloadedApps", Culture); } }

        public static string DownloadedDataFields { get { return ResourceManager.GetString("DownloadedDataFields", Culture); } }

        public static string DownloadedWatchFaces { get { return ResourceManager.GetString("DownloadedWatchFaces", Culture); } }

        public static string DownloadedWidgets { get { return ResourceManager.GetString("DownloadedWidgets", Culture); } }

        public static string DownloadOnetimeInstructions { get { return ResourceManager.GetString("DownloadOnetimeInstructions", Culture); } }

        public static string DownloadPathChangeMessage { get { return ResourceManager.GetString("DownloadPathChangeMessage", Culture); } }

        public static string DownloadPathFailedMessage { get { return ResourceManager.GetString("DownloadPathFailedMessage", Culture); } }

        public static string Edit { get { return ResourceManager.GetString("Edit", Culture); } }

        public static string EditNicknameButton { get { return ResourceManager.GetString("EditNicknameButton", Culture); } }

        public static string Email { get { return ResourceManager.GetString("Email", Culture); } }

        /// <summary>
        /// If an entry under a key holds a non-string resource, GetString throws
        /// InvalidOperationException instead of returning it.
        /// </summary>
        public static string Error { get { return ResourceManager.GetString("Error", Culture); } }

        public static string ErrorCoreServiceStartUpdateFailed { get { return ResourceManager.GetString("ErrorCoreServiceStartUpdateFailed", Culture); } }

        public static string ErrorCoreServiceUnknown { get { return ResourceManager.GetString("ErrorCoreServiceUnknown", Culture); } }

        public static string ErrorDownload403 { get { return ResourceManager.GetString("ErrorDownload403", Culture); } }

        public static string ErrorDownload417 { get { return ResourceManager.GetString("ErrorDownload417", Culture); } }

        public static string ErrorDownloadGeneric { get { return ResourceManager.GetString("ErrorDownloadGeneric", Culture); } }

        public static string ErrorDownloadUnknown { get { return ResourceManager.GetString("ErrorDownloadUnknown", Culture); } }

        public static string ErrorGenericServer { get { return ResourceManager.GetString("ErrorGenericServer", Culture); } }

        public static string ErrorInstallingManyItems { get { return ResourceManager.GetString("ErrorInstallingManyItems", Culture); } }

        public static string ErrorInstallingOneItem { get { return ResourceManager.GetString("ErrorInstallingOneItem", Culture); } }

        public static string ErrorInternetBlocked { get { return ResourceManager.GetString("ErrorInternetBlocked", Culture); } }

        public static string ErrorMapActivationFailed { get { return ResourceManager.GetString("ErrorMapActivationFailed", Culture); } }

        public static string ErrorMapBuildFailed { get { return ResourceManager.GetString("ErrorMapBuildFailed", Culture); } }

        public static string ErrorMapComputerInstallElevateFailed { get { return ResourceManager.GetString("ErrorMapComputerInstallElevateFailed", Culture); } }

        public static string ErrorMapComputerInstallMsiFailed { get { return ResourceManager.GetString("ErrorMapComputerInstallMsiFailed", Culture); } }

        public static string ErrorMapMultipleImages { get { return ResourceManager.GetString("ErrorMapMultipleImages", Culture); } }

        public static string ErrorMapUnknown { get { return ResourceManager.GetString("ErrorMapUnknown", Culture); } }

        public static string ErrorProxyAuthentication { get { return ResourceManager.GetString("ErrorProxyAuthentication", Culture); } }

        public static string ErrorSyncing { get { return ResourceManager.GetString("ErrorSyncing", Culture); } }

        public static string ErrorSyncingPartial { get { return ResourceManager.GetString("ErrorSyncingPartial", Culture); } }

        public static string ErrorTransferDeviceDisconnected { get { return ResourceManager.GetString("ErrorTransferDeviceDisconnected", Culture); } }

        public static string ErrorTransferDeviceFull { get { return ResourceManager.GetString("ErrorTransferDeviceFull", Culture); } }

        public static string ErrorTransferPcFull { get { return ResourceManager.GetString("ErrorTransferPcFull", Culture); } }

        public static string ErrorTransferRestoreFirmwareNotFound { get { return ResourceManager.GetString("ErrorTransferRestoreFirmwareNotFound", Culture); } }

        public static string ErrorTransferUnknown { get { return ResourceManager.GetString("ErrorTransferUnknown", Culture); } }

        public static string ErrorTransferWriteBlock { get { return ResourceManager.GetString("ErrorTransferWriteBlock", Culture); } }

        public static string EulaTitle { get { return ResourceManager.GetString("EulaTitle", Culture); } }

        public static string Extras { get { return ResourceManager.GetString("Extras", Culture); } }

        public static string Faqs { get { return ResourceManager.GetString("Faqs", Culture); } }

        public static string Files { get { return ResourceManager.GetString("Files", Culture); } }

        public static string Finalizing { get { return ResourceManager.GetString("Finalizing", Culture); } }

        public static string FirstSyncMessage { get { return ResourceManager.GetString("FirstSyncMessage", Culture); } }

        public static string FitFile { get { return ResourceManager.GetString("FitFile", Culture); } }

        public static string FitFileMonitoringB { get { return ResourceManager.GetString("FitFileMonitoringB", Culture); } }

        public static string FleetRunningMessage { get { return ResourceManager.GetString("FleetRunningMessage", Culture); } }

        public static string FleetRunningTitle { get { return ResourceManager.GetString("FleetRunningTitle", Culture); } }

        public static string Friday { get { return ResourceManager.GetString("Friday", Culture); } }

        public static string GarageAll { get { return ResourceManager.GetString("GarageAll", Culture); } }

        public static string GarageBundles { get { return ResourceManager.GetString("GarageBundles", Culture); } }

        public static string GarageVehicles { get { return ResourceManager.GetString("GarageVehicles", Culture); } }

        public static string GarageVoices { get { return ResourceManager.GetString("GarageVoices", Culture); } }

        public static string GetMoreApps { get { return ResourceManager.GetString("GetMoreApps", Culture); } }

        /// <summary>
        /// ResourceManager loads a culture's resource set once and keeps it, so repeated reads of
        /// any property here are lookups in memory, not reloads.
        /// </summary>
        public static string Gigabyte { get { return ResourceManager.GetString("Gigabyte", Culture); } }

        public static string Glucose { get { return ResourceManager.GetString("Glucose", Culture); } }

        public static string Goals { get { return ResourceManager.GetString("Goals", Culture); } }

        public static string GolfMaps { get { return ResourceManager.GetString("GolfMaps", Culture); } }

        public static string GoToDorlerenConnect { get { return ResourceManager.GetString("GoToDorlerenConnect", Culture); } }

        public static string HasUpdates { get { return ResourceManager.GetString("HasUpdates", Culture); } }

        public static string Help { get { return ResourceManager.GetString("Help", Culture); } }

        public static string HelpGettingManualsListError { get { return ResourceManager.GetString("HelpGettingManualsListError", Culture); } }

        public static string HelpHowToDetectDevice { get { return ResourceManager.GetString("HelpHowToDetectDevice", Culture); } }

        public static string Hours { get { return ResourceManager.GetString("Hours", Culture); } }

        public static string HoursRemaining { get { return ResourceManager.GetString("HoursRemaining", Culture); } }

        public static string Ignore { get { return ResourceManager.GetString("Ignore", Culture); } }

        public static string Install { get { return ResourceManager.GetString("Install", Culture); } }

        public static string InstallAll { get { return ResourceManager.GetString("InstallAll", Culture); } }

        public static string InstalledApps { get { return ResourceManager.GetString("InstalledApps", Culture); } }

        public static string InstalledDataFields { get { return ResourceManager.GetString("InstalledDataFields", Culture); } }

        public static string InstalledWatchFaces { get { return ResourceManager.GetString("InstalledWatchFaces", Culture); } }

        public static string InstalledWidgets { get { return ResourceManager.GetString("InstalledWidgets", Culture); } }

        public static string InstallingCount { get { return ResourceManager.GetString("InstallingCount", Culture); } }

        public static string InstallingCountSingle { get { return ResourceManager.GetString("InstallingCountSingle", Culture); } }

        public static string InsufficientDriveSpaceCopy { get { return ResourceManager.GetString("InsufficientDriveSpaceCopy", Culture); } }

        public static string KBpersecond { get { return ResourceManager.GetString("KBpersecond", Culture); } }

        public static string KeepDeviceWithin3Meters { get { return ResourceManager.GetString("KeepDeviceWithin3Meters", Culture); } }

        public static string KeepOnConnect { get { return ResourceManager.GetString("KeepOnConnect", Culture); } }

        public static string KeepRunning { get { return ResourceManager.GetString("KeepRunning", Culture); } }

        public static string Kilobyte { get { return ResourceManager.GetString("Kilobyte", Culture); } }

        public static string LanguageFiles { get { return ResourceManager.GetString("LanguageFiles", Culture); } }

        public static string LaunchOnConnect { get { return ResourceManager.GetString("LaunchOnConnect", Culture); } }

        public static string LearnMoreGolf { get { return ResourceManager.GetString("LearnMoreGolf", Culture); } }

        public static string LinkAccount { get { return ResourceManager.GetString("LinkAccount", Culture); } }

        public static string LoadingDeviceInfo { get { return ResourceManager.GetString("LoadingDeviceInfo", Culture); } }

        public static string Locations { get { return ResourceManager.GetString("Locations", Culture); } }

        public static string Login { get { return ResourceManager.GetString("Login", Culture); } }

        public static string Map { get { return ResourceManager.GetString("Map", Culture); } }

        public static string MapsAreUpToDate { get { return ResourceManager.GetString("MapsAreUpToDate", Culture); } }

        public static string MapUpdateMultiple { get { return ResourceManager.GetString("MapUpdateMultiple", Culture); } }

        public static string MapUpdateSingle { get { return ResourceManager.GetString("MapUpdateSingle", Culture); } }

        public static string MarketingOptIn { get { return ResourceManager.GetString("MarketingOptIn", Culture); } }

        public static string MBpersecond { get { return ResourceManager.GetString("MBpersecond", Culture); } }

        public static string Megabyte { get { return ResourceManager.GetString("Megabyte", Culture); } }

        public static string Minute { get { return ResourceManager.GetString("Minute", Culture); } }

        public static string MinuteRemaining { get { return ResourceManager.GetString("MinuteRemaining", Culture); } }

        public static string MinutesRemaining { get { return ResourceManager.GetString("MinutesRemaining", Culture); } }

        public static string Monday { get { return ResourceManager.GetString("Monday", Culture); } }

        public static string Monitoring { get { return ResourceManager.GetString("Monitoring", Culture); } }

        public static string MonitoringDaily { get { return ResourceManager.GetString("MonitoringDaily", Culture); } }

        public static string MoreTimeRemaining { get { return ResourceManager.GetString("MoreTimeRemaining", Culture); } }

        public static string MultipleDevicesFound { get { return ResourceManager.GetString("MultipleDevicesFound", Culture); } }

        public static string NavigationTextDevice { get { return ResourceManager.GetString("NavigationTextDevice", Culture); } }

        public static string NetworkBlocked { get { return ResourceManager.GetString("NetworkBlocked", Culture); } }

        public static string NetworkName { get { return ResourceManager.GetString("NetworkName", Culture); } }

        public static string NewDeviceFound { get { return ResourceManager.GetString("NewDeviceFound", Culture); } }

        public static string NewDeviceHelpBody { get { return ResourceManager.GetString("NewDeviceHelpBody", Culture); } }

        public static string NewDeviceHelpSuccess { get { return ResourceManager.GetString("NewDeviceHelpSuccess", Culture); } }

        public static string No { get { return ResourceManager.GetString("No", Culture); } }

        public static string NoAppsInstalled { get { return ResourceManager.GetString("NoAppsInstalled", Culture); } }

        public static string NoAppUpdate { get { return ResourceManager.GetString("NoAppUpdate", Culture); } }

        public static string NoDeviceFound { get { return ResourceManager.GetString("NoDeviceFound", Culture); } }

        public static string NoDeviceFoundAnt { get { return ResourceManager.GetString("NoDeviceFoundAnt", Culture); } }

        public static string NoDeviceFoundNoAntStick { get { return ResourceManager.GetString("NoDeviceFoundNoAntStick", Culture); } }

        public static string NoInternet { get { return ResourceManager.GetString("NoInternet", Culture); } }

        public static string NoSpaceDeviceBody { get { return ResourceManager.GetString("NoSpaceDeviceBody", Culture); } }

        public static string NotificationCritical { get { return ResourceManager.GetString("NotificationCritical", Culture); } }

        public static string NotificationImportant { get { return ResourceManager.GetString("NotificationImportant", Culture); } }

        public static string NotificationInfo { get { return ResourceManager.GetString("NotificationInfo", Culture); } }

        public static string OkButton { get { return ResourceManager.GetString("OkButton", Culture); } }

        public static string OpenMapUpdater { get { return ResourceManager.GetString("OpenMapUpdater", Culture); } }

        public static string OvernightMilitary { get { return ResourceManager.GetString("OvernightMilitary", Culture); } }

        public static string OvernightStandard { get { return ResourceManager.GetString("OvernightStandard", Culture); } }

        public static string Pairing { get { return ResourceManager.GetString("Pairing", Culture); } }

        public static string PairingFailed { get { return ResourceManager.GetString("PairingFailed", Culture); } }

        public static string PairingFailedInfo { get { return ResourceManager.GetString("PairingFailedInfo", Culture); } }

        public static string PairingFailedVivoInfo { get { return ResourceManager.GetString("PairingFailedVivoInfo", Culture); } }

        public static string ParingWait { get { return ResourceManager.GetString("ParingWait", Culture); } }

        public static string PasskeyFailed { get { return ResourceManager.GetString("PasskeyFailed", Culture); } }

        public static string PasskeyFailedInfo { get { return ResourceManager.GetString("PasskeyFailedInfo", Culture); } }

        public static string Password { get { return ResourceManager.GetString("Password", Culture); } }

        public static string PermissionCommunications { get { return ResourceManager.GetString("PermissionCommunications", Culture); } }

        public static string PermissionFit { get { return ResourceManager.GetString("PermissionFit", Culture); } }

        public static string PermissionPositioning { get { return ResourceManager.GetString("PermissionPositioning", Culture); } }

        public static string PermissionsBody { get { return ResourceManager.GetString("PermissionsBody", Culture); } }

        public static string PermissionSensor { get { return ResourceManager.GetString("PermissionSensor", Culture); } }

        public static string PermissionSteps { get { return ResourceManager.GetString("PermissionSteps", Culture); } }

        public static string PermissionUserProfile { get { return ResourceManager.GetString("PermissionUserProfile", Culture); } }

        public static string PersonalRecords { get { return ResourceManager.GetString("PersonalRecords", Culture); } }

        public static string Play { get { return ResourceManager.GetString("Play", Culture); } }

        public static string PleaseStandBy { get { return ResourceManager.GetString("PleaseStandBy", Culture); } }

        public static string PleaseStandByBackup { get { return ResourceManager.GetString("PleaseStandByBackup", Culture); } }

        public static string PleaseStandByUpdate { get { return ResourceManager.GetString("PleaseStandByUpdate", Culture); } }

        /// <summary>
        /// No property has a setter. A returned text changes only through Culture or through the
        /// resources built into the assemblies.
        /// </summary>
        public static string Pm { get { return ResourceManager.GetString("Pm", Culture); } }

        public static string Preloaded { get { return ResourceManager.GetString("Preloaded", Culture); } }

        public static string Preview { get { return ResourceManager.GetString("Preview", Culture); } }

        public static string PrivacyStatement { get { return ResourceManager.GetString("PrivacyStatement", Culture); } }

        public static string ProductKey { get { return ResourceManager.GetString("ProductKey", Culture); } }

        public static string ProductKeyInvalid { get { return ResourceManager.GetString("ProductKeyInvalid", Culture); } }

        public static string ProductKeyValidConfirm { get { return ResourceManager.GetString("ProductKeyValidConfirm", Culture); } }

        public static string ProductKeyValidNoLogs { get { return ResourceManager.GetString("ProductKeyValidNoLogs", Culture); } }

        public static string Proxy { get { return ResourceManager.GetString("Proxy", Culture); } }

        public static string ProxyAuthenticationRequired { get { return ResourceManager.GetString("ProxyAuthenticationRequired", Culture); } }

        public static string ProxyHost { get { return ResourceManager.GetString("ProxyHost", Culture); } }

        public static string ProxyPort { get { return ResourceManager.GetString("ProxyPort", Culture); } }

        public static string PurchasableMapButton { get { return ResourceManager.GetString("PurchasableMapButton", Culture); } }

        public static string PurchasableMapMessage { get { return ResourceManager.GetString("PurchasableMapMessage", Culture); } }

        public static string Quit { get { return ResourceManager.GetString("Quit", Culture); } }

        public static string RawData { get { return ResourceManager.GetString("RawData", Culture); } }

        public static string ReAuthenticate { get { return ResourceManager.GetString("ReAuthenticate", Culture); } }

        public static string Refresh { get { return ResourceManager.GetString("Refresh", Culture); } }

        public static string RegisterDevice { get { return ResourceManager.GetString("RegisterDevice", Culture); } }

        public static string RegistrationIntroAssociated { get { return ResourceManager.GetString("RegistrationIntroAssociated", Culture); } }

        public static string RegistrationIntroNotAssociated { get { return ResourceManager.GetString("RegistrationIntroNotAssociated", Culture); } }

        public static string Reinstall { get { return ResourceManager.GetString("Reinstall", Culture); } }

        public static string ReinstallChangeMap { get { return ResourceManager.GetString("ReinstallChangeMap", Culture); } }

        public static string ReinstallMap { get { return ResourceManager.GetString("ReinstallMap", Culture); } }

        public static string Remove { get { return ResourceManager.GetString("Remove", Culture); } }

        public static string RemoveFromConnect { get { return ResourceManager.GetString("RemoveFromConnect", Culture); } }

        public static string RequiredAppUpdateMessage { get { return ResourceManager.GetString("RequiredAppUpdateMessage", Culture); } }

        public static string RequiresConnectLogin { get { return ResourceManager.GetString("RequiresConnectLogin", Culture); } }

        public static string RequiresReAuthentication { get { return ResourceManager.GetString("RequiresReAuthentication", Culture); } }

        public static string ResetPath { get { return ResourceManager.GetString("ResetPath", Culture); } }

        public static string RestartInstructions { get { return ResourceManager.GetString("RestartInstructions", Culture); } }

        public static string Restore { get { return ResourceManager.GetString("Restore", Culture); } }

        public static string RestoreComplete { get { return ResourceManager.GetString("RestoreComplete", Culture); } }

        public static string RetireOnConnect { get { return ResourceManager.GetString("RetireOnConnect", Culture); } }

        public static string Retry { get { return ResourceManager.GetString("Retry", Culture); } }

        public static string SafeToWalkAway { get { return ResourceManager.GetString("SafeToWalkAway", Culture); } }

        public static string Saturday { get { return ResourceManager.GetString("Saturday", Culture); } }

        public static string SaveButton { get { return ResourceManager.GetString("SaveButton", Culture); } }

        public static string ScanForDevice { get { return ResourceManager.GetString("ScanForDevice", Culture); } }

        public static string ScannedNetworks { get { return ResourceManager.GetString("ScannedNetworks", Culture); } }

        public static string Schedules { get { return ResourceManager.GetString("Schedules", Culture); } }

        public static string SearchingForDevice { get { return ResourceManager.GetString("SearchingForDevice", Culture); } }

        public static string SearchManuals { get { return ResourceManager.GetString("SearchManuals", Culture); } }

        public static string Security { get { return ResourceManager.GetString("Security", Culture); } }

        public static string SendUsageData { get { return ResourceManager.GetString("SendUsageData", Culture); } }

        public static string Settings { get { return ResourceManager.GetString("Settings", Culture); } }

        public static string ShowBackupLocation { get { return ResourceManager.GetString("ShowBackupLocation", Culture); } }

        public static string Skip { get { return ResourceManager.GetString("Skip", Culture); } }

        public static string SlotErrorBody { get { return ResourceManager.GetString("SlotErrorBody", Culture); } }

        public static string SoftwareIsUpToDate { get { return ResourceManager.GetString("SoftwareIsUpToDate", Culture); } }

        public static string SoftwareUpdateMultiple { get { return ResourceManager.GetString("SoftwareUpdateMultiple", Culture); } }

        public static string SoftwareUpdateSingle { get { return ResourceManager.GetString("SoftwareUpdateSingle", Culture); } }

        public static string Sports { get { return ResourceManager.GetString("Sports", Culture); } }

        public static string SSOCreateAccountOrLoginBody { get { return ResourceManager.GetString("SSOCreateAccountOrLoginBody", Culture); } }

        public static string SSOGenericLinkAccountOrSkipBody { get { return ResourceManager.GetString("SSOGenericLinkAccountOrSkipBody", Culture); } }

        public static string SSOLinkAccountOrSkipBodyGolf { get { return ResourceManager.GetString("SSOLinkAccountOrSkipBodyGolf", Culture); } }

        public static string SubmitLogs { get { return ResourceManager.GetString("SubmitLogs", Culture); } }

        public static string Sunday { get { return ResourceManager.GetString("Sunday", Culture); } }

        public static string SyncActionDownloading { get { return ResourceManager.GetString("SyncActionDownloading", Culture); } }

        public static string SyncActionTransferring { get { return ResourceManager.GetString("SyncActionTransferring", Culture); } }

        public static string SyncActionUploading { get { return ResourceManager.GetString("SyncActionUploading", Culture); } }

        public static string SyncComplete { get { return ResourceManager.GetString("SyncComplete", Culture); } }

        public static string SyncConnectAntStick { get { return ResourceManager.GetString("SyncConnectAntStick", Culture); } }

        public static string SyncDownloading { get { return ResourceManager.GetString("SyncDownloading", Culture); } }

        public static string SyncError { get { return ResourceManager.GetString("SyncError", Culture); } }

        public static string SyncErrorAntDeviceNotFound { get { return ResourceManager.GetString("SyncErrorAntDeviceNotFound", Culture); } }

        public static string SyncErrorNoAntStick { get { return ResourceManager.GetString("SyncErrorNoAntStick", Culture); } }

        public static string SyncItemsToSync { get { return ResourceManager.GetString("SyncItemsToSync", Culture); } }

        public static string SyncItemToSync { get { return ResourceManager.GetString("SyncItemToSync", Culture); } }

        public static string SyncLastSynced { get { return ResourceManager.GetString("SyncLastSynced", Culture); } }

        public static string SyncNoDownloads { get { return ResourceManager.GetString("SyncNoDownloads", Culture); } }

        public static string SyncNoUploads { get { return ResourceManager.GetString("SyncNoUploads", Culture); } }

        public static string SyncSyncing { get { return ResourceManager.GetString("SyncSyncing", Culture); } }

        public static string SyncUploading { get { return ResourceManager.GetString("SyncUploading", Culture); } }

        public static string SyncWaitingDownload { get { return ResourceManager.GetString("SyncWaitingDownload", Culture); } }

        public static string SyncWaitingTransfer { get { return ResourceManager.GetString("SyncWaitingTransfer", Culture); } }

        public static string SyncWaitingUpload { get { return ResourceManager.GetString("SyncWaitingUpload", Culture); } }

        public static string Thursday { get { return ResourceManager.GetString("Thursday", Culture); } }

        public static string Totals { get { return ResourceManager.GetString("Totals", Culture); } }

        public static string TrackingEvents { get { return ResourceManager.GetString("TrackingEvents", Culture); } }

        public static string TrackingRecords { get { return ResourceManager.GetString("TrackingRecords", Culture); } }

        public static string Transfer { get { return ResourceManager.GetString("Transfer", Culture); } }

        public static string TransferBody { get { return ResourceManager.GetString("TransferBody", Culture); } }

        public static string Tuesday { get { return ResourceManager.GetString("Tuesday", Culture); } }

        public static string UIActiveQuestion { get { return ResourceManager.GetString("UIActiveQuestion", Culture); } }

        public static string UIQuestionLibrary { get { return ResourceManager.GetString("UIQuestionLibrary", Culture); } }

        public static string UIResponse { get { return ResourceManager.GetString("UIResponse", Culture); } }

        public static string UnexpectedError { get { return ResourceManager.GetString("UnexpectedError", Culture); } }

        public static string Unknown { get { return ResourceManager.GetString("Unknown", Culture); } }

        public static string UpdateCheckFailed { get { return ResourceManager.GetString("UpdateCheckFailed", Culture); } }

        public static string UpdateErrorDownload { get { return ResourceManager.GetString("UpdateErrorDownload", Culture); } }

        public static string UpdateErrorInstallation { get { return ResourceManager.GetString("UpdateErrorInstallation", Culture); } }

        public static string UpdateErrorMultiple { get { return ResourceManager.GetString("UpdateErrorMultiple", Culture); } }

        public static string UpdateErrorUnknown { get { return ResourceManager.GetString("UpdateErrorUnknown", Culture); } }

        public static string UpdateReadyMultiple { get { return ResourceManager.GetString("UpdateReadyMultiple", Culture); } }

        public static string UpdateReadySingle { get { return ResourceManager.GetString("UpdateReadySingle", Culture); } }

        public static string Updates { get { return ResourceManager.GetString("Updates", Culture); } }

        public static string UpToDate { get { return ResourceManager.GetString("UpToDate", Culture); } }

        public static string UsageDataInfo { get { return ResourceManager.GetString("UsageDataInfo", Culture); } }

        public static string UserName { get { return ResourceManager.GetString("UserName", Culture); } }

        public static string UserProfile { get { return ResourceManager.GetString("UserProfile", Culture); } }

        public static string Vector { get { return ResourceManager.GetString("Vector", Culture); } }

        public static string VersionFormat { get { return ResourceManager.GetString("VersionFormat", Culture); } }

        public static string ViewCourses { get { return ResourceManager.GetString("ViewCourses", Culture); } }

        public static string ViewErrors { get { return ResourceManager.GetString("ViewErrors", Culture); } }

        public static string Warning { get { return ResourceManager.GetString("Warning", Culture); } }

        public static string WatchFaces { get { return ResourceManager.GetString("WatchFaces", Culture); } }

        public static string WatchFacesLower { get { return ResourceManager.GetString("WatchFacesLower", Culture); } }

        public static string Wednesday { get { return ResourceManager.GetString("Wednesday", Culture); } }

        public static string WellnessActivityHigh { get { return ResourceManager.GetString("WellnessActivityHigh", Culture); } }

        public static string WellnessActivityLevel { get { return ResourceManager.GetString("WellnessActivityLevel", Culture); } }

        public static string WellnessActivityLow { get { return ResourceManager.GetString("WellnessActivityLow", Culture); } }

        public static string WellnessActivityMedium { get { return ResourceManager.GetString("WellnessActivityMedium", Culture); } }

        public static string WellnessBirthday { get { return ResourceManager.GetString("WellnessBirthday", Culture); } }

        public static string WellnessCentimeters { get { return ResourceManager.GetString("WellnessCentimeters", Culture); } }

        public static string WellnessDay { get { return ResourceManager.GetString("WellnessDay", Culture); } }

        public static string WellnessExitConfirmation { get { return ResourceManager.GetString("WellnessExitConfirmation", Culture); } }

        public static string WellnessFactoryResetBody { get { return ResourceManager.GetString("WellnessFactoryResetBody", Culture); } }

        public static string WellnessFeet { get { return ResourceManager.GetString("WellnessFeet", Culture); } }

        public static string WellnessFemale { get { return ResourceManager.GetString("WellnessFemale", Culture); } }

        public static string WellnessHeight { get { return ResourceManager.GetString("WellnessHeight", Culture); } }

        public static string WellnessInches { get { return ResourceManager.GetString("WellnessInches", Culture); } }

        public static string WellnessKilograms { get { return ResourceManager.GetString("WellnessKilograms", Culture); } }

        public static string WellnessLanguage { get { return ResourceManager.GetString("WellnessLanguage", Culture); } }

        public static string WellnessMale { get { return ResourceManager.GetString("WellnessMale", Culture); } }

        public static string WellnessMonth { get { return ResourceManager.GetString("WellnessMonth", Culture); } }

        public static string WellnessPounds { get { return ResourceManager.GetString("WellnessPounds", Culture); } }

        public static string WellnessSelectGender { get { return ResourceManager.GetString("WellnessSelectGender", Culture); } }

        public static string WellnessSleepTime { get { return ResourceManager.GetString("WellnessSleepTime", Culture); } }

        public static string WellnessTimeFormat { get { return ResourceManager.GetString("WellnessTimeFormat", Culture); } }

        public static string WellnessTwelveHour { get { return ResourceManager.GetString("WellnessTwelveHour", Culture); } }

        public static string WellnessTwentyFourHour { get { return ResourceManager.GetString("WellnessTwentyFourHour", Culture); } }

        public static string WellnessUnitPrefMetric { get { return ResourceManager.GetString("WellnessUnitPrefMetric", Culture); } }

        public static string WellnessUnitPrefStatute { get { return ResourceManager.GetString("WellnessUnitPrefStatute", Culture); } }

        public static string WellnessUnitPrefStatuteUK { get { return ResourceManager.GetString("WellnessUnitPrefStatuteUK", Culture); } }

        public static string WellnessUnits { get { return ResourceManager.GetString("WellnessUnits", Culture); } }

        public static string WellnessWakeTime { get { return ResourceManager.GetString("WellnessWakeTime", Culture); } }

        public static string WellnessWeight { get { return ResourceManager.GetString("WellnessWeight", Culture); } }

        public static string WellnessYear { get { return ResourceManager.GetString("WellnessYear", Culture); } }

        public static string WeSorry { get { return ResourceManager.GetString("WeSorry", Culture); } }

        public static string Widgets { get { return ResourceManager.GetString("Widgets", Culture); } }

        public static string WidgetsLower { get { return ResourceManager.GetString("WidgetsLower", Culture); } }

        public static string WifiInvalidSSID { get { return ResourceManager.GetString("WifiInvalidSSID", Culture); } }

        public static string WifiNetworks { get { return ResourceManager.GetString("WifiNetworks", Culture); } }

        public static string WifiNoDeviceBody { get { return ResourceManager.GetString("WifiNoDeviceBody", Culture); } }

        /// <summary>
        /// Keys with underscores are looked up exactly as written, underscores included.
        /// </summary>
        public static string WifiPassError_CannotBeEmpty { get { return ResourceManager.GetString("WifiPassError_CannotBeEmpty", Culture); } }

        public static string WifiPassError_InvalidHexLength { get { return ResourceManager.GetString("WifiPassError_InvalidHexLength", Culture); } }

        public static string WifiPassError_InvalidHexPass { get { return ResourceManager.GetString("WifiPassError_InvalidHexPass", Culture); } }

        public static string WifiPassError_InvalidLength { get { return ResourceManager.GetString("WifiPassError_InvalidLength", Culture); } }

        public static string WifiPassError_PassNotNeeded { get { return ResourceManager.GetString("WifiPassError_PassNotNeeded", Culture); } }

        public static string WifiPreferredExplanation { get { return ResourceManager.GetString("WifiPreferredExplanation", Culture); } }

        public static string WifiSaveFailed { get { return ResourceManager.GetString("WifiSaveFailed", Culture); } }

        public static string WifiWepPasswordHelp { get { return ResourceManager.GetString("WifiWepPasswordHelp", Culture); } }

        public static string Workouts { get { return ResourceManager.GetString("Workouts", Culture); } }

        public static string Yes { get { return ResourceManager.GetString("Yes", Culture); } }

        /// <summary>
        /// To add a text, add an entry to Resources.resx and a property of this shape whose key
        /// string matches it. The order of the properties has no effect on lookup.
        /// </summary>
        public static string ZalnodorSDCardTooSmall { get { return ResourceManager.GetString("ZalnodorSDCardTooSmall", Culture); } }
    }
}
