/*
 * Login request that sends the client description with a service ticket string and a service URL,
 * and satisfies IClientServiceRequest through ClientInfo.
 */
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;
using ProtoBufDto = Dorleren.Cartography.Services.Interface.ProtoBufService.Dto;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Customer
{
    [DataContract(IsReference = true)]
    public class AuthenticateLogInRequest : IClientServiceRequest
    {
        /// <summary>
        /// The ProtoBufDto alias names the same Common.Client type that the unqualified name Client
        /// would reach through the using directive.
        /// </summary>
        [DataMember(Order = 1)]
        public ProtoBufDto.Common.Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public string ServiceTicket { get; set; }

        [DataMember(Order = 3)]
        public string ServiceUrl { get; set; }
    }
}
