/*
 * Records one exit: how long the run lasted, why it ended, the pages viewed, and the component
 * name and version.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ExpressExitEvent
    {
        [DataMember(Order = 1)]
        public Duration Duration { get; set; }

        [DataMember(Order = 2)]
        public ExpressExitReason ExitReason { get; set; }

        /// <summary>
        /// Each ExpressPageView carries its own Duration, so the list gives a separate time span
        /// for every page.
        /// </summary>
        [DataMember(Order = 3)]
        public List<ExpressPageView> PageHistory { get; set; }

        [DataMember(Order = 4)]
        public string ComponentName { get; set; }

        [DataMember(Order = 5)]
        public string ComponentVersion { get; set; }
    }
}
