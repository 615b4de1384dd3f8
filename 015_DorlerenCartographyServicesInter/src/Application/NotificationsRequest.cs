/*
 * Asks for notifications for a client and a list of units. Unlike ErrorEventRequest, it implements
 * IClientServiceRequest through a stored, serialized Client member.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Common;

    [DataContract(IsReference = true)]
    public class NotificationsRequest : IClientServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public List<BasicUnitInfo> Units { get; set; }
    }
}
