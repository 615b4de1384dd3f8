/*
 * Serializable description of an error: type, message, stack trace and tag as strings. InnerError
 * nests the next error, so a chain of causes ends at a null InnerError.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;
    [DataContract]
    public class ErrorInfo
    {
        [DataMember(Order = 1)]
        public string Type { get; set; }
        [DataMember(Order = 2)]
        public string Message { get; set; }
        [DataMember(Order = 3)]
        public string StackTrace { get; set; }
        [DataMember(Order = 4)]
        public ErrorInfo InnerError { get; set; }
        [DataMember(Order = 5)]
        public string ErrorTag { get; set; }
    }
}
