/*
 * Error report from the Express component: client description, timestamp, message, and error data
 * as bytes, a relative path or both. Unlike ErrorEventRequest, it does not implement
 * IClientServiceRequest.
 */
using System;
using System.Runtime.Serialization;
namespace Dorleren.Cartography.Services.Rce.Core.Dto.Application
{
    [DataContract]
    public class ExpressErrorEventRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo EventClientInfo { get; set; }

        [DataMember(Order = 2)]
        public DateTime TimeStamp { get; set; }

        [DataMember(Order = 3)]
        public string Message { get; set; }

        [DataMember(Order = 4)]
        public byte[] ErrorData { get; set; }

        [DataMember(Order = 5)]
        public string ErrorDataRelativePath { get; set; }
    }
}
