/*
 * Asks the sync service for a web token on behalf of one device with a JSON POST to the OAuth
 * service's webToken path, and returns the deserialized WebTokenResponse unchanged. Construction
 * needs OAuth data stored for the unit; without it the device is flagged as needing OAuth and an
 * ArgumentException is thrown, so no request object exists.
 */
using System;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    public class GetWebTokenDelegate : CoreJsonDelegate<WebTokenResponse, WebTokenResponse>, IRequiresOAuth
    {
        private CoreOAuthDto m_oauthInfo;

        override protected String Address
        {
            get
            {
                String url = CoreOverride.SyncBaseUrl;
                String posixPath = "/oauth-service/oauth/webToken";
                return GUrl.SafeCombine(url, posixPath);
            }
        }

        override protected String HttpMethod
        {
            get
            {
                return "POST";
            }
        }

        override protected String ContentType
        {
            get
            {
                return "application/json";
            }
        }

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        public long UnitId { get; private set; }

        public GetWebTokenDelegate(long unitId)
            : base()
        {
            UnitId = unitId;
            // RetrieveOAuth fills m_oauthInfo through its out parameter; on failure the field is
            // reset to its default before the device is flagged and the throw leaves the
            // constructor.
            if (!OAuthUtilities.RetrieveOAuth(unitId, out m_oauthInfo))
            {
                m_oauthInfo = default(CoreOAuthDto);
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, true);
                throw new ArgumentException("No OAuth token stored for device", "unitId");
            }
        }

        override protected WebTokenResponse TranslateResponse(WebTokenResponse response, HttpWebResponse webResponse)
        {
            return response;
        }
    }
}
