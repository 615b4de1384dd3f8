using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Unit
{
    /// <summary>
    /// Microformat wrapper class for holding a response with a list of manuals for a unit
    /// </summary>
    [DataContract(IsReference = true)]
    public class UnitManualsResponse
    {
        public UnitManualsResponse()
        {
            // A new response serializes an empty list, not null. Deserialization skips
            // constructors, so a received Manuals can still be null.
            Manuals = new List<UnitManual>();
        }

        /// <summary>
        /// Gets or sets the list of manuals applicable for the unit the response was requested for
        /// </summary>
        [DataMember(Order = 1)]
        public List<UnitManual> Manuals { get; set; }
    }
}
