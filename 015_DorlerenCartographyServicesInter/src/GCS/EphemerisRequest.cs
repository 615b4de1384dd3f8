using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.GCS
{
    /// <summary>
    /// Asks for satellite ephemeris data for a unit. The response holds up to
    /// NumberOfSegmentsToRequest segments.
    /// </summary>
    [DataContract(IsReference = true)]
    public class EphemerisRequest : IBasicUnitServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public BasicUnitInfo BasicUnitInfo { get; set; }

        [DataMember(Order = 3)]
        public int NumberOfSegmentsToRequest { get; set; }

        [DataMember(Order = 4)]
        public string Provider { get; set; }
    }
}
