using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    /// <summary>
    /// One installable content of a map update, with its files (Urls), the content that must go
    /// with it (AdditionalContent) and smaller alternatives to it (SmallerContentOptions).
    /// </summary>
    [DataContract(IsReference = true)]
    public class DeliverableContent
    {
        public DeliverableContent()
        {
            // Both lists start empty, not null, so content sent without them can still be
            // enumerated. Protobuf-net runs this constructor before it reads a message.
            AdditionalContent = new List<DeliverableContent>();
            SmallerContentOptions = new List<DeliverableContent>();
        }

        [DataMember(Order = 1)]
        public string ContentType { get; set; }

        [DataMember(Order = 2)]
        public string DisplayName { get; set; }

        [DataMember(Order = 3)]
        public bool IsPackage { get; set; }

        [DataMember(Order = 4)]
        public bool IsRecommended { get; set; }

        [DataMember(Order = 5)]
        public bool IsReinstallOnly { get; set; }

        [DataMember(Order = 6)]
        public string PartNumber { get; set; }

        [DataMember(Order = 7)]
        public string PartNumberToReplace { get; set; }

        [DataMember(Order = 8)]
        public string Locale { get; set; }

        /// <summary>
        /// The file or part number this content replaces on the unit, or null.
        /// </summary>
        [DataMember(Order = 9)]
        public FileToRemove ContentToReplace { get; set; }

        [DataMember(Order = 10)]
        public List<UrlDto> Urls { get; set; }

        [DataMember(Order = 11)]
        public List<DeliverableContent> AdditionalContent { get; set; }

        [DataMember(Order = 12)]
        public List<DeliverableContent> SmallerContentOptions { get; set; }
    }
}
