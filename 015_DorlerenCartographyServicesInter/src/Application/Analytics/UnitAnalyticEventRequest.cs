/*
 * Sends a single unit-changed event with its client info, instead of the list used by
 * ExpressAnalyticEventRequest.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;

    [DataContract]
    public class UnitAnalyticEventRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo ClientInfo { get; set; }

        [DataMember(Order = 10)]
        public ExpressUnitChangedEvent UnitChangedEvent { get; set; }
    }
}
