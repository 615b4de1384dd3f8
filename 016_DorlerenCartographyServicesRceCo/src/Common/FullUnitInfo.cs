/*
 * Data contract for requests that need the unit's software and installed content. Members are
 * written in Order 1 to 8, and IsReference = true keeps object identity within a graph. Both lists
 * start null, so a receiver must allow for them being absent.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Common
{
    /// <summary>
    /// BasicUnitInfo plus the unit's software and installed content, for requests that pick
    /// content for the unit.
    /// </summary>
    [DataContract(IsReference = true)]
    public class FullUnitInfo : IBasicUnitInfo
    {
        [DataMember(Order = 1)]
        public long UnitId { get; set; }

        [DataMember(Order = 2)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Nullable, so an unknown value stays null on the wire rather than turning into 0.
        /// </summary>
        [DataMember(Order = 3)]
        public long? FirstFix { get; set; }

        [DataMember(Order = 4)]
        public string SoftwarePartNumber { get; set; }

        [DataMember(Order = 5)]
        public string SoftwareVersion { get; set; }

        [DataMember(Order = 6)]
        public List<string> SupportedContentTypes { get; set; }

        [DataMember(Order = 7)]
        public List<string> CurrentPartNumbers { get; set; }

        [DataMember(Order = 8)]
        public bool SupportsUnicode { get; set; }
    }
}
