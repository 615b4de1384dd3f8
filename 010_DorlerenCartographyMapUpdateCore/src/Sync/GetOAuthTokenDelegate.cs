using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    /// <summary>
    /// Delegate for making a differently-encoded HTTP request to fetch the OAuth token from the Sync service
    /// </summary>
    public class GetOAuthTokenDelegate : IServerRequestDelegate<CoreOAuthDto>
    {
        private string m_loginUrl;
        private string m_ticket;
        private string m_oldToken;

        /// <summary>
        /// Creates the HTTP request that will request the OAuth token
        /// </summary>
        /// <param name="requestData">The data assigned to the Request</param>
        /// <returns>An HTTP request</returns>
        public WebRequest CreateRequest(out byte[] requestData)
        {
            // A non-empty old token selects the renewal form; otherwise the first-time login-url
            // and ticket form is sent. The values are URL encoded.
            string dataString = string.IsNullOrEmpty(m_oldToken) ?
                string.Format("login-url={0}&ticket={1}",
                    Uri.EscapeDataString(m_loginUrl ?? string.Empty),
                    Uri.EscapeDataString(m_ticket ?? string.Empty)) :
                string.Format("old_token={0}", Uri.EscapeDataString(m_oldToken));

            requestData = Encoding.UTF8.GetBytes(dataString);

            var request = WebUtilities.CreateRequest(Address);
            request.Method = HttpMethod;
            request.ContentType = ContentType;
            // The Authorization header is signed against the same branch, so the body form and the
            // signature must choose the same credentials.
            AddHeaders(request);

            return request;
        }

        /// <summary>
        /// Gets whether or not this delegate can handle HTTP responses that have no content.
        /// </summary>
        public bool HandlesNoContent 
        { 
            get { return false; } 
        }

        /// <summary>
        /// Translates the form-encoded HTTP response to an OAuth token
        /// </summary>
        /// <param name="webResponse">The HTTP response from the server, if any</param>
        /// <returns>The OAuth token and token secret</returns>
        public CoreOAuthDto TranslateResponse(HttpWebResponse webResponse)
        {
            string responseString;
            using (var reader = new StreamReader(webResponse.GetResponseStream()))
            {
                responseString = reader.ReadToEnd();
            }

            // A body such as "oauth_token=a&oauth_token_secret=b" gives two pairs. A part with no
            // '=' makes x[1] throw, and a repeated key makes ToDictionary throw.
            var pairs = responseString.Split('&');
            var keyValues = pairs.Select(x => x.Split('=')) ;
            var dict = keyValues.ToDictionary(x => x[0], x => x[1]);
            // Both keys must be present; if either is missing, the indexer throws
            // KeyNotFoundException.
            var credDto = new CoreOAuthDto
            {
                Token = dict["oauth_token"],
                TokenSecret = dict["oauth_token_secret"],
            };

            return credDto;
        }

        protected string Address 
        { 
            get
            {
                return GUrl.SafeCombine(
                    CoreOverride.SyncBaseUrl,
                    "oauth-service/oauth/preauthorized");
            } 
        }

        protected string HttpMethod 
        { 
            get { return "POST"; } 
        }

        protected string ContentType 
        { 
            get { return "application/x-www-form-urlencoded"; } 
        }

        /// <summary>
        /// First-time form: m_oldToken stays null, so the ticket branch is used.
        /// </summary>
        public GetOAuthTokenDelegate(string loginUrl, string ticket)
        {
            m_loginUrl = loginUrl;
            m_ticket = ticket;
        }

        /// <summary>
        /// Renewal form: an empty old token would fall back to the ticket branch with null values.
        /// </summary>
        public GetOAuthTokenDelegate(string oldToken)
        {
            m_oldToken = oldToken;
        }

        private void AddHeaders(WebRequest request)
        {
            var builder = new OAuthRequestBuilder(Address);
            string signature;
            // Must use the same test as CreateRequest so that the signature matches the body that
            // is sent.
            if (!string.IsNullOrEmpty(m_oldToken))
            {
                signature = builder.GenerateSignatureWithOldToken(HttpMethod, m_oldToken);
            }
            else
            {
                signature = builder.GenerateSignatureWithTicket(HttpMethod, m_loginUrl, m_ticket);
            }
            var header = builder.GenerateHeader(signature);
            request.Headers.Add("Authorization", header);
        }

    }
}
