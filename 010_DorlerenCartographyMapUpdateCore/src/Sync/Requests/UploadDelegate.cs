/*
 * POSTs the raw bytes of a local file to a URL supplied by the caller and builds an UploadResponse
 * from the HTTP status and headers. The file is read when the request body is built, not at
 * construction. HandlesNoContent is true, and TranslateResponse creates a response when the body
 * produced none, so an empty reply still yields a result carrying the status code and headers.
 */
using System;
using System.IO;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    public class UploadDelegate : CoreJsonDelegate<UploadResponse, UploadResponse>
    {
        private CoreDevice m_device;
        private string m_path;
        private string m_url;

        public UploadDelegate(CoreDevice device, string path, string url)
        {
            m_device = device;
            m_path = path;
            m_url = url;
        }

        protected override object BuildRequestBody()
        {
            // The whole file is loaded into memory. A missing or unreadable path throws here, when
            // the body is built.
            return File.ReadAllBytes(m_path);
        }

        protected override UploadResponse TranslateResponse(UploadResponse response, HttpWebResponse webResponse)
        {
            // A null deserialized response, as with an empty reply, is replaced so the header
            // values below always have somewhere to go.
            if (null == response)
            {
                response = new UploadResponse();
            }

            response.ResponseCode = webResponse.StatusCode;
            // A missing location header yields an empty string rather than null.
            response.StatusUrl = webResponse.Headers["location"] ?? String.Empty;
            long delayTime=0;
            string s = webResponse.Headers["location-in-milliseconds"] ?? String.Empty;
            // DelayTime is set only when the header parses as a 64-bit integer. For example,
            // "1500" gives 1500, while an absent header or "soon" leaves DelayTime as the response
            // already had it.
            if(Int64.TryParse(s,out delayTime))
            { response.DelayTime = delayTime; }
            return response;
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
