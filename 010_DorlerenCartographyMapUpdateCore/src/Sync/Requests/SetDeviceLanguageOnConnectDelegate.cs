using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    /// <summary>
    /// Request for setting the device language on connect
    /// </summary>
    public class SetDeviceLanguageOnConnectDelegate : CoreJsonDelegate<byte, byte>, IRequiresOAuth
    {
        /// <summary>
        /// Sends the language as a JSON body in a PUT to the device's language setting on the sync
        /// server.
        /// </summary>
        private readonly CoreConstants.ConnectDeviceLanguage m_language;
        private readonly CoreOAuthDto m_oauthInfo;

        protected override string Address
        {
            get
            {
                // The unit id is placed in the path, so one request changes the setting for
                // exactly one device.
                return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, string.Format("device-service/deviceservice/device-info/{0}/setting/language", UnitId));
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
        /// Constructor for setting the device language on connect
        /// </summary>
        /// <param name="unitId">unit id of the device to set the language on</param>
        /// <param name="oauthDto">OAuth information of the device to set the language on</param>
        /// <param name="language">The language to update</param>
        public SetDeviceLanguageOnConnectDelegate(long unitId, CoreOAuthDto oauthDto, CoreConstants.ConnectDeviceLanguage language)
        {
            // A non-null token is required here because, unlike the delegates that load it
            // themselves, this one takes it from the caller.
            GAssert.ArgumentIsNotNull(() => oauthDto, "oauthDto");

            UnitId = unitId;
            m_language = language;
            m_oauthInfo = oauthDto;
        }

        override protected object BuildRequestBody()
        {
            // The language enum value itself is serialized as the whole body.
            return m_language;
        }

        /// <summary>
        /// The response byte is passed through unchanged.
        /// </summary>
        override protected byte TranslateResponse(byte response, HttpWebResponse webResponse)
        {
            return response;
        }
    }
}
