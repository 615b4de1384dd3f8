using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Rce.Core.Dto.Common;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.MapUpdate
{
    /// <summary>
    /// A downloadable file's address. Size is in bytes and null when unknown; a relative Url is
    /// served from the update's download hosts.
    /// </summary>
    [DataContract(IsReference = true)]
    public class UrlDto
    {
        [DataMember(Order = 1)]
        public UrlTypeEnum Type { get; set; }

        [DataMember(Order = 2)]
        public string Url { get; set; }

        [DataMember(Order = 3)]
        public string Md5 { get; set; }

        [DataMember(Order = 4)]
        public long? Size { get; set; }

        [DataMember(Order = 5)]
        public bool IsRelative { get; set; }
    }
}
