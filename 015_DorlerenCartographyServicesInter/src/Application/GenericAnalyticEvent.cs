/*
 * One analytics event that has a type string and a timestamp, with two independent payload
 * members: a byte array named ZippedPayload and a JSON text string. Nothing here requires either
 * one to be set.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    [DataContract]
    public class GenericAnalyticEvent
    {
        [DataMember(Order = 1)]
        public String EventType { get; set; }
        
        [DataMember(Order = 2)]
        public DateTime TimeStamp { get; set; }

        [DataMember(Order = 3)]
        public Byte[] ZippedPayload { get; set; }
        
        [DataMember(Order = 4)]
        public String JsonPayload { get; set; }
    }
}
