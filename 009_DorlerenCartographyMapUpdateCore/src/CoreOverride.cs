using System;
using System.Configuration;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Server addresses and switches of a run, read from settings so that every run can point the
    /// service and its clients at the servers it should use (a test run at this machine). Each
    /// value comes from the environment variable named beside it, or else from the appSettings
    /// key of the same name as the property in the program's .config file. A URL that is not set
    /// is empty (BandwidthTestUrl: the code's own address); a switch that is not set is off
    /// ("true" or "1" turns it on).
    /// </summary>
    public static class CoreOverride
    {
        /// <summary>
        /// Base URL of the update servers (protobuf API and upload settings).
        /// DORLEREN_OMT_BASE_URL.
        /// </summary>
        public static string OmtBaseUrl
        {
            get { return ReadSetting("OmtBaseUrl", "DORLEREN_OMT_BASE_URL"); }
        }

        /// <summary>
        /// Base URL of the account and device sync services. DORLEREN_SYNC_BASE_URL.
        /// </summary>
        public static string SyncBaseUrl
        {
            get { return ReadSetting("SyncBaseUrl", "DORLEREN_SYNC_BASE_URL"); }
        }

        /// <summary>
        /// Base URL of the online account web site. DORLEREN_CONNECT_BASE_URL.
        /// </summary>
        public static string ConnectBaseUrl
        {
            get { return ReadSetting("ConnectBaseUrl", "DORLEREN_CONNECT_BASE_URL"); }
        }

        /// <summary>
        /// When set, replaces every upload location the upload settings name.
        /// DORLEREN_CONNECT_UPLOAD_URL.
        /// </summary>
        public static string ConnectUploadUrl
        {
            get { return ReadSetting("ConnectUploadUrl", "DORLEREN_CONNECT_UPLOAD_URL"); }
        }

        /// <summary>
        /// Base URL of the app store web site, ending with '/'. DORLEREN_CONNECTIQ_STORE_URL.
        /// </summary>
        public static string ConnectIqStoreUrl
        {
            get { return ReadSetting("ConnectIqStoreUrl", "DORLEREN_CONNECTIQ_STORE_URL"); }
        }

        /// <summary>
        /// Base URL of the single sign-on pages. DORLEREN_SSO_BASE_URL.
        /// </summary>
        public static string SsoBaseUrl
        {
            get { return ReadSetting("SsoBaseUrl", "DORLEREN_SSO_BASE_URL"); }
        }

        /// <summary>
        /// The file downloaded to measure the bandwidth. DORLEREN_BANDWIDTH_TEST_URL.
        /// </summary>
        public static string BandwidthTestUrl
        {
            get
            {
                var value = ReadSetting("BandwidthTestUrl", "DORLEREN_BANDWIDTH_TEST_URL");
                return value.Length == 0 ? "http://download.mapvendor.example/dlm/temp.tmp" : value;
            }
        }

        /// <summary>
        /// Keep the map updates that could be read when others fail. DORLEREN_ALLOW_PARTIAL_MAP_RESULTS.
        /// </summary>
        public static bool AllowPartialMapResults
        {
            get { return ReadSwitch("AllowPartialMapResults", "DORLEREN_ALLOW_PARTIAL_MAP_RESULTS"); }
        }

        /// <summary>
        /// Always show the install interrogator. DORLEREN_FORCE_INTERROGATOR.
        /// </summary>
        public static bool ForceInterrogator
        {
            get { return ReadSwitch("ForceInterrogator", "DORLEREN_FORCE_INTERROGATOR"); }
        }

        /// <summary>
        /// Forget the saved proxy settings when the service starts. DORLEREN_RESET_PROXY_ON_STARTUP.
        /// </summary>
        public static bool ResetProxyOnStartup
        {
            get { return ReadSwitch("ResetProxyOnStartup", "DORLEREN_RESET_PROXY_ON_STARTUP"); }
        }

        /// <summary>
        /// Do not offer application updates. DORLEREN_SUPPRESS_APP_UPDATE.
        /// </summary>
        public static bool SuppressAppUpdate
        {
            get { return ReadSwitch("SuppressAppUpdate", "DORLEREN_SUPPRESS_APP_UPDATE"); }
        }

        /// <summary>
        /// The environment variable if set, else the appSettings value, else empty.
        /// </summary>
        internal static string ReadSetting(string appSettingsKey, string environmentVariable)
        {
            var value = Environment.GetEnvironmentVariable(environmentVariable);
            if (string.IsNullOrEmpty(value))
            {
                try
                {
                    value = ConfigurationManager.AppSettings[appSettingsKey];
                }
                catch (ConfigurationErrorsException)
                {
                    value = null;
                }
            }

            return value == null ? string.Empty : value.Trim();
        }

        private static bool ReadSwitch(string appSettingsKey, string environmentVariable)
        {
            var value = ReadSetting(appSettingsKey, environmentVariable);
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
