using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit
{
    /// <summary>
    /// Registers a contact email address for a unit. DidOptIn carries the user's consent choice.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ContactForUnitRequest : IBasicUnitServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public BasicUnitInfo BasicUnitInfo { get; set; }

        [DataMember(Order = 3)]
        public string EmailAddress { get; set; }

        [DataMember(Order = 4)]
        public bool DidOptIn { get; set; }
    }
}
