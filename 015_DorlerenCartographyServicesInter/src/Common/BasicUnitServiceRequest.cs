/*
 * Pairs the client description with basic unit identity to satisfy IBasicUnitServiceRequest.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    [DataContract(IsReference = true)]
    public class BasicUnitServiceRequest : IBasicUnitServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public BasicUnitInfo BasicUnitInfo { get; set; }
    }
}
