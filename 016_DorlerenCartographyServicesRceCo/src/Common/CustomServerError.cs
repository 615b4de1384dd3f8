/*
 * Error payload holding the exception's type name and message plus a separate custom message; all
 * three are plain strings, and any of them may be null.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Common
{
    [DataContract]   
    public class CustomServerError
    {
        [DataMember(Order = 1)]
        public string ExceptionType { get; set; }
        [DataMember(Order = 2)]
        public string ExceptionMessage { get; set; }
        [DataMember(Order = 3)]
        public string CustomServerErrorMessage { get; set; }
    }
}
