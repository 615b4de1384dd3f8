/*
 * Records that a unit changed at a given time, with the kind of change and the unit's details. It
 * is sent in batches or alone through UnitAnalyticEventRequest.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System;
    using System.Runtime.Serialization;
    [DataContract]
    public class ExpressUnitChangedEvent
    {
        [DataMember(Order = 1)]
        public DateTime Timestamp { get; set; }

        [DataMember(Order = 2)]
        public ExpressUnitChangeType ChangeType { get; set; }

        [DataMember(Order = 3)]
        public AnalyticUnitInfo UnitInfo { get; set; }
    }
}
