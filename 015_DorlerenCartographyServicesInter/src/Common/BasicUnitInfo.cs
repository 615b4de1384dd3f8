/*
 * Minimal unit identity that implements IBasicUnitInfo: a numeric id, a serial number, a nullable
 * FirstFix value and a flag for Unicode support.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    [DataContract(IsReference = true)]
    public class BasicUnitInfo : IBasicUnitInfo
    {
        [DataMember(Order = 1)]
        public long UnitId { get; set; }

        [DataMember(Order = 2)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Null means the sender gave no FirstFix value.
        /// </summary>
        [DataMember(Order = 3)]
        public long? FirstFix { get; set; }

        [DataMember(Order = 4)]
        public bool SupportsUnicode { get; set; }
    }
}
