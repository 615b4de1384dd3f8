/*
 * Holds the proxy choice for downloads and carries it over WCF, in the GLib XML form and in GLib
 * logs. Equals and GetHashCode compare every member by value, so two instances read separately
 * count as the same settings. Serialize writes all six members, Password included, and Deserialize
 * reads them back; Log writes everything except the password.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// How downloads reach the internet: through the system's proxy settings, or through the proxy
    /// at Url and Port (none when Url is empty). AutoDetect sends the logged-on user's credentials
    /// to the proxy; otherwise Username and Password are sent when given. Two settings are equal
    /// when all members are.
    /// </summary>
    [DataContract]
    public class CoreProxySettingsDto : IEquatable<CoreProxySettingsDto>, IExtensibleDataObject, IGSerializable, IGLoggable
    {
        [DataMember]
        public bool UseSystemSettings { get; set; }
        [DataMember]
        public bool AutoDetect { get; set; }
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Keeps unknown members from a newer contract through a WCF round trip. It plays no part
        /// in Equals or GetHashCode.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        /// <summary>
        /// The system's proxy settings are used by default.
        /// </summary>
        public CoreProxySettingsDto()
        {
            // A fresh instance uses the system's proxy settings, with no explicit proxy and no
            // credentials.
            UseSystemSettings = true;
            AutoDetect = false;
            Url = string.Empty;
            Port = 0;
            Username = string.Empty;
            Password = string.Empty;
        }

        public bool Equals(CoreProxySettingsDto other)
        {
            // Strings compare with ==, which is ordinal and case-sensitive. So "Proxy" and "proxy"
            // differ, and a null Url does not equal an empty one.
            return other != null &&
                   UseSystemSettings == other.UseSystemSettings &&
                   AutoDetect == other.AutoDetect &&
                   Url == other.Url &&
                   Port == other.Port &&
                   Username == other.Username &&
                   Password == other.Password;
        }

        public override bool Equals(object obj)
        {
            // An object of another type, or null, becomes null through as, so it compares unequal.
            return Equals(obj as CoreProxySettingsDto);
        }

        public override int GetHashCode()
        {
            // Combines the members with the factor 31, in the same order Equals compares them. A
            // null string hashes like an empty one; this avoids a NullReferenceException and still
            // gives equal instances the same hash. Example with the two flags: starting at 1,
            // UseSystemSettings true (hash 1) gives 31 + 1 = 32, then AutoDetect false (hash 0)
            // gives 32 × 31 = 992.
            var hashCode = 1;

            hashCode = (31 * hashCode) + UseSystemSettings.GetHashCode();
            hashCode = (31 * hashCode) + AutoDetect.GetHashCode();
            hashCode = (31 * hashCode) + (Url ?? string.Empty).GetHashCode();
            hashCode = (31 * hashCode) + Port.GetHashCode();
            hashCode = (31 * hashCode) + (Username ?? string.Empty).GetHashCode();
            hashCode = (31 * hashCode) + (Password ?? string.Empty).GetHashCode();

            return hashCode;
        }

        public XElement Serialize(string elementName)
        {
            return new XElement(elementName)
                .AddElement("UseSystemSettings", UseSystemSettings)
                .AddElement("AutoDetect", AutoDetect)
                .AddElement("Url", Url)
                .AddElement("Port", Port)
                .AddElement("Username", Username)
                .AddElement("Password", Password);
        }

        public void Deserialize(XElement xml)
        {
            // The members read with a second argument are passed the same values the constructor
            // sets: true, or empty strings.
            UseSystemSettings = xml.ParseElementAnyNS("UseSystemSettings", true);
            AutoDetect = xml.ParseElementAnyNS<bool>("AutoDetect");
            Url = xml.ParseElementAnyNS("Url", string.Empty);
            Port = xml.ParseElementAnyNS<int>("Port");
            Username = xml.ParseElementAnyNS("Username", string.Empty);
            Password = xml.ParseElementAnyNS("Password", string.Empty);
        }

        /// <summary>
        /// The password is not logged.
        /// </summary>
        public void Log(GLogWriter writer)
        {
            writer.Log(UseSystemSettings, "UseSystemSettings");
            writer.Log(AutoDetect, "AutoDetect");
            writer.Log(Url, "Url");
            writer.Log(Port, "Port");
            writer.Log(Username, "Username");
        }
    }
}
