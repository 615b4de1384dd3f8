using System;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;

using ProtoBuf;

using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests
{
    /// <summary>
    /// Encapsulates a server request made with Core
    /// </summary>
    public class CoreServerRequest<TResult>
    {
        #region Member variables

        /// <summary>
        /// Guards only m_hasStarted. The request itself runs outside the lock.
        /// </summary>
        private object m_lock = new Object(); 
        private bool m_hasStarted;
        private IServerRequestDelegate<TResult> m_requestDelegate;

        #endregion

        #region Event Handlers

        /// <summary>
        /// A method to call after the web request successfully completes.
        /// </summary>
        /// <param name="del"></param>
        /// <param name="result"></param>
        public delegate void RequestCompleteHandler(IServerRequestDelegate<TResult> del, TResult result);

        /// <summary>
        /// Fires when the web request is complete.
        /// </summary>
        public event RequestCompleteHandler RequestComplete;

        /// <summary>
        /// Event handler for request completion. Fires the RequestComplete event when
        /// the request is procured.
        /// </summary>
        /// <param name="result">The result of the request from the server.</param>
        public void OnRequestComplete(TResult result)
        {
            // Copied to a local so that a handler unsubscribing on another thread between the
            // check and the call cannot cause a NullReferenceException.
            RequestCompleteHandler evt = RequestComplete;
            if (evt != null) {
                evt(m_requestDelegate, result);
            }
        }

        /// <summary>
        /// A method to call after the web request fails.
        /// </summary>
        /// <param name="del"></param>
        /// <param name="result"></param>
        /// <param name="error"></param>
        public delegate void RequestFailedHandler(IServerRequestDelegate<TResult> del, TResult result, Exception error);

        /// <summary>
        /// Fires when the web request fails for any reason.
        /// </summary>
        public event RequestFailedHandler RequestFailed;

        /// <summary>
        /// Event handler for request failure. Fires the RequestFailed event when
        /// the request fails.
        /// </summary>
        /// <param name="result">The result of the request from the server.</param>
        public void OnRequestFailed(TResult result, Exception error)
        {
            // Local copy for the same reason as in OnRequestComplete.
            RequestFailedHandler evt = RequestFailed;
            if (evt != null) {
                evt(m_requestDelegate, result, error);
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a Server Request from the given Core's Server Request.
        /// </summary>
        public CoreServerRequest(IServerRequestDelegate<TResult> requestDelegate)
        {
            m_hasStarted = false;
            m_requestDelegate = requestDelegate;
        }
        #endregion

        /// <summary>
        /// Performs the request
        /// </summary>
        public TResult PerformRequest()
        {
            // Lock so that the request can only be started once.
            lock(m_lock) {
                // Each instance performs exactly one request, even after a failure. To retry,
                // create a new CoreServerRequest.
                if (m_hasStarted) { 
                    throw new InvalidOperationException("Attempted to perform a request that has already started.");
                }
                m_hasStarted = true;
            }

            byte[] requestData = null;
            HttpWebRequest request = (HttpWebRequest)m_requestDelegate.CreateRequest(out requestData);
            // In milliseconds. It applies to GetRequestStream and GetResponse.
            request.Timeout = 30000; // default of 30 seconds
            // Also advertises gzip and deflate to the server. Compressed replies are decoded
            // before TranslateResponse reads them.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            // add OAuth header if this equipment requires it
            AddOAuthHeader(request);

            TResult result = default(TResult);
            
            try {
                // Write Request body to stream
                if (requestData != null) {
                    // ContentLength has to be set before GetRequestStream is called.
                    request.ContentLength = requestData.Length;
                    using(Stream stream = request.GetRequestStream()) {
                        stream.Write(requestData, 0, requestData.Length);
                        stream.Flush();
                        stream.Close();
                    }
                }

                using(HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                    // Process any response
                    if (m_requestDelegate.HandlesNoContent || response.StatusCode != HttpStatusCode.NoContent) {
                        // A 204 is skipped unless the delegate opts in, and result then stays
                        // default.
                        result = m_requestDelegate.TranslateResponse(response);
                    }
                    
                    response.Close();
                }
                
            } catch(WebException e) {

                HttpWebResponse webResponse = e.Response as HttpWebResponse;
                // 555 is a server-defined status. Its body is a protobuf CustomServerError, not
                // JSON.
                if (webResponse != null && webResponse.StatusCode == (HttpStatusCode)555) {
                    GLog.Warning("Custom server error 555 encountered.");
                    
                    using (Stream stream = webResponse.GetResponseStream()) {
                        var customException = Serializer.Deserialize<CustomServerError>(stream);

                        stream.Flush();
                        stream.Close();

                        // Throw our own exception containing the information
                        // That was sent down from the server as part of the
                        // custom exception body
                        CoreWebException coreWebException = new CoreWebException(e);
                        coreWebException.CustomServerMessage = customException.CustomServerErrorMessage;
                        coreWebException.ServerExceptionMessage = customException.ExceptionMessage;
                        coreWebException.ServerExceptionType = customException.ExceptionType;

                        // Listeners hear about the failure before the exception propagates. result
                        // is still default at this point.
                        OnRequestFailed(result, coreWebException);
                        throw coreWebException;
                    }
                } 
                else if (webResponse != null && webResponse.StatusCode == HttpStatusCode.Unauthorized &&
                    m_requestDelegate.Implements<IRequiresOAuth>()) 
                {
                    // Handle the case where the endpoint expects OAuth but we identified ourselves incorrectly.
                    IRequiresOAuth oauthDelegate = m_requestDelegate as IRequiresOAuth;
                    // On a 401 for an OAuth delegate, log the endpoint and body before rethrowing.
                    // The device's OAuth entry is kept by the service, which marks it on its own
                    // requests.
                    GLog.Warning("OAuth authentication failed for device {0}.", oauthDelegate.UnitId);
                    GLog.Warning("webRequest Endpoint: {0}", request.Address);
                    if (requestData != null) {
                        GLog.Warning("webRequest Body: {0}", System.Text.Encoding.Default.GetString(requestData));
                    }

                    OnRequestFailed(result, e);
                    throw;
                }
                else if (webResponse != null && webResponse.StatusCode == HttpStatusCode.Conflict) {
                    // The 409 body is translated so failure handlers receive the server's details.
                    // The exception is still rethrown.
                    result = m_requestDelegate.TranslateResponse(webResponse);
                    OnRequestFailed(result, e);
                    throw;
                } 
                else if (webResponse != null && webResponse.StatusCode == (HttpStatusCode)419) {
                    // Validation error
                    result = m_requestDelegate.TranslateResponse(webResponse);
                }
                else { 
                    // Every other error, including one with no response at all, is reported and
                    // rethrown with its stack intact.
                    OnRequestFailed(result, e); 
                    throw; 
                }
            } finally {
                try {
                    // Runs on every path, including rethrows. A WebException from Abort is
                    // swallowed so it cannot replace the original exception.
                    request.Abort();
                } catch(WebException) {}
            }

            // Reached on success and on a 419 validation reply. The 419 body is returned as a
            // normal result and RequestFailed is not raised.
            OnRequestComplete(result);
            return result;
        }

        /// <summary>
        /// Use this method to fire and forget requests.
        /// </summary>
        public void PerformAsyncRequest()
        {
            // Runs on a pool thread. Exceptions are logged here because an unhandled one on that
            // thread would end the process, and results arrive only through the events.
            ThreadPool.QueueUserWorkItem(delegate(object s)
            {
                try {
                    PerformRequest();
                } catch (Exception e) {
                    GLog.Error("Request for {0} failed.", m_requestDelegate.GetType().Name);
                    GLog.Error(e);
                }
            });
        }

        /// <summary>
        /// Adds the OAuth header to the outgoing request if the request delegate
        /// requires it.
        /// </summary>
        /// <param name="request">The <see cref="WebRequest"/> being sent.</param>
        private void AddOAuthHeader(WebRequest request)
        {
            // Delegates without IRequiresOAuth are sent unsigned.
            if (!m_requestDelegate.Implements<IRequiresOAuth>()) {
                return;
            }

            CoreOAuthDto requestCredentials = ((IRequiresOAuth)m_requestDelegate).OAuthInfo;

            // The signature covers the request's full URI unless the delegate supplies its own
            // through ICustomOAuthUri.
            string requestUri = request.RequestUri.AbsoluteUri;
            if (m_requestDelegate.Implements<ICustomOAuthUri>())
            {
                requestUri = ((ICustomOAuthUri)m_requestDelegate).OAuthUri;
            }

            var oauth = new OAuthRequestBuilder(requestUri);
            string signatureBase = "";
            string authorization = "";

            // An empty token selects two-legged signing. A null token does not equal string.Empty
            // and takes the three-legged branch.
            if (requestCredentials.Token == string.Empty) // Two-legged auth
            {
                signatureBase = oauth.GenerateSignatureBase(request.Method);
                authorization = oauth.GenerateHeader(signatureBase);
            }
            else // Three-legged auth
            {
                signatureBase = oauth.GenerateSignatureWithToken(request.Method, requestCredentials.Token, requestCredentials.TokenSecret);
                authorization = oauth.GenerateHeader(requestCredentials.Token, signatureBase);
            }

            request.Headers.Add("Authorization", authorization);
        }

    }
}
