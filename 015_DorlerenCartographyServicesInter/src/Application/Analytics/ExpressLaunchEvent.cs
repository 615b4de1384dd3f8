/*
 * Records a single launch: when it happened, the launch method, and the name and version of the
 * launched component.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System;
    using System.Runtime.Serialization;
    [DataContract]
    public class ExpressLaunchEvent
    {
        [DataMember(Order = 1)]
        public DateTime Timestamp { get; set; }

        [DataMember(Order = 2)]
        public ExpressLaunchMethod LaunchMethod { get; set; }

        [DataMember(Order = 3)]
        public string ComponentName { get; set; }

        [DataMember(Order = 4)]
        public string ComponentVersion { get; set; }
    }
}
