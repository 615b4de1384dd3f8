using System;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    /// <summary>
    /// Body of the request to set the account's time zone
    /// </summary>
    public class SetTimezoneBody
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("userData")]
        public SetTimezoneUserData UserData { get; set; }
    }

    public class SetTimezoneUserData
    {
        [JsonProperty("timeZone")]
        public string TimeZone { get; set; }
    }

    /// <summary>
    /// Sets this computer's time zone in the user settings of the account whose OAuth token is
    /// stored for this unit.
    /// </summary>
    public class SetTimezoneOnConnectDelegate : CoreJsonDelegate<bool, bool>, IRequiresOAuth
    {
        private readonly CoreOAuthDto m_oauthInfo;

        protected override string Address
        {
            get { return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, "userprofile-service/userprofile/user-settings"); }
        }

        protected override string HttpMethod
        {
            get { return "PUT"; }
        }

        protected override string ContentType
        {
            get { return "application/json"; }
        }

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        public long UnitId { get; private set; }

        public SetTimezoneOnConnectDelegate(long unitId)
        {
            UnitId = unitId;

            // Pre-Condition: A valid OAuth must exist for this device
            if (!OAuthUtilities.RetrieveOAuth(unitId, out m_oauthInfo))
            {
                m_oauthInfo = null;
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, true);
                throw new ArgumentException("No OAuth token stored for device", "unitId");
            }
        }

        protected override object BuildRequestBody()
        {
            return new SetTimezoneBody()
            {
                Id = m_oauthInfo.UserId,
                UserData = new SetTimezoneUserData() { TimeZone = TimeZoneInfo.Local.Id }
            };
        }

        protected override bool TranslateResponse(bool response, HttpWebResponse webResponse)
        {
            return response;
        }
    }
}
