/*
 * Removes a device's registration from the sync service with a DELETE on the resource named by the
 * unit ID. It uses OAuth credentials handed in by the caller rather than looking them up, so it
 * never flags the device. The constructor asserts that those credentials are not null. The boolean
 * reply is passed through unchanged.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System.Net;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    public class DeleteDeviceFromConnectDelegate : CoreJsonDelegate<bool, bool>, IRequiresOAuth
    {
        private readonly CoreOAuthDto m_oauthInfo;

        public DeleteDeviceFromConnectDelegate(long unitId, CoreOAuthDto oauthDto)
        {
            // The lambda form lets the assertion name the argument. A null DTO is rejected here,
            // before any field is set.
            GAssert.ArgumentIsNotNull(() => oauthDto, "oauthDto");
            UnitId = unitId;
            m_oauthInfo = oauthDto;
        }

        protected override bool TranslateResponse(bool response, HttpWebResponse webResponse)
        {
            return response;
        }

        protected override string Address
        {
            get
            {
                // Unit 1234 gives a path ending in
                // "device-service/deviceregistration/device/1234".
                return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, string.Format("device-service/deviceregistration/device/{0}", UnitId));
            }
        }

        protected override string HttpMethod
        {
            get { return "DELETE"; }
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
    }
}
