/*
 * Uploads a device's XML description to the sync service's software-update endpoint as a POST with
 * an application/xml body. Unlike the delegates that look up a stored token, this one takes the
 * OAuth token from the caller and only rejects a null one. The boolean reply is returned
 * unchanged.
 */
using System;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System.Text;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    public class UploadGDXMLDelegate : CoreJsonDelegate<bool, bool>, IRequiresOAuth
    {
        public long UnitId { get; private set; }

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        private readonly String m_deviceXML;
        private readonly CoreOAuthDto m_oauthInfo;

        /// <summary>
        /// Only the token is checked; deviceXML is not checked until BuildRequestBody encodes it.
        /// </summary>
        public UploadGDXMLDelegate(String deviceXML, long unitId, CoreOAuthDto oAuth)
        {
            if (oAuth == null)
            {
                throw new ArgumentNullException("oAuth");
            }
            m_oauthInfo = oAuth;
            m_deviceXML = deviceXML;
            UnitId = unitId;
        }

        protected override String Address
        {
            get { return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, "device-service/softwareupdate/device"); }
        }

        protected override String HttpMethod
        {
            get { return "POST"; }
        }

        protected override string ContentType
        {
            get { return "application/xml"; }
        }

        /// <summary>
        /// Returns false so the body is not run through the JSON serializer; BuildRequestBody
        /// supplies bytes that are already encoded.
        /// </summary>
        protected override bool ShouldSerialize
        {
            get { return false; }
        }

        protected override object BuildRequestBody()
        {
            // The XML is sent as UTF-8 bytes; a null deviceXML makes GetBytes throw
            // ArgumentNullException here.
            return Encoding.UTF8.GetBytes(m_deviceXML);
        }

        protected override bool TranslateResponse(bool response, HttpWebResponse webResponse)
        {
            return response;
        }
    }
}
