/*
 * Error payload that pairs the raw exception type and message with a separate set of custom
 * fields: a message, a description, and the text and URL of a link.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    /// <summary>
    /// This type is not reference-tracked, so the serializer writes each error as a separate copy.
    /// </summary>
    [DataContract]
    public class CustomServerError
    {
        [DataMember(Order = 1)]
        public string ExceptionType { get; set; }

        [DataMember(Order = 2)]
        public string ExceptionMessage { get; set; }

        [DataMember(Order = 3)]
        public string CustomServerErrorMessage { get; set; }

        [DataMember(Order = 4)]
        public string CustomServerErrorDescription { get; set; }

        [DataMember(Order = 5)]
        public string CustomServerErrorLinkText { get; set; }

        [DataMember(Order = 6)]
        public string CustomServerErrorLinkUrl { get; set; }
    }
}
