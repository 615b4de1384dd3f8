using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Messages
{
    /// <summary>
    /// Message from the Core*Host to the CoreService.
    /// </summary>
    [DataContract]
    [KnownType(typeof(CoreTrayEnableBalloonMessage))]
    [KnownType(typeof(CoreComputerInstallCompleteMessage))]
    [KnownType(typeof(CoreComputerInstallStartMessage))]
    [KnownType(typeof(CoreComputerInstallProgressMessage))]
    [KnownType(typeof(CoreTrayServiceStopMessage))]
    [KnownType(typeof(CoreTrayShowBalloonMessage))]
    public class CoreMessage : IGLoggable, IExtensibleDataObject
    {
        #region Type Property

        /// <summary>
        /// Gets or sets the type of this Core*Host message.
        /// </summary>
        [DataMember]
        public CoreMessageType Type { get; set; }

        #endregion

        #region Constructors & Destructor

        /// <summary>
        /// Constructor.
        /// <para>Required for serialization.</para>
        /// </summary>
        public CoreMessage()
        {
            // Parameterless construction yields a message of type None. The data contract
            // serializer does not run this constructor, so a received message takes Type from the
            // data alone.
            Type = CoreMessageType.None;
        }

        /// <summary>
        /// Constructs a CoreMessage from the given <see cref="CoreMessageType"/>.
        /// </summary>
        /// <param name="type">Type of CoreMessage.</param>
        public CoreMessage(CoreMessageType type)
        {
            Type = type;
        }

        /// <summary>
        /// Constructs a CoreMessage from an existing CoreMessage.
        /// </summary>
        /// <param name="other">CoreMessage from which to copy.</param>
        public CoreMessage(CoreMessage other)
        {
            // Copies only Type; extension data is not carried over. A null argument throws
            // NullReferenceException.
            Type = other.Type;
        }

        #endregion

        #region Methods - IGLoggable Implementation

        /// <summary>
        /// Logs the contents of the CoreMessage
        /// </summary>
        /// <param name="writer">Log writer.</param>
        public virtual void Log(GLogWriter writer)
        {
            // Derived messages overriding Log should call this base so the message type stays in
            // the log.
            writer.Log(Type, "MessageType");
        }

        #endregion

        #region IExtensibleDataObject Implementation

        /// <summary>
        /// Gets or sets the <see cref="ExtensionDataObject">ExtensionDataObject</see>.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }
        /// <summary>
        /// Holds members unknown to this contract so they survive a receive and resend round trip.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        #endregion
    }
}
