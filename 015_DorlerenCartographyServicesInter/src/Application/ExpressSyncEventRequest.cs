/*
 * Reports the outcome of a sync operation: client and unit info, UX segment, result, error,
 * operation type, an untyped detail object and a background flag.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    using System.Runtime.Serialization;
    using Analytics;
    using ProtoBuf;

    [DataContract]
    public class ExpressSyncEventRequest
    {  
        [DataMember(Order = 1)]
        public EventClientInfo ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public AnalyticUnitInfo UnitInfo { get; set; }

        [DataMember(Order = 3)]
        public string ExpressUxSegment { get; set; }

        [DataMember(Order = 4)]
        public ExpressActionResult Result { get; set; }

        [DataMember(Order = 5)]
        public ErrorInfo Error { get; set; }

        [DataMember(Order = 6)]
        public SyncOperationType OperationType { get; set; }

        /// <summary>
        /// ProtoIgnore makes protobuf-net skip this member, so the protobuf form never carries
        /// SyncDetail, while DataContract serializers still see it.
        /// </summary>
        [DataMember(Order = 7)]
        [ProtoIgnore]
        public object SyncDetail { get; set; }

        /// <summary>
        /// Nullable, so an unknown background state stays distinct from false.
        /// </summary>
        [DataMember(Order = 8)]
        public bool? IsBackground { get; set; }
    }
}
