/*
 * Pairs the client description with full unit details for IFullUnitServiceRequest, as the full
 * counterpart of BasicUnitServiceRequest.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    [DataContract(IsReference = true)]
    public class FullUnitServiceRequest : IFullUnitServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public FullUnitInfo FullUnitInfo { get; set; }
    }
}
