using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit
{
    /// <summary>
    /// Microformat wrapper class for holding a Unit's display info
    /// </summary>
    [DataContract(IsReference = true)]
    public class UnitDisplayInfoResponse
    {
        /// <summary>
        /// Gets or sets the UnitId
        /// </summary>
        [DataMember(Order = 1)]
        public long UnitId { get; set; }

        /// <summary>
        /// Gets or sets the Unit's serial number
        /// </summary>
        [DataMember(Order = 2)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the Unit's graphic URL
        /// </summary>
        [DataMember(Order = 3)]
        public string GraphicUrl { get; set; }

        /// <summary>
        /// Gets or sets the expansion type
        /// </summary>
        [DataMember(Order = 4)]
        public ExpansionType ExpansionType { get; set; }

        /// <summary>
        /// Gets or sets the support page URL for the unit 
        /// </summary>
        [DataMember(Order = 5)]
        public string SupportPageUrl { get; set; }

        /// <summary>
        /// Gets or sets the unit's device type
        /// </summary>
        [DataMember(Order = 6)]
        public DeviceType DeviceType { get; set; }    

        /// <summary>
        /// Gets or sets where the unit keeps its maps
        /// </summary>
        [DataMember(Order = 7)]
        public MapStorageLocation MapStorageLocation { get; set; }

        /// <summary>
        /// Gets or sets the unit's model name
        /// </summary>
        [DataMember(Order = 8)]
        public string DeviceModel { get; set; }
    }
}
