/*
 * Fetches the account linked to a device's OAuth data with a JSON GET to the user service. It maps
 * the reply's account email, user ID and user name into a CoreConnectAccountDto, and writes the
 * user name and ID back into the stored OAuth data for that unit. As in the other device requests,
 * the constructor flags the device as needing OAuth and throws when no OAuth data is stored.
 */
using System;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    public class GetConnectAccountDelegate : CoreJsonDelegate<CoreConnectAccountDto, ConnectAccountResponse>, IRequiresOAuth
    {
        private CoreOAuthDto m_oauthInfo;

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        override protected String Address
        {
            get
            {
                String url = CoreOverride.SyncBaseUrl;
                String service = "user-service-1.0/json/account";
                return GUrl.SafeCombine(url, service);
            }
        }

        override protected String HttpMethod
        {
            get
            {
                return "GET";
            }
        }

        override protected String ContentType
        {
            get
            {
                return "application/json";
            }
        }

        public long UnitId { get; private set; }

        public GetConnectAccountDelegate(long unitId)
            : base()
        {
            UnitId = unitId;
            if (!OAuthUtilities.RetrieveOAuth(unitId, out m_oauthInfo))
            {
                m_oauthInfo = default(CoreOAuthDto);
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, true);
                throw new ArgumentException("No OAuth token stored for device", "unitId");
            }
        }

        override protected CoreConnectAccountDto TranslateResponse(ConnectAccountResponse response, HttpWebResponse webResponse)
        {
            // A null reply yields null and leaves the stored OAuth data untouched.
            if (response == null)
                return null;

            var dto = new CoreConnectAccountDto
            {
                Email = response.Account.Email,
                UserId = response.Account.UserId,
                Username = response.Account.UserName
            };

            //store the oauth info for later
            m_oauthInfo.Username = dto.Username;
            // The updated OAuth data is saved under UnitId, so later RetrieveOAuth calls for this
            // unit return the user name and ID along with the token data.
            m_oauthInfo.UserId = dto.UserId;
            OAuthUtilities.StoreOAuth(UnitId, m_oauthInfo);

            return dto;
        }
    }
}
