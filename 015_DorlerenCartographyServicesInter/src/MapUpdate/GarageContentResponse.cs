using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    [DataContract(IsReference = true)]
    public class GarageContentResponse
    {
        /// <summary>
        /// An empty list may arrive as null after protobuf serialization.
        /// </summary>
        [DataMember(Order = 1)]
        public List<GarageContentItem> Items { get; set; }
    }

    /// <summary>
    /// One garage item: its single content file and its preview files.
    /// </summary>
    [DataContract(IsReference = true)]
    public class GarageContentItem
    {
        [DataMember(Order = 1)]
        public int Id { get; set; }

        /// <summary>
        /// Vehicle, Voices or Collection.
        /// </summary>
        [DataMember(Order = 2)]
        public string ContentType { get; set; }

        [DataMember(Order = 3)]
        public string DisplayName { get; set; }

        [DataMember(Order = 4)]
        public string Description { get; set; }

        [DataMember(Order = 5)]
        public string LongDescription { get; set; }

        [DataMember(Order = 6)]
        public UrlDto ContentUrl { get; set; }

        [DataMember(Order = 7)]
        public List<UrlDto> PreviewUrls { get; set; }

        [DataMember(Order = 8)]
        public bool IsFeatured { get; set; }

        [DataMember(Order = 9)]
        public DateTime UpdatedDate { get; set; }

        /// <summary>
        /// Keys of other garage items that go with this one.
        /// </summary>
        [DataMember(Order = 10)]
        public List<string> RelatedKeys { get; set; }
    }
}
