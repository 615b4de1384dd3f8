/*
 * Asks the sync service whether a device part number is supported, with a GET whose boolean reply
 * is returned unchanged. The unit ID is kept only for the OAuth interface and does not appear in
 * the request. The OAuth info is a fresh, empty CoreOAuthDto rather than a stored token, so
 * construction never throws or flags the device.
 */
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    public class GetDeviceSupportedDelegate : CoreJsonDelegate<bool, bool>, IRequiresOAuth
    {
        private readonly string m_partNumber;
        private CoreOAuthDto m_oauthInfo;

        internal GetDeviceSupportedDelegate(long unitId, string partNumber)
        {
            UnitId = unitId;
            m_partNumber = partNumber;
            // A new, empty DTO means OAuthInfo is never null, though it holds no stored
            // credentials.
            m_oauthInfo = new CoreOAuthDto();
        }

        protected override bool TranslateResponse(bool response, HttpWebResponse webResponse)
        {
            return response;
        }

        protected override string Address
        {
            get
            {
                // The part number is formatted verbatim into the last path segment. A null part
                // number produces an empty segment, because string.Format writes null as empty.
                return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, string.Format("device-service/deviceregistration/device/support/{0}", m_partNumber));
            }
        }

        protected override string HttpMethod
        {
            get { return "GET"; }
        }

        protected override string ContentType
        {
            get { return "application/json"; }
        }

        protected override bool ShouldSerialize
        {
            get { return true; }
        }

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        public long UnitId { get; private set; }
    }
}
