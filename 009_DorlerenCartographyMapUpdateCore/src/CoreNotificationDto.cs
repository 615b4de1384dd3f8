/*
 * Carries one server notification to clients as a WCF data contract. Unlike the other DTOs beside
 * it, it has no XML form of its own; it only logs itself through GLogWriter.
 */
using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// A message from the server for the user, about a device (UnitId), the application or the
    /// server, with an optional link.
    /// </summary>
    [DataContract]
    public class CoreNotificationDto : IExtensibleDataObject, IGLoggable
    {
        [DataMember]
        public NotificationMessageType Type { get; set; }
        [DataMember]
        public CoreNotificationLevel Level { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Message { get; set; }
        /// <summary>
        /// The device the message is about; 0 for other messages.
        /// </summary>
        [DataMember]
        public long UnitId { get; set; }
        [DataMember]
        public string LinkText { get; set; }
        [DataMember]
        public string LinkURL { get; set; }

        /// <summary>
        /// Keeps members that a newer contract adds, so they survive a WCF round trip through this
        /// class.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        /// <summary>
        /// Every member starts at its unspecified or empty value. UnitId 0 is the value that marks
        /// a message not about a device.
        /// </summary>
        public CoreNotificationDto()
        {
            Type = NotificationMessageType.NotificationMessageTypeUnspecified;
            Level = CoreNotificationLevel.Unspecified;
            Title = string.Empty;
            Message = string.Empty;
            UnitId = 0;
            LinkText = string.Empty;
            LinkURL = string.Empty;
        }

        public void Log(GLogWriter writer)
        {
            // Writes all seven members in declaration order, including Message and both link
            // members.
            writer.Log(Type, "Type");
            writer.Log(Level, "Level");
            writer.Log(Title, "Title");
            writer.Log(Message, "Message");
            writer.Log(UnitId, "UnitId");
            writer.Log(LinkText, "LinkText");
            writer.Log(LinkURL, "LinkURL");
        }
    }
}
