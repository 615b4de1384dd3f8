/*
 * Sends a receipt for one device message. The request goes to the sync base URL under the device
 * message service with a status=received query, is sent as POST carrying an X-HTTP-Method-Override
 * header of PUT, and is treated as done once any response reaches translation. The constructor
 * loads the stored OAuth data for the unit; if none is stored it flags the device as needing OAuth
 * and throws, so an instance exists only with OAuth data in hand.
 */
using System;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Sync.Dtos;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    public class AcknowledgeDeviceMessageDelegate : CoreJsonDelegate<Boolean, Object>, IRequiresOAuth
    {
        private int m_messageID;
        private CoreOAuthDto m_oauthInfo;

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        public long MessageID
        {
            get { return m_messageID; }
        }

        override protected String Address
        {
            get
            {
                String url = CoreOverride.SyncBaseUrl;
                String service = "/device-service/devicemessage/message";
                // The message ID and the query share one segment: for message 42 the last part
                // handed to GUrl.SafeCombine is "42?status=received".
                String address = String.Format("{0}?status=received", m_messageID);
                return GUrl.SafeCombine(url, service, address);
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
                return "application/xml";
            }
        }

        override protected WebHeaderCollection WebHeaders
        {
            get
            {
                return new WebHeaderCollection
                {
                    { "X-HTTP-Method-Override", "PUT" }
                };
            }
        }

        public long UnitId { get; private set; }

        internal AcknowledgeDeviceMessageDelegate(long unitID, int messageID)
            : base()
        {
            m_messageID = messageID;
            UnitId = unitID;
            // The device is flagged before the throw, so the flag stays set even though no
            // instance is created, and callers must expect an ArgumentException from construction.
            if (!OAuthUtilities.RetrieveOAuth(unitID, out m_oauthInfo))
            {
                m_oauthInfo = default(CoreOAuthDto);
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitID, true);
                throw new ArgumentException("No OAuth token stored for device", "unitID");
            }
        }

        override protected Boolean TranslateResponse(Object response, HttpWebResponse webResponse)
        {
            // The response body is not inspected; reaching this point always yields true.
            return true;
        }
    }
}
