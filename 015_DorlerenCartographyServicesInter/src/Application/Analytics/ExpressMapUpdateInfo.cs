/*
 * Describes a map update within an update stage: part number, group code, major and minor version,
 * update type, and a reinstall flag. It also holds the recommended and the selected content, each
 * as a part number and display name.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExpressMapUpdateInfo
    {
        [DataMember(Order = 1)]
        public string PartNumber { get; set; }

        [DataMember(Order = 2)]
        public string GroupCode { get; set; }

        [DataMember(Order = 3)]
        public int MajorVersion { get; set; }

        [DataMember(Order = 4)]
        public int MinorVersion { get; set; }

        /// <summary>
        /// This type is taken from the MapUpdate DTO namespace rather than from the analytics
        /// types.
        /// </summary>
        [DataMember(Order = 5)]
        public Dto.MapUpdate.MapUpdateType MapUpdateType { get; set; }

        [DataMember(Order = 6)]
        public bool IsReinstall { get; set; }

        /// <summary>
        /// Recommended and selected content sit side by side so a consumer can compare them;
        /// nothing here requires them to differ or to match.
        /// </summary>
        [DataMember(Order = 7)]
        public string RecommendedContentPartNumber { get; set; }

        [DataMember(Order = 8)]
        public string RecommendedContentDisplayName { get; set; }

        [DataMember(Order = 9)]
        public string SelectedContentPartNumber { get; set; }

        [DataMember(Order = 10)]
        public string SelectedContentDisplayName { get; set; }
    }
}
