using System.Collections.Generic;
using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    /// <summary>
    /// The message posted to the report server: one or more service requests. Part of the report
    /// server's protobuf messages; fields are numbered in the order listed.
    /// </summary>
    [ProtoContract(Name = "TransactionRequest")]
    public class TransactionRequest
    {
        private readonly List<ServiceRequest> m_serviceRequest = new List<ServiceRequest>();

        [ProtoMember(1)]
        public List<ServiceRequest> service_request { get { return m_serviceRequest; } }
    }
}
