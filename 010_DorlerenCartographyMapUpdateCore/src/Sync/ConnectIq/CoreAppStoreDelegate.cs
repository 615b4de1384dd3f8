using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.ConnectIq
{
    /// <summary>
    /// A JSON request to the Connect IQ store at CoreOverride.ConnectIqStoreUrl. The body is sent
    /// as JSON and the answer is read into TResult as it is; CoreAppsManager turns it into the
    /// DTOs the clients get.
    /// </summary>
    internal class CoreAppStoreDelegate<TResult> : CoreJsonDelegate<TResult, TResult>
    {
        private readonly string m_httpMethod;
        private readonly string m_path;
        private readonly object m_body;

        protected override string Address
        {
            get { return GUrl.SafeCombine(CoreOverride.ConnectIqStoreUrl, m_path); }
        }

        protected override string HttpMethod
        {
            get { return m_httpMethod; }
        }

        protected override string ContentType
        {
            get { return "application/json"; }
        }

        /// <param name="httpMethod">GET, POST or PUT.</param>
        /// <param name="path">The path below the store address, with its query.</param>
        /// <param name="body">The object sent as the JSON body, or null for no body.</param>
        public CoreAppStoreDelegate(string httpMethod, string path, object body = null)
        {
            m_httpMethod = httpMethod;
            m_path = path;
            m_body = body;
        }

        protected override object BuildRequestBody()
        {
            return m_body;
        }

        protected override TResult TranslateResponse(TResult response, HttpWebResponse webResponse)
        {
            return response;
        }
    }

    /// <summary>
    /// A store request made for one device, signed with the device's OAuth token as the Connect
    /// requests are. A 401 answer marks the device as needing new OAuth data.
    /// </summary>
    internal class CoreAppStoreOAuthDelegate<TResult> : CoreAppStoreDelegate<TResult>, IRequiresOAuth
    {
        public CoreOAuthDto OAuthInfo { get; private set; }

        public long UnitId { get; private set; }

        public CoreAppStoreOAuthDelegate(long unitId, CoreOAuthDto oauthDto, string httpMethod, string path, object body = null)
            : base(httpMethod, path, body)
        {
            GAssert.ArgumentIsNotNull(() => oauthDto, "oauthDto");

            UnitId = unitId;
            OAuthInfo = oauthDto;
        }
    }
}
