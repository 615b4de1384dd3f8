/*
 * Notifications lookup: the request sends the client and a list of its units, and the response
 * returns messages, each with a title, text, type, level and optional link text and URL.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Rce.Core.Dto.Common;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Application
{
    [DataContract(IsReference = true)]
    public class NotificationMessage
    {
        [DataMember(Order = 1)]
        public string Title { get; set; }
        [DataMember(Order = 2)]
        public string Message { get; set; }
        /// <summary>
        /// Nullable, so a message can carry no unit id at all.
        /// </summary>
        [DataMember(Order = 3)]
        public long? UnitId { get; set; }
        [DataMember(Order = 4)]
        public NotificationMessageType Type { get; set; }
        [DataMember(Order = 5)]
        public NotificationLevel Level { get; set; }
        [DataMember(Order = 6)]
        public string LinkText { get; set; }
        [DataMember(Order = 7)]
        public string LinkUrl { get; set; }
    }

    [DataContract(IsReference = true)]
    public class NotificationsRequest : IClientServiceRequest
    {
        [DataMember(Order = 1)] 
        public Client ClientInfo { get; set; }
        /// <summary>
        /// The contract allows a null or empty list; each entry uses BasicUnitInfo's four fields.
        /// </summary>
        [DataMember(Order = 2)]
        public List<BasicUnitInfo> Units { get; set; }
    }

    [DataContract(IsReference = true)]
    public class NotificationsResponse
    {
        [DataMember(Order = 1)]
        public List<NotificationMessage> Messages { get; set; }
    }
}
