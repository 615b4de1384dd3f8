namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    /// <summary>
    /// Enum describing each notification message type.
    /// </summary>
    /// <remarks>This must match the WebDLC of the same name and all its enums</remarks>
    public enum NotificationMessageType
    {
        /// <summary>
        /// Message type should have always been specified.  Flags a problem.
        /// </summary>
        NotificationMessageTypeUnspecified,

        /// <summary>
        /// Message is important to the device
        /// </summary>
        Device,

        /// <summary>
        /// Message is important to the Manager software
        /// </summary>
        Application,

        /// <summary>
        /// Message is important to the server
        /// </summary>
        Server,

        /// <summary>
        /// Message is important to a map release
        /// </summary>
        MapRelease
    }
}
