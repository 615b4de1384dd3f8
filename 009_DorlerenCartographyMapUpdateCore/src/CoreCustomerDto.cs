/*
 * Carries a customer's id, display name and email across the data contract serializer and into the
 * log. All three start as empty strings, not null. ExtensionData keeps members sent by the other
 * side that this class doesn't declare, so they survive a read followed by a write. Log leaves
 * them out.
 */
using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// The customer account a log-in was made with.
    /// </summary>
    [DataContract]
    public class CoreCustomerDto : IExtensibleDataObject, IGLoggable
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string Email { get; set; }

        private ExtensionDataObject m_extensionDataObjectValue;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        public CoreCustomerDto()
        {
            Id = string.Empty;
            DisplayName = string.Empty;
            Email = string.Empty;
        }

        public void Log(GLogWriter writer)
        {
            writer.Log(Id, "Id");
            writer.Log(DisplayName, "DisplayName");
            writer.Log(Email, "Email");
        }
    }
}
