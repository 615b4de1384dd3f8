using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Messages
{
    /// <summary>
    /// Used to indicate the progress of installing updates to the computer
    /// </summary>
    [DataContract]
    public class CoreComputerInstallProgressMessage : CoreMessage, IGLoggable
    {
        /// <summary>
        /// Gettor/settor - The progress of the install [0-100] 
        /// </summary>
        [DataMember]
        public Int32 Progress { get; set; }

        /// <summary>
        /// Constructs a base instance with all default values
        /// </summary>
        public CoreComputerInstallProgressMessage()
        {
            // Setup message type by default
            Type = CoreMessageType.ComputerInstallProgress;
            // Expected to stay within 0 to 100. Nothing here enforces that range.
            Progress = 0;            
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Instance to copy</param>
        public CoreComputerInstallProgressMessage(CoreComputerInstallProgressMessage other)
            : base(other)
        {
            // The message type comes from the base copy constructor, not from the default
            // constructor.
            Progress = other.Progress;
        }

        /// <summary>
        /// Constructs an instance with the given values
        /// </summary>
        /// <param name="progress">The Progress value to set</param>
        public CoreComputerInstallProgressMessage(Int32 progress)
            : this()
        {
            // Chaining to this() sets the message type before Progress is assigned.
            Progress = progress;
        }

        /// <summary>
        /// Logs the instance to the given writer
        /// </summary>
        /// <param name="writer">The instance to which values will be written</param>
        public override void Log(GLogWriter writer)
        {
            base.Log(writer);

            writer.Log("[CoreComputerInstallProgressMessage]");
            // Written as given, with no clamping to the 0 to 100 range.
            writer.Log(Progress, "Progress");
        }
    }
}
