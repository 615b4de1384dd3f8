// Stand-in for the maker's sign-on pages, OAuth 1.0 token service and account services
// (sso/…, oauth-service/…, user-service-1.0/…, userprofile-service/…, the account web site's
// dashboard). Sign-on is a plain stand-in: it accepts the user name it is given (creating the
// account the first time) and hands out a one-time ticket, which the token service trades for an
// OAuth token. Every signed request is checked: known consumer key, known token, and the
// HMAC-SHA1 signature of RFC 5849 over method, URL, query, form body and oauth_* parameters.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Dorleren.Cartography.Stubs.WebServices
{
    /// <summary>The outcome of checking a request's OAuth signature.</summary>
    internal sealed class OAuthResult
    {
        public string Error;
        public string TokenKey;
        public TokenData Token;

        public bool Ok
        {
            get { return Error == null; }
        }
    }

    internal sealed class AccountApi
    {
        private readonly DataStore m_store;

        public AccountApi(DataStore store)
        {
            m_store = store;
        }

        #region OAuth 1.0

        /// <summary>
        /// Checks the Authorization header against the consumers and tokens in accounts.json.
        /// With requireToken, a request signed by the consumer alone is refused.
        /// </summary>
        public static OAuthResult Verify(HttpRequest request, AccountsData accounts, bool requireToken)
        {
            var header = request.Header("Authorization");
            if (header == null || !header.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
            {
                return new OAuthResult { Error = "No OAuth header." };
            }

            var oauth = new Dictionary<string, string>();
            foreach (var part in header.Substring(6).Split(','))
            {
                var pair = part.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                {
                    oauth[Uri.UnescapeDataString(pair[0].Trim())] = Uri.UnescapeDataString(pair[1].Trim().Trim('"'));
                }
            }

            string consumerKey, consumerSecret, signature, token;
            oauth.TryGetValue("oauth_consumer_key", out consumerKey);
            oauth.TryGetValue("oauth_signature", out signature);
            oauth.TryGetValue("oauth_token", out token);
            if (consumerKey == null || !accounts.Consumers.TryGetValue(consumerKey, out consumerSecret))
            {
                return new OAuthResult { Error = "Unknown consumer key." };
            }

            TokenData tokenData = null;
            if (!string.IsNullOrEmpty(token) && !accounts.Tokens.TryGetValue(token, out tokenData))
            {
                return new OAuthResult { Error = "Unknown token." };
            }

            if (requireToken && tokenData == null)
            {
                return new OAuthResult { Error = "The request needs a user's token." };
            }

            // Only the signature is compared: oauth_timestamp and oauth_nonce are signed, but
            // neither their age nor their reuse is checked. RFC 5849, by contrast, has the server
            // refuse a nonce, timestamp and token combination it has already seen.
            var parameters = oauth.Where(x => x.Key != "oauth_signature" && x.Key != "realm").ToList();
            parameters.AddRange(Pairs(request.RawQuery, true));
            var isForm = (request.Header("Content-Type") ?? string.Empty).StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
            var key = Encode(consumerSecret) + "&" + Encode(tokenData == null ? string.Empty : tokenData.Secret);

            // Form values are signed as decoded; a client that signed them as sent is accepted too.
            foreach (var decodeForm in isForm ? new[] { true, false } : new[] { true })
            {
                var all = parameters.ToList();
                if (isForm)
                {
                    all.AddRange(Pairs(request.BodyText, decodeForm));
                }

                // oauth_signature_method is never read, and HMAC-SHA1 is always used. RFC 5849
                // also defines PLAINTEXT and RSA-SHA1 and signs with the method that the request
                // names.
                if (Sign(request, all, key) == signature)
                {
                    return new OAuthResult { TokenKey = token, Token = tokenData };
                }
            }

            return new OAuthResult { Error = "Bad OAuth signature." };
        }

        private static string Sign(HttpRequest request, List<KeyValuePair<string, string>> parameters, string key)
        {
            var host = (request.Header("Host") ?? "localhost").ToLowerInvariant();
            var defaultPort = request.Scheme == "https" ? ":443" : ":80";
            if (host.EndsWith(defaultPort, StringComparison.Ordinal))
            {
                host = host.Substring(0, host.Length - defaultPort.Length);
            }

            var url = request.Scheme + "://" + host + request.RawPath;
            var normalized = string.Join("&", parameters
                .Select(x => new KeyValuePair<string, string>(Encode(x.Key), Encode(x.Value)))
                .OrderBy(x => x.Key, StringComparer.Ordinal)
                .ThenBy(x => x.Value, StringComparer.Ordinal)
                .Select(x => x.Key + "=" + x.Value));
            var signatureBase = request.Method + "&" + Encode(url) + "&" + Encode(normalized);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> Pairs(string query, bool decode)
        {
            foreach (var pair in (query ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                var name = eq < 0 ? pair : pair.Substring(0, eq);
                var value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                yield return decode
                    ? new KeyValuePair<string, string>(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')))
                    : new KeyValuePair<string, string>(name, value);
            }
        }

        /// <summary>RFC 5849 3.6 percent-encoding.</summary>
        private static string Encode(string value)
        {
            var result = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                var c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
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

        public static HttpResponse Unauthorized(OAuthResult result)
        {
            var response = HttpResponse.Text(401, result.Error);
            response.Headers["WWW-Authenticate"] = "OAuth";
            return response;
        }

        private static string NewToken(AccountsData accounts, long userId)
        {
            var token = DataStore.NewSecret();
            accounts.Tokens[token] = new TokenData { Secret = DataStore.NewSecret(), UserId = userId, Issued = DateTime.UtcNow };
            return token;
        }

        #endregion

        /// <summary>Answers the paths of this service, or returns null for any other path.</summary>
        public HttpResponse Handle(HttpRequest request, string path)
        {
            if (path.StartsWith("/sso/", StringComparison.Ordinal))
            {
                return SignOn(request, path);
            }

            if (path.StartsWith("/connect/", StringComparison.Ordinal))
            {
                return Dashboard(request);
            }

            switch (path)
            {
                case "/oauth-service/oauth/preauthorized":
                    return Preauthorized(request);
                case "/oauth-service/oauth/webToken":
                    return WebToken(request);
                case "/user-service-1.0/json/account":
                    return WithAccount(request, (accounts, account) => HttpResponse.Json(new JObject
                    {
                        ["account"] = new JObject { ["userid"] = account.UserId, ["username"] = account.Username, ["email"] = account.Email }
                    }));
                case "/userprofile-service/socialProfile":
                    return WithAccount(request, (accounts, account) => HttpResponse.Json(new JObject
                    {
                        ["profileId"] = account.UserId,
                        ["displayName"] = account.DisplayName,
                        ["fullName"] = account.FullName,
                        ["profileImageUrlLarge"] = m_store.FileUrl(account.ProfileImage),
                        ["profileImageUrlMedium"] = m_store.FileUrl(account.ProfileImage),
                        ["profileImageUrlSmall"] = m_store.FileUrl(account.ProfileImage),
                        ["location"] = account.Location,
                    }));
                case "/userprofile-service/userprofile/user-settings":
                    return UserSettings(request);
                default:
                    return null;
            }
        }

        /// <summary>Runs the answer with the account of the request's token; 401 when the request is not signed by one.</summary>
        public HttpResponse WithAccount(HttpRequest request, Func<AccountsData, AccountData, HttpResponse> answer)
        {
            lock (m_store.Lock)
            {
                var accounts = m_store.Accounts();
                var check = Verify(request, accounts, true);
                if (!check.Ok)
                {
                    return Unauthorized(check);
                }

                var account = accounts.Accounts.FirstOrDefault(x => x.UserId == check.Token.UserId);
                if (account == null)
                {
                    return Unauthorized(new OAuthResult { Error = "The token's account is gone." });
                }

                check.Token.UsageCount++;
                var response = answer(accounts, account);
                m_store.Save(accounts);
                return response;
            }
        }

        #region Sign-on

        private HttpResponse SignOn(HttpRequest request, string path)
        {
            if (path == "/sso/signin" && request.Method == "POST")
            {
                return SignIn(request);
            }

            if (path == "/sso/done")
            {
                return HttpResponse.Text(200, "<html><body><p>Signed in.</p></body></html>", "text/html; charset=utf-8");
            }

            // Any other page (the widget's "embed?…") is the sign-in form.
            var service = request.Query["service"] ?? m_store.HttpBase + "/sso/done";
            var form = string.Format(CultureInfo.InvariantCulture,
                "<html><body><form method=\"post\" action=\"{0}/sso/signin\">" +
                "<input name=\"username\"/><input name=\"password\" type=\"password\"/>" +
                "<input name=\"service\" type=\"hidden\" value=\"{1}\"/><button type=\"submit\">Sign in</button></form></body></html>",
                m_store.HttpBase, WebUtility.HtmlEncode(service));
            return HttpResponse.Text(200, form, "text/html; charset=utf-8");
        }

        /// <summary>
        /// Form fields username, password (not checked) and service. Finds or makes the account
        /// and issues a ticket; redirects to the service URL with "service" and "ticket" in its
        /// query, or, for Accept: application/json, answers {ticket, service, userId}.
        /// </summary>
        private HttpResponse SignIn(HttpRequest request)
        {
            var form = request.Form;
            var username = (form["username"] ?? string.Empty).Trim();
            if (username.Length == 0)
            {
                return HttpResponse.Text(400, "A user name is needed.");
            }

            var service = string.IsNullOrEmpty(form["service"]) ? m_store.HttpBase + "/sso/done" : form["service"];
            string ticket;
            long userId;
            lock (m_store.Lock)
            {
                var accounts = m_store.Accounts();
                var account = accounts.Accounts.FirstOrDefault(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
                if (account == null)
                {
                    account = new AccountData
                    {
                        UserId = DataStore.NextId(accounts.Accounts.Select(x => x.UserId), 1000),
                        Username = username,
                        Email = username.Contains("@") ? username : username + "@example.invalid",
                        DisplayName = username,
                        FullName = username,
                    };
                    accounts.Accounts.Add(account);
                }

                ticket = "ST-" + DataStore.NewSecret();
                userId = account.UserId;
                accounts.Tickets[ticket] = new TicketData { UserId = userId, Service = service, Issued = DateTime.UtcNow };
                m_store.Save(accounts);
            }

            if ((request.Header("Accept") ?? string.Empty).Contains("application/json"))
            {
                return HttpResponse.Json(new JObject { ["ticket"] = ticket, ["service"] = service, ["userId"] = userId });
            }

            var response = HttpResponse.Text(302, "Signed in.");
            response.Headers["Location"] = service + (service.Contains("?") ? "&" : "?") + "service=" + service + "&ticket=" + ticket;
            return response;
        }

        #endregion

        #region Tokens

        /// <summary>
        /// Form login-url and ticket (a ticket from sign-on, used once) or old_token (a token this
        /// server issued, which is replaced); answers oauth_token and oauth_token_secret.
        /// Signed by the consumer alone.
        /// </summary>
        private HttpResponse Preauthorized(HttpRequest request)
        {
            if (request.Method != "POST")
            {
                return HttpResponse.Text(405, "POST only.");
            }

            lock (m_store.Lock)
            {
                var accounts = m_store.Accounts();
                var check = Verify(request, accounts, false);
                if (!check.Ok)
                {
                    return Unauthorized(check);
                }

                var form = request.Form;
                long userId;
                TicketData ticket;
                TokenData old;
                if (form["ticket"] != null)
                {
                    if (!accounts.Tickets.TryGetValue(form["ticket"], out ticket))
                    {
                        return Unauthorized(new OAuthResult { Error = "Unknown or used ticket." });
                    }

                    var loginUrl = form["login-url"] ?? string.Empty;
                    if (!string.IsNullOrEmpty(ticket.Service) && Uri.UnescapeDataString(loginUrl) != ticket.Service && loginUrl != ticket.Service)
                    {
                        return Unauthorized(new OAuthResult { Error = "The ticket was issued for another service." });
                    }

                    accounts.Tickets.Remove(form["ticket"]);
                    userId = ticket.UserId;
                }
                else if (form["old_token"] != null && accounts.Tokens.TryGetValue(form["old_token"], out old))
                {
                    accounts.Tokens.Remove(form["old_token"]);
                    userId = old.UserId;
                }
                else
                {
                    return Unauthorized(new OAuthResult { Error = "Neither a ticket nor a known old token." });
                }

                var token = NewToken(accounts, userId);
                m_store.Save(accounts);
                return HttpResponse.Text(200, "oauth_token=" + token + "&oauth_token_secret=" + accounts.Tokens[token].Secret);
            }
        }

        private HttpResponse WebToken(HttpRequest request)
        {
            return WithAccount(request, (accounts, account) =>
            {
                var webToken = DataStore.NewSecret();
                var now = DateTime.UtcNow;
                accounts.WebTokens[webToken] = new TokenData { UserId = account.UserId, Issued = now };
                return HttpResponse.Json(new JObject
                {
                    ["webToken"] = webToken,
                    ["consumerId"] = 1,
                    ["userProfileId"] = account.UserId,
                    ["createDate"] = now.ToString("s", CultureInfo.InvariantCulture),
                    ["expireDate"] = now.AddHours(1).ToString("s", CultureInfo.InvariantCulture),
                    ["lastUsedDate"] = now.ToString("s", CultureInfo.InvariantCulture),
                    ["usageCount"] = 0,
                });
            });
        }

        /// <summary>The account web site: the dashboard, opened with a web token, greets its owner.</summary>
        private HttpResponse Dashboard(HttpRequest request)
        {
            lock (m_store.Lock)
            {
                var accounts = m_store.Accounts();
                TokenData webToken;
                var key = request.Query["web_token"];
                if (key == null || !accounts.WebTokens.TryGetValue(key, out webToken))
                {
                    return HttpResponse.Text(200, "<html><body><p>Not signed in.</p></body></html>", "text/html; charset=utf-8");
                }

                webToken.UsageCount++;
                m_store.Save(accounts);
                var account = accounts.Accounts.First(x => x.UserId == webToken.UserId);
                return HttpResponse.Text(200, "<html><body><p>Dashboard of " + WebUtility.HtmlEncode(account.DisplayName) + "</p></body></html>", "text/html; charset=utf-8");
            }
        }

        #endregion

        /// <summary>GET (with ?id= the token's user) or PUT the account's user settings.</summary>
        private HttpResponse UserSettings(HttpRequest request)
        {
            return WithAccount(request, (accounts, account) =>
            {
                if (request.Method == "PUT")
                {
                    var body = JObject.Parse(request.BodyText);
                    Merge(account.UserData, body["userData"] as JObject);
                    Merge(account.UserSleep, body["userSleep"] as JObject);
                    return HttpResponse.Json(true);
                }

                long id;
                if (long.TryParse(request.Query["id"], NumberStyles.Integer, CultureInfo.InvariantCulture, out id) &&
                    id != account.UserId && accounts.Accounts.Any(x => x.UserId == id))
                {
                    return HttpResponse.Text(403, "Another user's settings.");
                }

                // Settings never set read as the service's own defaults (statute, 12 hours, male).
                var userData = new JObject { ["gender"] = "MALE", ["measurementSystem"] = "statute_us", ["timeFormat"] = "time_twelve_hr", ["activityLevel"] = "0" };
                Merge(userData, account.UserData);
                return HttpResponse.Json(new JObject { ["id"] = account.UserId, ["userData"] = userData, ["userSleep"] = account.UserSleep });
            });
        }

        private static void Merge(JObject into, JObject from)
        {
            if (from == null)
            {
                return;
            }

            foreach (var property in from.Properties().Where(x => x.Value.Type != JTokenType.Null))
            {
                into[property.Name] = property.Value;
            }
        }
    }
}
