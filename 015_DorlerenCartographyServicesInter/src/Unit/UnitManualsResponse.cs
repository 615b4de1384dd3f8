using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit
{
    /// <summary>
    /// Microformat wrapper class for holding a response with a list of manuals for a unit
    /// </summary>
    [DataContract(IsReference = true)]
    public class UnitManualsResponse
    {
        public UnitManualsResponse()
        {
            // Starts empty, not null. Protobuf-net runs this constructor before it reads a
            // message, so a received response without manuals also has an empty list.
            Manuals = new List<UnitManual>();
        }

        /// <summary>
        /// Gets or sets the list of manuals applicable for the unit the response was requested for
        /// </summary>
        [DataMember(Order = 1)]
        public List<UnitManual> Manuals { get; set; }
    }
}
