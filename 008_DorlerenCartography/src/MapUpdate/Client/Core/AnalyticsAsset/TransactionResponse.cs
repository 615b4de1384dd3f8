using System.Collections.Generic;
using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    /// <summary>
    /// The report server's answer: the transaction's status and one response per service request.
    /// Part of the report server's protobuf messages; fields are numbered in the order listed.
    /// </summary>
    [ProtoContract(Name = "TransactionResponse")]
    public class TransactionResponse
    {
        private readonly List<ServiceResponse> m_serviceResponse = new List<ServiceResponse>();

        [ProtoMember(1)]
        public TransactionStatus transaction_status { get; set; }

        [ProtoMember(2)]
        public List<ServiceResponse> service_response { get { return m_serviceResponse; } }
    }
}
