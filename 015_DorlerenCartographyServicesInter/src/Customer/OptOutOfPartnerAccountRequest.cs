/*
 * Opt-out request that identifies the customer by GUID. The obsolete CustomerId still occupies
 * Order 1 and is still serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Customer
{
    [DataContract(IsReference = true)]
    public class OptOutOfPartnerAccountRequest
    {
        [Obsolete]
        [DataMember(Order = 1)]
        public string CustomerId { get; set; }

        [DataMember(Order = 2)]
        public string CustomerGuid { get; set; }
    }
}
