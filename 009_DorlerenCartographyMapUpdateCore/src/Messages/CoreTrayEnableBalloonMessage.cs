using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Messages
{
    /// <summary>
    /// Used to turn the Tray icon's balloons on or off, e.g. off while the client window is open
    /// </summary>
    [DataContract]
    public class CoreTrayEnableBalloonMessage : CoreMessage, IGLoggable
    {
        /// <summary>
        /// Gettor/settor - Whether the tray may show balloons
        /// </summary>
        [DataMember]
        public Boolean IsBalloonEnabled { get; set; }

        /// <summary>
        /// Constructs a base instance with all default values
        /// </summary>
        public CoreTrayEnableBalloonMessage()
        {
            // Setup message type by default
            Type = CoreMessageType.TrayEnableBalloon;
            IsBalloonEnabled = true;
        }


        /// <summary>
        /// Constructs an instance with the given values
        /// </summary>
        /// <param name="isBalloonEnabled">Whether the tray may show balloons</param>
        public CoreTrayEnableBalloonMessage(Boolean isBalloonEnabled)
            : this()
        {
            IsBalloonEnabled = isBalloonEnabled;
        }

        /// <summary>
        /// Logs the instance to the given writer
        /// </summary>
        /// <param name="writer">The instance to which values will be written</param>
        public override void Log(GLogWriter writer)
        {
            base.Log(writer);

            writer.Log("[CoreTrayEnableBalloonMessage]");
            writer.Log(IsBalloonEnabled, "IsBalloonEnabled");
        }
    }
}
