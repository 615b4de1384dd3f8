/*
 * Carries a social profile's display name, full name, image path and location as four strings,
 * either through the data contract serializer via the DataMember properties or through the
 * IGSerializable XElement path. Serialize writes each string under an element of the same name and
 * Deserialize reads those names back, so the two form a matching pair, while Log passes each field
 * to a log writer.
 */
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using Dorleren.Cartography.MapUpdate.GLib;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    public class CoreSocialProfileDto : IExtensibleDataObject, IGSerializable, IGLoggable
    {
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string FullName { get; set; }
        [DataMember]
        public string ImagePath { get; set; }
        [DataMember]
        public string Location { get; set; }

        /// <summary>
        /// Preserves members unknown to this contract during data contract deserialization so they
        /// survive a round trip.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        #region IGSerializer Members

        public XElement Serialize(string elementName)
        {
            XElement me = new XElement(elementName)
                .AddElement("DisplayName", DisplayName)
                .AddElement("FullName", FullName)
                .AddElement("ImagePath", ImagePath)
                .AddElement("Location", Location);
            return me;
        }

        public void Deserialize(XElement xml)
        {
            DisplayName = xml.ParseElementAnyNS<string>("DisplayName");
            FullName = xml.ParseElementAnyNS<string>("FullName");
            ImagePath = xml.ParseElementAnyNS<string>("ImagePath");
            Location = xml.ParseElementAnyNS<string>("Location");
        }

        #endregion

        #region IGLoggable Members

        /// <summary>
        /// Virtual so a derived profile can add its own fields to the log.
        /// </summary>
        public virtual void Log(GLogWriter writer)
        {
            writer.Log(DisplayName, "DisplayName");
            writer.Log(FullName, "FullName");
            writer.Log(ImagePath, "ImagePath");
            writer.Log(Location, "Location");
        }

        #endregion
    }
}
