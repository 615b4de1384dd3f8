using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Newtonsoft.Json;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    /// <summary>
    /// Body of the request to set the wifi status
    /// </summary>
    public class SetDeviceWifiStatusBody
    {
        /// <summary>
        /// Gets or sets the wifi status
        /// </summary>
        [JsonProperty("wifiSetup")]
        public bool IsWifiSetup { get; set; }
    }

    /// <summary>
    /// Request for setting the device wifi Status
    /// </summary>
    public class SetDeviceWifiStatusDelegate : CoreJsonDelegate<bool, bool>, IRequiresOAuth
    {
        /// <summary>
        /// Reports whether wifi has been set up on the device, using a PUT to the device
        /// registration record.
        /// </summary>
        private readonly bool m_isWifiSetup;
        private readonly CoreOAuthDto m_oauthInfo;

        protected override string Address
        {
            get
            {
                // The unit id in the path chooses which registration record gets updated.
                return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, string.Format("device-service/deviceregistration/device/{0}", UnitId));
            }
        }

        protected override string HttpMethod
        {
            get
            {
                return "PUT";
            }
        }

        protected override string ContentType
        {
            get
            {
                return "application/json";
            }
        }

        protected override bool ShouldSerialize
        {
            get
            {
                return true;
            }
        }

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        public long UnitId { get; private set; }

        /// <summary>
        /// Constructor for setting the wifi Status
        /// </summary>
        /// <param name="unitId">unit id of the device to set the wifi status on</param>
        /// <param name="oauthDto">OAuth information of the device to set the wifi status on</param>
        /// <param name="isWifiSetup">The wifi status to set</param>
        public SetDeviceWifiStatusDelegate(long unitId, CoreOAuthDto oauthDto, bool isWifiSetup)
        {
            // The caller supplies the token. Null is rejected before any field is set.
            GAssert.ArgumentIsNotNull(() => oauthDto, "oauthDto");

            UnitId = unitId;
            m_isWifiSetup = isWifiSetup;
            m_oauthInfo = oauthDto;
        }

        /// <summary>
        /// The body is wrapped in an object so it serializes as {"wifiSetup": true|false} rather
        /// than a bare boolean.
        /// </summary>
        override protected object BuildRequestBody()
        {
            var wifiStatus = new SetDeviceWifiStatusBody()
            {
                IsWifiSetup = m_isWifiSetup
            };

            return wifiStatus;
        }

        /// <summary>
        /// The result is whatever boolean the server returns, unchanged.
        /// </summary>
        override protected bool TranslateResponse(bool response, HttpWebResponse webResponse)
        {
            return response;
        }
    }
}
