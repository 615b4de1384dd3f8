/*
 * Response body holding a list of NotificationMessage entries, serialized with reference tracking
 * enabled.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    [DataContract(IsReference = true)]
    public class NotificationsResponse
    {
        [DataMember(Order = 1)]
        public List<NotificationMessage> Messages { get; set; }
    }
}
