using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth
{
    /// <summary>
    /// Signs one request to the account services by OAuth 1.0 (RFC 5849), HMAC-SHA1. Build one
    /// per request from the URL it goes to; a Generate*Signature method gives the signature and
    /// GenerateHeader the Authorization header value carrying it, both with the same nonce and
    /// timestamp. The consumer key and secret are settings: the environment variables
    /// DORLEREN_OAUTH_CONSUMER_KEY and DORLEREN_OAUTH_CONSUMER_SECRET, or else the appSettings
    /// keys OAuthConsumerKey and OAuthConsumerSecret.
    /// </summary>
    public class OAuthRequestBuilder
    {
        private const string SignatureMethod = "HMAC-SHA1";
        private const string Version = "1.0";

        private readonly string m_normalizedUrl;
        private readonly List<KeyValuePair<string, string>> m_queryParameters;
        private readonly string m_consumerKey;
        private readonly string m_consumerSecret;
        private readonly string m_nonce;
        private readonly string m_timestamp;

        /// <summary>
        /// The URL the request goes to, query included; the query parameters are signed too.
        /// </summary>
        public OAuthRequestBuilder(string url)
        {
            var uri = new Uri(url);
            // Scheme and host in lower case, the port only when it is not the scheme's default.
            var authority = uri.IsDefaultPort
                ? uri.Host.ToLowerInvariant()
                : string.Format(CultureInfo.InvariantCulture, "{0}:{1}", uri.Host.ToLowerInvariant(), uri.Port);
            m_normalizedUrl = string.Format("{0}://{1}{2}", uri.Scheme.ToLowerInvariant(), authority, uri.AbsolutePath);
            m_queryParameters = ParseQuery(uri.Query);

            m_consumerKey = CoreOverride.ReadSetting("OAuthConsumerKey", "DORLEREN_OAUTH_CONSUMER_KEY");
            m_consumerSecret = CoreOverride.ReadSetting("OAuthConsumerSecret", "DORLEREN_OAUTH_CONSUMER_SECRET");
            if (string.IsNullOrEmpty(m_consumerKey))
            {
                GLog.Warning("No OAuth consumer key is set; requests to {0} will be refused.", m_normalizedUrl);
            }

            m_nonce = Guid.NewGuid().ToString("N");
            m_timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Signature of a request made with the consumer credentials alone (two-legged).
        /// </summary>
        public string GenerateSignatureBase(string httpMethod)
        {
            return GenerateSignature(httpMethod, null, null, null);
        }

        /// <summary>
        /// Signature of a request made on behalf of the user who holds the token.
        /// </summary>
        public string GenerateSignatureWithToken(string httpMethod, string token, string tokenSecret)
        {
            return GenerateSignature(httpMethod, token, tokenSecret, null);
        }

        /// <summary>
        /// Signature of the form request "old_token=…" that trades an old token for a new one.
        /// </summary>
        public string GenerateSignatureWithOldToken(string httpMethod, string oldToken)
        {
            return GenerateSignature(httpMethod, null, null, new[]
            {
                new KeyValuePair<string, string>("old_token", oldToken)
            });
        }

        /// <summary>
        /// Signature of the form request "login-url=…&amp;ticket=…" that trades a sign-on ticket
        /// for a token.
        /// </summary>
        public string GenerateSignatureWithTicket(string httpMethod, string loginUrl, string ticket)
        {
            return GenerateSignature(httpMethod, null, null, new[]
            {
                new KeyValuePair<string, string>("login-url", loginUrl),
                new KeyValuePair<string, string>("ticket", ticket)
            });
        }

        /// <summary>
        /// Authorization header of a request signed without a token.
        /// </summary>
        public string GenerateHeader(string signature)
        {
            return GenerateHeader(null, signature);
        }

        /// <summary>
        /// Authorization header of a request signed with the token.
        /// </summary>
        public string GenerateHeader(string token, string signature)
        {
            var parameters = GetProtocolParameters(token);
            parameters.Add(new KeyValuePair<string, string>("oauth_signature", signature));

            return "OAuth " + string.Join(", ", parameters
                .OrderBy(x => x.Key, StringComparer.Ordinal)
                .Select(x => string.Format("{0}=\"{1}\"", Encode(x.Key), Encode(x.Value))));
        }

        /// <summary>
        /// Base64 HMAC-SHA1 of the signature base string, keyed by the consumer secret and the
        /// token secret (RFC 5849 3.4.2). Form parameters of the body are signed with the query
        /// and protocol parameters.
        /// </summary>
        private string GenerateSignature(string httpMethod, string token, string tokenSecret, IEnumerable<KeyValuePair<string, string>> formParameters)
        {
            var parameters = GetProtocolParameters(token);
            parameters.AddRange(m_queryParameters);
            if (formParameters != null)
            {
                parameters.AddRange(formParameters);
            }

            // Parameters are sorted by encoded name, then encoded value (RFC 5849 3.4.1.3.2).
            var normalizedParameters = string.Join("&", parameters
                .Select(x => new KeyValuePair<string, string>(Encode(x.Key), Encode(x.Value)))
                .OrderBy(x => x.Key, StringComparer.Ordinal)
                .ThenBy(x => x.Value, StringComparer.Ordinal)
                .Select(x => x.Key + "=" + x.Value));

            var signatureBase = string.Format("{0}&{1}&{2}",
                httpMethod.ToUpperInvariant(), Encode(m_normalizedUrl), Encode(normalizedParameters));

            var key = Encode(m_consumerSecret) + "&" + Encode(tokenSecret);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            }
        }

        private List<KeyValuePair<string, string>> GetProtocolParameters(string token)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("oauth_consumer_key", m_consumerKey),
                new KeyValuePair<string, string>("oauth_nonce", m_nonce),
                new KeyValuePair<string, string>("oauth_signature_method", SignatureMethod),
                new KeyValuePair<string, string>("oauth_timestamp", m_timestamp),
                new KeyValuePair<string, string>("oauth_version", Version)
            };

            if (!string.IsNullOrEmpty(token))
            {
                parameters.Add(new KeyValuePair<string, string>("oauth_token", token));
            }

            return parameters;
        }

        /// <summary>
        /// Name/value pairs of a query string, decoded as form data ('+' is a space).
        /// </summary>
        private static List<KeyValuePair<string, string>> ParseQuery(string query)
        {
            var result = new List<KeyValuePair<string, string>>();
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var name = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                result.Add(new KeyValuePair<string, string>(Decode(name), Decode(value)));
            }

            return result;
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        /// <summary>
        /// Percent-encoding of RFC 5849 3.6: every UTF-8 byte except A-Z a-z 0-9 - . _ ~ becomes
        /// %XX with upper-case hex digits.
        /// </summary>
        private static string Encode(string value)
        {
            var result = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                var c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') ||
                    c == '-' || c == '.' || c == '_' || c == '~')
                {
                    result.Append(c);
                }
                else
                {
                    result.AppendFormat(CultureInfo.InvariantCulture, "%{0:X2}", b);
                }
            }

            return result.ToString();
        }
    }
}
