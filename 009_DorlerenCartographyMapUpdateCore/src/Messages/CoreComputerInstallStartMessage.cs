using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Messages
{
    /// <summary>
    /// Used to start a install operation on the computer
    /// </summary>
    [DataContract]
    public class CoreComputerInstallStartMessage : CoreMessage, IGLoggable
    {
        /// <summary>
        /// Gettor/settor -  Details regarding the install to the computer
        /// </summary>
        [DataMember]
        public CoreComputerInstallDto InstallDetails { get; set; }

        /// <summary>
        /// Constructs a base instance with all default values
        /// </summary>
        public CoreComputerInstallStartMessage()
        {
            // Setup message type by default
            Type = CoreMessageType.ComputerInstallStart;
            // Starts with an empty details object so InstallDetails is never null on a new
            // message.
            InstallDetails = new CoreComputerInstallDto();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Instance to copy</param>
        public CoreComputerInstallStartMessage(CoreComputerInstallStartMessage other)
            : base(other)
        {
            // The details are copied, so the two messages do not share one details object.
            this.InstallDetails = new CoreComputerInstallDto(other.InstallDetails);
        }

        /// <summary>
        /// Constructs an instance with the given values
        /// </summary>
        /// <param name="installDetails">Install details to pass with the message</param>
        public CoreComputerInstallStartMessage(CoreComputerInstallDto installDetails)
            : this()
        {
            // The given details are copied, so the caller can go on changing its own instance.
            InstallDetails = new CoreComputerInstallDto(installDetails);
        }

        /// <summary>
        /// Logs the instance to the given writer
        /// </summary>
        /// <param name="writer">The instance to which values will be written</param>
        public override void Log(GLogWriter writer)
        {
            base.Log(writer);

            writer.Log("[CoreComputerInstallStartMessage]");
            // Logged after the base message fields, under the section tag above.
            writer.Log(InstallDetails, "InstallDetails");
        }
    }
}
