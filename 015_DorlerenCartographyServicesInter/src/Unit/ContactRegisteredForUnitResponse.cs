using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit
{
    /// <summary>
    /// Microformat response class for querying if a contact is registered for this unit
    /// </summary>
    [DataContract(IsReference = true)]
    public class ContactRegisteredForUnitResponse
    {
        /// <summary>
        /// Gets or sets the isRegistered flag
        /// </summary>
        [DataMember(Order = 1)]
        public bool IsRegistered { get; set; }
    }
}
