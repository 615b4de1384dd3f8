/*
 * Carries a connect account's user id, username and email, either through the data contract
 * serializer via the DataMember properties or through the IGSerializable XElement path, and writes
 * the same three fields to a log writer. Serialize and Deserialize use the same element names, so
 * an element written by one can be read back by the other.
 */
using System;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using Dorleren.Cartography.MapUpdate.GLib;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    public class CoreConnectAccountDto : IExtensibleDataObject, IGSerializable, IGLoggable
    {
        [DataMember]
        public Int64 UserId { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// Holds members the data contract serializer did not recognise when reading, so they are
        /// written back out on re-serialization instead of being lost.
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
                .AddElement("Email", Email)
                .AddElement("UserId", UserId)
                .AddElement("Username", Username);
            return me;
        }

        public void Deserialize(XElement xml)
        {
            Email = xml.ParseElementAnyNS<string>("Email");
            UserId = xml.ParseElementAnyNS<Int64>("UserId");
            Username = xml.ParseElementAnyNS<string>("Username");
        }

        #endregion

        #region IGLoggable Members

        public virtual void Log(GLogWriter writer)
        {
            writer.Log("Email", Email);
            writer.Log("UserId", UserId);
            writer.Log("Username", Username);
        }

        #endregion
    }
}
