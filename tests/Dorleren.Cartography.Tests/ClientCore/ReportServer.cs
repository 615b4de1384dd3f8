using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset;

namespace Dorleren.Cartography.Tests.ClientCore
{
    /// <summary>
    /// Stands in for the error report server, which is not here: registered in this process for
    /// its address, it keeps each protobuf transaction posted to it and answers that the asset
    /// was saved.
    /// </summary>
    internal sealed class ReportServer : WebRequest, IWebRequestCreate
    {
        public static readonly BlockingCollection<TransactionRequest> Received = new BlockingCollection<TransactionRequest>();

        private readonly MemoryStream m_body = new MemoryStream();

        /// <summary>Registers the stand-in for the server's address; again is a no-op.</summary>
        public static void Register()
        {
            RegisterPrefix("http://reports.example/", new ReportServer());
        }

        public WebRequest Create(Uri uri) { return new ReportServer(); }

        public override WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
        public override string Method { get; set; }
        public override string ContentType { get; set; }
        public override int Timeout { get; set; }

        public override Stream GetRequestStream() { return m_body; }

        public override WebResponse GetResponse()
        {
            Received.Add(ProtoBuf.Serializer.Deserialize<TransactionRequest>(new MemoryStream(m_body.ToArray())));
            var response = new TransactionResponse { transaction_status = TransactionStatus.OK };
            response.service_response.Add(new ServiceResponse
            {
                service_status = ServiceStatus.OK,
                device_asset_response = new DeviceAssetResponse { device_asset_status = DeviceAssetStatus.OK, save_asset_response = new DeviceAssetInfoResponse { asset_saved = true } },
            });
            var body = new MemoryStream();
            ProtoBuf.Serializer.Serialize(body, response);
            return new Response(body.ToArray());
        }

        private sealed class Response : WebResponse
        {
            private readonly byte[] m_body;
            public Response(byte[] body) { m_body = body; }
            public override Stream GetResponseStream() { return new MemoryStream(m_body); }
        }
    }
}
