/*
 * One notification message with a title, message text, optional unit id, type, level, and an
 * optional link text and URL, serialized with reference tracking.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    using System.Runtime.Serialization;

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
}
