/*
 * Records one device sync operation for analytics: the client and unit involved, the operation
 * type and its result, any error, network and background state, and a free-form detail object.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile
{
    using ProtoBuf;
    using System;
    using System.Runtime.Serialization;
    using AnalyticsDto = Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics;
    using ConnectMobileAnalyticsDto = Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile.Analytics;
    [DataContract(IsReference = true)]
    public class DeviceSyncEvent
    {
        [DataMember(Order = 1)]
        public ConnectMobileAnalyticsDto.ClientInfo ClientInfo { get; set; }

        [DataMember(Order = 6)]
        public AnalyticsDto.ErrorInfo ErrorInfo { get; set; }

        /// <summary>
        /// Nullable, so an event can leave background state unreported; null is distinct from
        /// false.
        /// </summary>
        [DataMember(Order = 7)]
        public bool? IsBackground { get; set; }

        [DataMember(Order = 8)]
        public ConnectMobileAnalyticsDto.NetworkInfo NetworkInfo { get; set; }

        [DataMember(Order = 3)]
        public SyncOperationType OperationType { get; set; }

        [DataMember(Order = 4)]
        public ConnectMobileAnalyticsDto.ActionResult Result { get; set; }

        [DataMember(Order = 5)]
        public String Segment { get; set; }

        [DataMember(Order = 2)]
        public AnalyticsDto.AnalyticUnitInfo UnitInfo { get; set; }

        /// <summary>
        /// ProtoIgnore keeps SyncDetail out of protobuf-net output despite its order 9, so only
        /// DataContract-based serializers see it.
        /// </summary>
        [DataMember(Order = 9)]
        [ProtoIgnore]
        public Object SyncDetail { get; set; }

    }
}
