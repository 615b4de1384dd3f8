/*
 * Error report from an Express client: client info, time, message, and optional raw error data as
 * bytes, with a relative path and a reference code.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    using System;
    using System.Runtime.Serialization;
    [DataContract]
    public class ExpressErrorEventRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo EventClientInfo { get; set; }
        [DataMember(Order = 2)]
        public DateTime TimeStamp { get; set; }
        [DataMember(Order = 3)]
        public string Message { get; set; }
        /// <summary>
        /// Raw bytes; their content and encoding are not interpreted here.
        /// </summary>
        [DataMember(Order = 4)]
        public byte[] ErrorData { get; set; }
        [DataMember(Order = 5)]
        public string ErrorDataRelativePath { get; set; }
        [DataMember(Order = 6)]
        public string ReferenceCode { get; set; }
    }
}
