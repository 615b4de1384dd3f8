/*
 * Carries one analytics event as a serializable data contract holding the event type name, a byte
 * payload and a timestamp.
 */
#region

using System;
using System.Runtime.Serialization;

#endregion

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    [DataContract]
    public class GenericAnalyticEventRequest
    {
        /// <summary>
        /// Order values set each member's position when serialized.
        /// </summary>
        [DataMember(Order = 1)]
        public String EventTypeFullyQualifiedName { get; set; }

		[DataMember(Order = 2)]
        public byte[] ZippedPayload { get; set; }

        [DataMember(Order = 3)]
        public DateTime TimeStamp { get; set; }
    }
}
