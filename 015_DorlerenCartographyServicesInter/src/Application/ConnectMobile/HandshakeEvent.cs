/*
 * Describes one handshake in the ConnectMobile analytics: bonding type, client and unit info,
 * result, segment, error, background flag and network info. Members are declared out of Order
 * sequence, but serialization follows the Order values, not the declaration order.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile
{
    using System.Runtime.Serialization;
    using Dto.Application.Analytics;
    using ConnectMobile.Analytics;

    /// <summary>
    /// IsReference = true makes DataContractSerializer write object ids and references, so an
    /// instance shared within the graph is written once.
    /// </summary>
    [DataContract(IsReference = true)]
    public class HandshakeEvent
    {
        [DataMember(Order = 3)]
        public HandshakeBondingType BondingType { get; set; }

        [DataMember(Order = 1)]
        public ClientInfo ClientInfo { get; set; }

        [DataMember(Order = 6)]
        public ErrorInfo ErrorInfo { get; set; }

        /// <summary>
        /// Nullable, so an unknown background state stays distinct from false.
        /// </summary>
        [DataMember(Order = 7)]
        public bool? IsBackground { get; set; }

        [DataMember(Order = 8)]
        public NetworkInfo NetworkInfo { get; set; }

        [DataMember(Order = 4)]
        public ActionResult Result { get; set; }

        [DataMember(Order = 5)]
        public string Segment { get; set; }

        [DataMember(Order = 2)]
        public AnalyticUnitInfo UnitInfo { get; set; }
    }
}
