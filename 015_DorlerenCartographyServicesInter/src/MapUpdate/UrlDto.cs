/*
 * Describes one downloadable location: a UrlTypeEnum type, the URL string, an MD5 string, an
 * optional size and a flag for whether the URL is relative.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    [DataContract(IsReference = true)]
    public class UrlDto
    {
        [DataMember(Order = 1)]
        public Common.UrlTypeEnum Type
        {
            get; set; 
        }

        [DataMember(Order = 2)]
        public string Url
        {
            get; set;
        }

        [DataMember(Order = 3)]
        public string Md5 
        {
            get; set;
        }

        /// <summary>
        /// Size is nullable, so null means no size was supplied, which is different from a size of
        /// zero.
        /// </summary>
        [DataMember(Order = 4)]
        public long? Size
        {
            get; set;
        }

        [DataMember(Order = 5)]
        public bool IsRelative
        {
            get; set;
        }
    }
}
