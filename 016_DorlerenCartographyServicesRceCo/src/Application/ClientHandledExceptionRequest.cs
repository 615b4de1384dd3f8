/*
 * Describes a handled exception reported by a client, and defines EventClientInfo, the client
 * description that the analytics and error requests put first. The exception report can carry raw
 * data bytes, a relative path, or both; nothing here requires either one.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Application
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
        /// The data contract serializer writes a byte array in base64, so the payload grows by
        /// about a third, e.g. 3000 bytes become 4000 characters.
        /// </summary>
        [DataMember(Order = 4)]
        public byte[] HandledExceptionData { get; set; }

        [DataMember(Order = 5)]
        public string HandledExceptionDataRelativePath { get; set; }
    }

    /// <summary>
    /// All fifteen members are strings, so values such as OperatingSystemVersion or Throughput pass
    /// through unparsed; ErrorEventRequest copies ApplicationName, LocaleCode and the two operating
    /// system fields into a Client.
    /// </summary>
    [DataContract]
    public class EventClientInfo
    {
        [DataMember(Order = 1)]
        public string ApplicationName { get; set; }

        [DataMember(Order = 2)]
        public string Component { get; set; }       

        [DataMember(Order = 3)]
        public string ComputerGuid { get; set; }
        
        [DataMember(Order = 4)]
        public string LocaleCode { get; set; }

        [DataMember(Order = 5)]
        public string OperatingSystemType { get; set; }

        [DataMember(Order = 6)]
        public string OperatingSystemVersion { get; set; }

        [DataMember(Order = 7)]
        public string ApplicationVersion { get; set; }

        [DataMember(Order = 8)]
        public string CountryCode { get; set; }

        [DataMember(Order = 9)]
        public string RegionCode { get; set; }

        [DataMember(Order = 10)]
        public string County { get; set; }

        [DataMember(Order = 11)]
        public string City { get; set; }

        [DataMember(Order = 12)]
        public string Timezone { get; set; }

        [DataMember(Order = 13)]
        public string Continent { get; set; }

        [DataMember(Order = 14)]
        public string Throughput { get; set; }

        [DataMember(Order = 15)]
        public string Bw { get; set; }
    }
}
