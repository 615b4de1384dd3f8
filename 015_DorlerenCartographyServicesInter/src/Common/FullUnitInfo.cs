/*
 * Extended unit description that implements IBasicUnitInfo. Its first three members match
 * BasicUnitInfo, and it adds the software part number, the software version, and lists of
 * supported content types and current part numbers. It has no SupportsUnicode member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    /// <summary>
    /// With IsReference=true, DataContractSerializer writes an instance that appears several times
    /// in one graph only once and refers back to it by id.
    /// </summary>
    [DataContract(IsReference = true)]
    public class FullUnitInfo : IBasicUnitInfo
    {
        [DataMember(Order = 1)]
        public long UnitId { get; set; }

        [DataMember(Order = 2)]
        public string SerialNumber { get; set; }

        [DataMember(Order = 3)]
        public long? FirstFix { get; set; }

        [DataMember(Order = 4)]
        public string SoftwarePartNumber { get; set; }

        [DataMember(Order = 5)]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Both lists stay null unless the sender fills them.
        /// </summary>
        [DataMember(Order = 6)]
        public List<string> SupportedContentTypes { get; set; }

        [DataMember(Order = 7)]
        public List<string> CurrentPartNumbers { get; set; }
    }
}
