using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Messages
{
    /// <summary>
    /// Used to trigger the Tray icon to show a balloon
    /// </summary>
    [DataContract]
    public class CoreTrayShowBalloonMessage : CoreMessage, IGLoggable
    {
        /// <summary>
        /// Gettor/settor - String content of the balloon
        /// </summary>
        [DataMember]
        public String BalloonText { get; set; }

        /// <summary>
        /// Constructs a base instance with all default values
        /// </summary>
        public CoreTrayShowBalloonMessage()
        {
            // Setup message type by default
            Type = CoreMessageType.TrayShowBalloon;
            // Empty text by default, so the tray never receives null from this constructor.
            BalloonText = String.Empty;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Instance to copy</param>
        public CoreTrayShowBalloonMessage(CoreTrayShowBalloonMessage other)
            : base(other)
        {
            BalloonText = other.BalloonText;
        }

        /// <summary>
        /// Constructs an instance with the given values
        /// </summary>
        /// <param name="balloonText">The contents of the balloon</param>
        public CoreTrayShowBalloonMessage(String balloonText)
            : this()
        {
            // Stored as given, so passing null here does replace the empty default.
            BalloonText = balloonText;
        }

        /// <summary>
        /// Logs the instance to the given writer
        /// </summary>
        /// <param name="writer">The instance to which values will be written</param>
        public override void Log(GLogWriter writer)
        {
            base.Log(writer);

            writer.Log("[CoreTrayShowBalloonMessage]");
            // The base fields are logged first, then this message's own section.
            writer.Log(BalloonText, "BalloonText");
        }
    }
}
