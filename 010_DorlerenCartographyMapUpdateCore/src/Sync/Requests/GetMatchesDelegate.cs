/*
 * Posts a form-encoded query to the activity search service to find matches for one device and a
 * set of external IDs, and returns the deserialized MatchesResponse unchanged. The constructor
 * builds the body string once. BuildRequestBody sends that string as UTF-8 bytes with
 * serialization turned off, and OAuthUri exposes the address with the same string appended as a
 * query. OAuth data must be stored for the device, or the constructor flags it and throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Net;
using System.Text;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    public class GetMatchesDelegate : CoreJsonDelegate<MatchesResponse, MatchesResponse>,
        IRequiresOAuth, ICustomOAuthUri
    {
        private readonly CoreDeviceDto m_device;
        private readonly string m_body;
        private readonly CoreOAuthDto m_oauthInfo;

        override protected String Address
        {
            get
            {
                String url = CoreOverride.SyncBaseUrl;
                String service = "activity-search-service-1.2/json/matchesByDeviceId";
                return GUrl.SafeCombine(url, service);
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
                return "application/x-www-form-urlencoded";
            }
        }

        override protected bool ShouldSerialize
        {
            get
            {
                // Turned off because BuildRequestBody already returns the encoded bytes of the
                // form body rather than an object.
                return false;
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

        public String OAuthUri
        {
            get
            {
                // Uses the exact body text as the query, as in
                // "…matchesByDeviceId?deviceId=7&externalIds=a", so the URI lines up with what is
                // posted.
                return String.Format("{0}?{1}", Address, m_body);
            }
        }

        public GetMatchesDelegate(CoreDeviceDto device, List<string> externalIds)
        {
            m_device = device;
            if (!OAuthUtilities.RetrieveOAuth(device.UnitId, out m_oauthInfo))
            {
                m_oauthInfo = default(CoreOAuthDto);
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(device.UnitId, true);
                throw new ArgumentException("No OAuth token stored for device", "device");
            }

            var sb = new StringBuilder(String.Format("deviceId={0}", m_device.UnitId));
            // IDs are sorted, so the same set gives the same body in any input order: unit 7 with
            // ["b","a"] gives "deviceId=7&externalIds=a&externalIds=b", and an empty list gives
            // just "deviceId=7".
            foreach (string id in externalIds.OrderBy(x => x))
            {
                sb.AppendFormat("&externalIds={0}", id);
            }
            m_body = sb.ToString();
        }

        override protected object BuildRequestBody()
        {
            return Encoding.UTF8.GetBytes(m_body);
        }

        override protected MatchesResponse TranslateResponse(MatchesResponse response, HttpWebResponse webResponse)
        {
            return response;
        }
    }
}
