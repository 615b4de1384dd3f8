/*
 * Fetches the pending messages for one device from the sync service with a GET and returns only
 * the message list from the JSON reply. The constructor looks up a stored OAuth token for the
 * device's unit ID. If there is none, it flags the device as needing OAuth with the device manager
 * and throws, so an instance exists only when credentials were found. Address, HttpMethod and
 * ContentType describe the request, and TranslateResponse unwraps the deserialized response.
 */
using System.Collections.Generic;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    public class GetDeviceMessagesDelegate : CoreJsonDelegate<List<DeviceMessage>, GetDeviceMessagesResponse>, IRequiresOAuth
    {
        private CoreDevice m_device;
        private CoreOAuthDto m_oauthInfo;

        internal GetDeviceMessagesDelegate(CoreDevice device)
        {
            m_device = device;
            UnitId = device.UnitId;
            // The device is flagged before the throw, so the flag is recorded even though
            // construction fails and the caller never receives an instance.
            if (!OAuthUtilities.RetrieveOAuth(device.UnitId, out m_oauthInfo))
            {
                m_oauthInfo = null;
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(device.UnitId, true);
                throw new System.ArgumentException("No OAuth token stored for device", "device");
            }
        }

        protected override List<DeviceMessage> TranslateResponse(GetDeviceMessagesResponse response, HttpWebResponse webResponse)
        {
            // The list held by the response object is returned by reference, with no copy or
            // filtering.
            return response.Messages;
        } 

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        protected override string Address
        {
            get
            {
                // The device ID travels as a query string passed as the last piece to combine,
                // giving a tail like "devicemessage/messages?device_id=1234" for unit 1234.
                return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, "device-service/devicemessage/messages", string.Format("?device_id={0}", m_device.UnitId));
            }
        }

        protected override string HttpMethod
        {
            get { return "GET"; }
        }
        protected override string ContentType
        {
            get { return "application/octet-stream"; }
        }

        public long UnitId { get; private set; }
    }
}
