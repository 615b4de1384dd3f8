using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit
{
    /// <summary>
    /// DataContract wrapper object containing information about a manual applicable for a unit
    /// </summary>
    [DataContract(IsReference = true)]
    public class UnitManual
    {
        /// <summary>
        /// Gets or sets the name of the manual
        /// </summary>
        [DataMember(Order = 1)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the URL where the content is
        /// </summary>
        [DataMember(Order = 2)]
        public string Url { get; set; }
    }
}
