/*
 * Batches Express analytics events from one client into one request: launches, exits, unit changes
 * and finished update stages, each in its own list. The client info at Order 1 applies to every
 * event in the batch.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    [DataContract]
    public class ExpressAnalyticEventRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo ClientInfo { get; set; }

        /// <summary>
        /// The lists start at Order 10, leaving 2 to 9 unused; renumbering them breaks reading of
        /// data written with the old numbers.
        /// </summary>
        [DataMember(Order = 10)]
        public List<ExpressLaunchEvent> LaunchEvents { get; set; }

        [DataMember(Order = 11)]
        public List<ExpressExitEvent> ExitEvents { get; set; }

        [DataMember(Order = 12)]
        public List<ExpressUnitChangedEvent> UnitChangedEvents { get; set; }

        [DataMember(Order = 13)]
        public List<ExpressUpdateStageEndedEvent> UpdateStageEndedEvents { get; set; }
    }
}
