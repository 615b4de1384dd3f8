using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Messages
{
    /// <summary>
    /// Sent by the client on exit when the service and tray are not to keep running
    /// </summary>
    [DataContract]
    public class CoreTrayServiceStopMessage : CoreMessage, IGLoggable
    {
        /// <summary>
        /// Constructs a base instance with all default values
        /// </summary>
        public CoreTrayServiceStopMessage()
        {
            // Setup message type by default
            Type = CoreMessageType.TrayServiceStop;
        }
    }
}
