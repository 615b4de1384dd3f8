/*
 * Pairs client information with one unit's basic details, so that a single object satisfies both
 * the unit-request and the client-request interfaces.
 */
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Rce.Core.Dto.Common;

namespace Dorleren.Cartography.Services.Rce.Core.Dto
{
    [DataContract(IsReference = true)] 
    public class BasicUnitServiceRequest : IBasicUnitServiceRequest, IClientServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public BasicUnitInfo BasicUnitInfo { get; set; }
    }
}
