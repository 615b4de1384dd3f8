/*
 * Minimal unit description: numeric id, serial number, an optional FirstFix value and a
 * Unicode-support flag. Because FirstFix is nullable, an absent value is kept distinct from zero.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Common
{
    [DataContract(IsReference = true)]
    public class BasicUnitInfo : IBasicUnitInfo
    {
        [DataMember(Order = 1)]
        public long UnitId { get; set; }

        [DataMember(Order = 2)]
        public string SerialNumber { get; set; }

        [DataMember(Order = 3)]
        public long? FirstFix { get; set; }

        [DataMember(Order = 4)]
        public bool SupportsUnicode { get; set; }
    }
}
