/*
 * Batch wrapper that sends many GenericAnalyticEvent items in a single request.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    [DataContract]
    public class GenericAnalyticEventsRequest
    {
        [DataMember(Order = 1)]
        public IEnumerable<GenericAnalyticEvent> GenericAnalyticEvents { get; set; }
    }
}
