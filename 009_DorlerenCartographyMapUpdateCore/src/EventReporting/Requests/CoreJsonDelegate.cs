using System.IO;
using System.Net;
using System.Text;
using Dorleren.Cartography.MapUpdate.GLib;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests
{
    /// <summary>
    /// Generic delegate that can be used to encapsulate a server URL and processing.
    /// </summary>
    /// <typeparam name="TResult">The processed format of the data returned by the server.</typeparam>
    /// <typeparam name="TResponse">The format the request returns.</typeparam>
    public abstract class CoreJsonDelegate<TResult, TResponse> : IServerRequestDelegate<TResult>
    {
        #region Abstract properties

        /// <summary>
        /// The web address that this delegate points to.
        /// </summary>
        protected abstract string Address { get; }

        /// <summary>
        /// The HTTP method that this delegate uses.
        /// </summary>
        protected abstract string HttpMethod { get; }

        /// <summary>
        /// Sets the content type in the web headers.
        /// </summary>
        protected abstract string ContentType { get; }

        /// <summary>
        /// Translates the delegate's response from the server into a format usable by the service.
        /// </summary>
        /// <param name="response">The response from the server.</param>
        /// <param name="webResponse">The WebResponse containing the headers and response.</param>
        /// <returns>The translated response from the server.</returns>
        protected abstract TResult TranslateResponse(TResponse response, HttpWebResponse webResponse);

        #endregion

        #region Virtual properties

        /// <summary>
        /// Sets any custom headers that should be added to the web request before sending.
        /// </summary>
        protected virtual WebHeaderCollection WebHeaders
        {
            get
            {
                // A new, empty collection on every call. Overrides return extra headers that
                // CreateRequest merges into the request, and an empty collection adds nothing.
                return new WebHeaderCollection();
            }
        }

        /// <summary>
        /// Sets the request body JSON to preserve types.
        /// </summary>
        protected virtual TypeNameHandling TypeNameHandling 
        {
            get
            {
                // None writes and reads no $type metadata. The same value is used to serialize the
                // request body and to deserialize the response, so changing it affects both
                // directions.
                return TypeNameHandling.None;
            }
        }

        /// <summary>
        /// Set whether the request body should be JSON serialized.
        /// Used for example when sending FIT data.
        /// </summary>
        protected virtual bool ShouldSerialize
        {
            get
            {
                // When false, BuildRequestBody must return a byte[]. CreateRequest casts it
                // directly, and any other type throws InvalidCastException.
                return true;
            }
        }

        /// <summary>
        /// Some requests are expected to return NoContent responses. This property determines
        /// whether a specific delegate supports that.
        /// </summary>
        public virtual bool HandlesNoContent
        {
            get
            {
                // When false, CoreServerRequest skips translation of a 204 reply, and the result
                // stays default(TResult).
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Creates a new delegate.
        /// </summary>
        public CoreJsonDelegate()
        {
        }

        /// <summary>
        /// Creates a web request for the data in this delegate.
        /// </summary>
        /// <returns>A web request.</returns>
        public WebRequest CreateRequest(out byte[] requestData)
        {
            // The body is built first because a null body marks a request with no body.
            object requestBody = this.BuildRequestBody();

            WebRequest request = WebRequest.Create(this.Address);
            request.Method = this.HttpMethod;
            request.ContentType = this.ContentType;

            request.Headers.Add(this.WebHeaders);

            // Serialize our request body into a byte array that can be written to the request stream later.
            requestData = null;
            if (requestBody != null) {
                if (!ShouldSerialize)
                {
                    requestData = (byte[])requestBody;
                }
                else
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.TypeNameHandling = TypeNameHandling;

                    string requestString = JsonConvert.SerializeObject(requestBody, settings);
                    // The stream is not written here. CoreServerRequest sets ContentLength from
                    // this array's length and then writes it.
                    requestData = System.Text.Encoding.UTF8.GetBytes(requestString);                
                }

            } else {
                // Only bodyless requests get an explicit zero length, so they declare an empty
                // body.
                request.ContentLength = 0;
            }

            return request;
        }

        /// <summary>
        /// Translates the response from the server and breaks it down into usable objects.
        /// </summary>
        /// <param name="webResponse">The response from the server.</param>
        public TResult TranslateResponse(HttpWebResponse webResponse)
        {
            TResponse response = default(TResponse);
            // A 204 reply has no body to parse, so response stays default(TResponse).
            // TranslateResponse overrides then receive null for reference types.
            if (webResponse.StatusCode != HttpStatusCode.NoContent)
            {
                using (var sr = new StreamReader(webResponse.GetResponseStream()))
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.TypeNameHandling = TypeNameHandling;

                    response = JsonConvert.DeserializeObject<TResponse>(sr.ReadToEnd(), settings);
                    sr.Close();

                    if (response.Implements<IJsonMetaObject>())
                    {
                        // Meta-objects swap their members for concrete types before translation.
                        // The object returned must still cast to TResponse.
                        response = (TResponse)((IJsonMetaObject)response).ConvertToConcrete();
                    }
                }
            }

            return TranslateResponse(response, webResponse);
        }

        /// <summary>
        /// Builds the request body object.
        /// </summary>
        /// <returns>An object that will be serialized into the request body.</returns>
        protected virtual object BuildRequestBody()
        {
            // Build the request body object if applicable.
            return null;
        }
    }
}
