using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Messages
{
    /// <summary>
    /// Used to indicate when a computer install operation is complete
    /// </summary>
    [DataContract]
    public class CoreComputerInstallCompleteMessage : CoreMessage, IGLoggable
    {
        /// <summary>
        /// Gettor/settor - Success
        /// </summary>
        [DataMember]
        public Boolean Success { get; set; }

        /// <summary>
        /// Gettor/settor - Messages indicating specifics of certain failures encountered
        /// </summary>
        [DataMember]
        public List<String> Messages { get; set; }

        /// <summary>
        /// Constructs a base instance with all default values
        /// </summary>
        public CoreComputerInstallCompleteMessage()
        {
            // Setup message type by default
            Type = CoreMessageType.ComputerInstallComplete;
            // A new message starts as failed with an empty message list, so callers must set
            // Success on completion.
            Success = false;
            Messages = new List<String>();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Instance to copy</param>
        public CoreComputerInstallCompleteMessage(CoreComputerInstallCompleteMessage other)
            : base(other)
        {
            Success = other.Success;
            // Makes a new list, so later changes to either message's Messages do not affect the
            // other.
            Messages = new List<String>(other.Messages);
        }

        /// <summary>
        /// Constructs an instance with the given values
        /// </summary>
        /// <param name="success">The Success value to set</param>
        /// <param name="messages">The Messages to set</param>
        public CoreComputerInstallCompleteMessage(Boolean success, List<String> messages)
            : this()
        {
            Success = success;
            // Runs after this(), which sets the message type. A null list throws
            // ArgumentNullException.
            Messages = new List<string>(messages);
        }

        /// <summary>
        /// Logs the instance to the given writer
        /// </summary>
        /// <param name="writer">The instance to which values will be written</param>
        public override void Log(GLogWriter writer)
        {
            base.Log(writer);

            writer.Log("[CoreComputerInstallCompleteMessage]");
            writer.Log(Success, "Success");
            // Only the count goes to the log, not the failure texts themselves.
            writer.Log(Messages.Count, "MessageCount");
        }
    }
}
