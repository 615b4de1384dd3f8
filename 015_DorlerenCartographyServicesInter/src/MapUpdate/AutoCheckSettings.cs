using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    /// <summary>
    /// How often the client may check a unit for map updates by itself. A null
    /// DisableChecksUntil means checks are not paused.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AutoCheckSettings
    {
        [DataMember(Order = 1)]
        public bool IsAutoCheckEnabled { get; set; }

        [DataMember(Order = 2)]
        public DateTime? DisableChecksUntil { get; set; }

        [DataMember(Order = 3)]
        public int MinimumDaysBetweenChecks { get; set; }
    }
}
