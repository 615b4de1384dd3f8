/*
 * Holds a device manual's title and link, and carries it in three forms: as a WCF data contract
 * (unknown members kept in ExtensionData), as GLib XML through Serialize and Deserialize, and as
 * GLib log output. Deserialize reads back the same element names that Serialize writes.
 */
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// A manual for a device: its title and where to read it.
    /// </summary>
    [DataContract]
    public class CoreDeviceManualDto : IExtensibleDataObject, IGSerializable, IGLoggable
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Url { get; set; }

        /// <summary>
        /// Holds members from a newer contract that this class does not know, so they survive a WCF
        /// round trip through this class.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        /// <summary>
        /// Both strings start empty rather than null.
        /// </summary>
        public CoreDeviceManualDto()
        {
            Name = string.Empty;
            Url = string.Empty;
        }

        /// <summary>
        /// Used by CopyEach when a device's manuals are copied.
        /// </summary>
        public CoreDeviceManualDto(CoreDeviceManualDto other)
        {
            // Copies only Name and Url, so ExtensionData stays null in the copy. A null other
            // throws NullReferenceException.
            Name = other.Name;
            Url = other.Url;
        }

        public XElement Serialize(string elementName)
        {
            return new XElement(elementName)
                .AddElement("Name", Name)
                .AddElement("Url", Url);
        }

        public void Deserialize(XElement xml)
        {
            Name = xml.ParseElementAnyNS<string>("Name");
            Url = xml.ParseElementAnyNS<string>("Url");
        }

        public void Log(GLogWriter writer)
        {
            writer.Log(Name, "Name");
            writer.Log(Url, "Url");
        }
    }
}
