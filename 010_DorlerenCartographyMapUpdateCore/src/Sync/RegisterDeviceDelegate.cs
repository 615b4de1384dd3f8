/*
 * Registers a device with the sync service by POSTing the device's XML description. The reply
 * becomes a registration DTO holding consumer credentials, an error type, override options and
 * hybrid tracker details. The constructor requires a stored OAuth record and, for any override
 * option other than None, adds an "Override" header. With ShouldSerialize false, BuildRequestBody
 * supplies the raw UTF-8 bytes of the XML. Every read of the response is null-guarded. A null
 * response therefore yields empty credentials, no error, no overrides, not hybrid, and tracker ID
 * 0.
 */
using System.Net;
using System.Text;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    /// <summary>
    /// Registers a device with the sync service
    /// </summary>
    public class RegisterDeviceDelegate : CoreJsonDelegate<CoreSyncDeviceRegistrationDto, RegisterDeviceResponse>, IRequiresOAuth
    {
        private readonly CoreDevice m_device;
        private readonly CoreOAuthDto m_oauthInfo;

        internal RegisterDeviceDelegate(CoreDevice device, RegistrationOverrideOptions overrideOption)
        {
            m_device = device;
            // With no stored token, the device is flagged as needing OAuth before the exception,
            // so the flag survives the failed construction.
            if (!OAuthUtilities.RetrieveOAuth(device.UnitId, out m_oauthInfo))
            {
                m_oauthInfo = null;
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(device.UnitId, true);
                throw new System.ArgumentException("No OAuth token stored for device", "device");
            }

            // ToString("d") writes the enum's numeric value, so an option whose value is 2 sends
            // the header "Override: 2".
            if (overrideOption != RegistrationOverrideOptions.None)
            {
                WebHeaders.Add("Override", overrideOption.ToString("d"));
            }
        }

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        public long UnitId
        {
            get { return m_device.UnitId; }
        }

        protected override string Address
        {
            get
            {
                return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, "device-service/deviceregistration/device");
            }
        }

        protected override string HttpMethod
        {
            get { return "POST"; }
        }

        protected override string ContentType
        {
            get { return "application/xml"; }
        }

        protected override bool ShouldSerialize
        {
            get { return false; }
        }

        /// <summary>
        /// The getter returns the instance's own collection, which the constructor fills.
        /// </summary>
        protected sealed override WebHeaderCollection WebHeaders
        {
            get { return m_webHeaders; }
        }

        /// <summary>
        /// Field initializers run before any constructor body, so this collection already exists
        /// when the constructor adds the Override header.
        /// </summary>
        private WebHeaderCollection m_webHeaders = new WebHeaderCollection();

        protected override object BuildRequestBody()
        {
            // The device's XML text is returned as UTF-8 bytes rather than as an object to
            // serialize.
            return Encoding.UTF8.GetBytes(m_device.DorlerenDeviceXmlText);
        }

        protected override CoreSyncDeviceRegistrationDto TranslateResponse(RegisterDeviceResponse response, HttpWebResponse webResponse)
        {
            // Each credential becomes an empty string when the response is null, so the DTO never
            // holds null strings from a missing reply.
            var credDto = new CoreWifiOAuthConsumerDto
              {
                  Consumer = null == response ? string.Empty : response.Consumer,
                  Secret = null == response ? string.Empty : response.Secret,
                  OAuthToken = null == response ? string.Empty : response.OAuthToken,
                  OAuthTokenSecret = null == response ? string.Empty : response.OAuthTokenSecret
              };

            // [DEVICEGATEWAYWCF-568] [DEVICEGATEWAYWCF-783] Parse response of connect registration and handle error types
            var error = null == response || null == response.Error ? string.Empty : response.Error.Type;

            // An explicit error type takes precedence. Only when none is given does a device
            // status of "retired" become the error "retired".
            if (string.IsNullOrWhiteSpace(error))
            {
                // give retired devices better treatment so that the user knows what is going on
                if (response != null && response.DeviceStatus == "retired")
                    error = "retired";
            }

            // Overrides are never null: they become an empty array when the response, its Error or
            // its Overrides is null.
            var overrides = null == response || null == response.Error ? new RegistrationOverrideOptions[0] : response.Error.Overrides;
            if (overrides == null)
                overrides = new RegistrationOverrideOptions[0];

            var isHybrid = null != response && response.IsHybrid;

            // The tracker ID falls back to 0, and the name below to an empty string, when any link
            // from the response to CurrentTracker is null.
            var hybridTrackerUnitId = null == response || null == response.Error || null == response.Error.CurrentTracker ? 0 : response.Error.CurrentTracker.UnitId;
            var hybridTrackerDisplayName = null == response || null == response.Error || null == response.Error.CurrentTracker ? string.Empty : response.Error.CurrentTracker.DisplayName;

            var syncServer = new CoreSyncDeviceRegistrationDto(credDto, error, overrides, isHybrid, hybridTrackerUnitId, hybridTrackerDisplayName);
            return syncServer;
        }
    }
}
