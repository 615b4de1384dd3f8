/*
 * Request DTO that reports an exception the client handled: event context, a timestamp and a
 * message, plus a raw byte blob and a relative path for that data.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    [DataContract]
    public class ClientHandledExceptionRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo EventClientInfo { get; set; }

        [DataMember(Order = 2)]
        public DateTime TimeStamp { get; set; }

        [DataMember(Order = 3)]
        public string Message { get; set; }
        
        /// <summary>
        /// Without a DataContract IsReference setting, each reference to this array in the graph is
        /// written as its own copy.
        /// </summary>
        [DataMember(Order = 4)]
        public byte[] HandledExceptionData { get; set; }

        [DataMember(Order = 5)]
        public string HandledExceptionDataRelativePath { get; set; }
    }
}
