/*
 * Describes one device unit for analytics: its numeric id, software version and part numbers,
 * hardware part number, device type code and model. The unit-change event, the update-stage event,
 * the handshake event and the sync request each embed it wherever a unit is involved.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;
    [DataContract]
    public class AnalyticUnitInfo
    {
        [DataMember(Order = 1)]
        public long UnitId { get; set; }
        [DataMember(Order = 2)]
        public string SoftwareVersion { get; set; }
        [DataMember(Order = 3)]
        public string SoftwarePartNumber { get; set; }
        [DataMember(Order = 4)]
        public string PartNumber { get; set; }
        [DataMember(Order = 5)]
        public int DeviceType { get; set; }
        [DataMember(Order = 6)]
        public string Model { get; set; }
    }
}
