using System.IO;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    /// <summary>
    /// Posts the raw bytes of a device file read to the computer to an upload location and
    /// reports the HTTP status; an empty (204) answer is a valid one.
    /// </summary>
    public class UploadDelegate : CoreJsonDelegate<HttpStatusCode, object>
    {
        private readonly IDevice m_device;
        private readonly string m_path;
        private readonly string m_url;

        public UploadDelegate(IDevice device, string path, string url)
        {
            m_device = device;
            m_path = path;
            m_url = url;
        }

        /// <summary>
        /// The whole file, read when the request is built.
        /// </summary>
        protected override object BuildRequestBody()
        {
            return File.ReadAllBytes(m_path);
        }

        protected override HttpStatusCode TranslateResponse(object response, HttpWebResponse webResponse)
        {
            return webResponse.StatusCode;
        }

        protected override string Address
        {
            get { return m_url; }
        }

        protected override string HttpMethod
        {
            get { return "POST"; }
        }

        protected override string ContentType
        {
            get { return "application/octet-stream"; }
        }

        /// <summary>
        /// The byte array is sent as it is, not serialized.
        /// </summary>
        protected override bool ShouldSerialize
        {
            get { return false; }
        }

        public override bool HandlesNoContent
        {
            get { return true; }
        }
    }
}
