/*
 * Describes the client that sends an analytics or error event: application name, component,
 * computer GUID, locale, operating system, application version and hardware revision. Location
 * fields (country, region, county, city, timezone, continent) and two connection strings follow.
 * Every value is a plain string, so no format is enforced.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    using System.Runtime.Serialization;
    [DataContract]
    public class EventClientInfo
    {
        [DataMember(Order = 1)]
        public string ApplicationName { get; set; }

        [DataMember(Order = 2)]
        public string Component { get; set; }

        [DataMember(Order = 3)]
        public string ComputerGuid { get; set; }

        /// <summary>
        /// ErrorEventRequest copies LocaleCode and the two operating-system fields into
        /// Common.Client, and copies ApplicationName into ClientType.
        /// </summary>
        [DataMember(Order = 4)]
        public string LocaleCode { get; set; }

        [DataMember(Order = 5)]
        public string OperatingSystemType { get; set; }

        [DataMember(Order = 6)]
        public string OperatingSystemVersion { get; set; }

        [DataMember(Order = 7)]
        public string ApplicationVersion { get; set; }
        
        [DataMember(Order = 8)]
        public string HardwareRevision { get; set; }

        [DataMember(Order = 9)]
        public string CountryCode { get; set; }

        [DataMember(Order = 10)]
        public string RegionCode { get; set; }

        [DataMember(Order = 11)]
        public string County { get; set; }

        [DataMember(Order = 12)]
        public string City { get; set; }

        [DataMember(Order = 13)]
        public string Timezone { get; set; }

        [DataMember(Order = 14)]
        public string Continent { get; set; }

        [DataMember(Order = 15)]
        public string Throughput { get; set; }

        /// <summary>
        /// Order values 1 to 16 are contiguous; a new member should take the next free number
        /// rather than reuse one, to keep existing serialized data readable.
        /// </summary>
        [DataMember(Order = 16)]
        public string Bw { get; set; }
    }
}
