using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Identifies what type of work a host is acting upon
    /// </summary>
    [DataContract]
    public class CoreHost : IGLoggable, IExtensibleDataObject
    {
        /// <summary>
        /// Holds members from a newer contract version so they survive a round trip through this
        /// older type.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        /// <summary>
        /// Indicates whether this host provides foreground or background services
        /// </summary>
        [DataMember]
        public CoreHostType Type { get; set; }

        /// <summary>
        /// Indicates the public endpoint for the service host
        /// </summary>
        [DataMember]
        public String Address { get; set; }

        /// <summary>
        /// Indicates whether a failure occurred while attempting to create the service host
        /// </summary>
        [DataMember]
        public Boolean HasFailed { get; set; }

        #region IExtensibleDataObject Interface Support
        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }
        #endregion IExtensibleDataObject

        /// <summary>
        /// Basic constructor
        /// </summary>
        public CoreHost()
        {
            // Defaults to a foreground host with an empty address that has not failed.
            Type = CoreHostType.Foreground;
            Address = String.Empty;
            HasFailed = false;
        }

        /// <summary>
        /// Type constructor
        /// </summary>
        /// <param name="type">The type to use for initialization</param>
        public CoreHost(CoreHostType type)
            : this()
        {
            // Runs after the default constructor, so Address and HasFailed keep their defaults.
            Type = type;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">The instance to copy</param>
        public CoreHost(CoreHost other)
        {
            // Does not chain to this(), so every field is copied explicitly.
            Type = other.Type;
            Address = other.Address;
            HasFailed = other.HasFailed;
        }

        /// <summary>
        /// Log contents of the object
        /// </summary>
        /// <param name="writer">Handle to log writer</param>
        /// <remarks>
        /// Serializes all members
        /// </remarks>
        public void Log(GLogWriter writer)
        {
            writer.Log(Type, "Type");
            writer.Log(Address, "Address");
            writer.Log(HasFailed, "HasFailed");
        }
    }
}
