/*
 * Outcome of a build stage: its start and end times, its result and any error details.
 * ExpressUpdateStageEndedEvent holds it as BuildInfo.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;
    [DataContract]
    public class ExpressBuildInfo
    {
        [DataMember(Order = 1)]
        public Duration Duration { get; set; }

        [DataMember(Order = 2)]
        public ExpressActionResult Result { get; set; }

        [DataMember(Order = 3)]
        public ErrorInfo Error { get; set; }
    }
}
