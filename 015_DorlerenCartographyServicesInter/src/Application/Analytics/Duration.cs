/*
 * Start and end times of a timed activity; no elapsed time is computed here, so consumers subtract
 * TimeStarted from TimeEnded themselves.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System;
    using System.Runtime.Serialization;
    [DataContract]
    public class Duration
    {
        [DataMember(Order = 1)]
        public DateTime TimeStarted { get; set; }
        [DataMember(Order = 2)]
        public DateTime TimeEnded { get; set; }
    }
}
