/*
 * Request wrapper that carries exactly one CustomerInfo.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Customer
{
    [DataContract(IsReference = true)]
    public class CustomerRequest
    {
        [DataMember(Order = 1)]
        public CustomerInfo CustomerInfo { get; set; }
    }
}
