using System;
using System.Linq;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.Core.DataClasses
{
   /// <summary>
   /// Proxy configuration that is saved to XML with the password passed through
   /// Utilities.EncryptString. The defaults are empty strings, port 0 and the system settings.
   /// </summary>
   [Serializable]
   public class ProxySettings : IDorlerenSerializable
   {
      public ProxySettings()
      {
         Password = string.Empty;
         Port = 0;
         Url = string.Empty;
         Username = string.Empty;
         UseSystemSettings = true;
      }

      /// <summary>
      /// An object equals another object if they match across the board.
      /// </summary>
      /// <param name="obj">Object to compare to.</param>
      public override bool Equals(object obj)
      {
         if (obj == null) 
         {
            return false; 
         }

         if (this.GetType() != obj.GetType())
         {
            return false;
         }

         ProxySettings proxySettings = (ProxySettings)obj;

         // The cast always succeeds at this point because the types were already compared, so this
         // branch is never taken.
         if (proxySettings == null)
         {
            return false;
         }

         // Every string field must be non-null on obj, or Equals throws NullReferenceException.
         return proxySettings.Password.Equals(Password) &&
                proxySettings.Port.Equals(Port) &&
                proxySettings.Url.Equals(Url) &&
                proxySettings.Username.Equals(Username) &&
                proxySettings.UseSystemSettings.Equals(UseSystemSettings);
      }

      /// <summary>
      /// Returns the hash code of this ProxySettings.
      /// </summary>
      public override int GetHashCode()
      {
         // This hash is per instance, so two ProxySettings that compare Equal usually hash
         // differently and do not match as dictionary keys or set entries.
         return base.GetHashCode();
      }

      /// <summary>
      /// Deserializes the xml into a ProxySettings object.  The xml should match the element that serializes into this object.
      /// </summary>
      /// <param name="xml">The xml to deserialize.  This should match the outputs from the serialize function above.</param>
      public void Deserialize(XElement xml)
      {
         // The stored password must be the EncryptString output from Serialize, or decryption
         // cannot produce the original password.
         Password = Utilities.DecryptString(Utilities.ElementAnyNS(xml, "Password").Value);
         Url = Utilities.ElementAnyNS(xml, "Url").Value;
         Username = Utilities.ElementAnyNS(xml, "Username").Value;
         int port = 0;
         int.TryParse(Utilities.ElementAnyNS(xml, "Port").Value, out port);
         Port = port;
         bool tempUseSystemSettings = true;
         // When parsing fails, TryParse sets the out value to false, overwriting the initial true.
         // An unparseable value therefore turns system settings off.
         bool.TryParse(Utilities.ElementAnyNS(xml, "UseSystemSettings").Value, out tempUseSystemSettings);
         UseSystemSettings = tempUseSystemSettings;
      }

      /// <summary>
      /// Serializes the ProxySettings object into an XML element.
      /// </summary>
      /// <param name="elementName">The element name of the returned XElement.</param>
      public XElement Serialize(string elementName)
      {
         return new XElement(
            elementName,
            new XElement("Password", Utilities.EncryptString(Password)),
            new XElement("Port", Port),
            new XElement("Url", Url),
            new XElement("Username", Username),
            new XElement("UseSystemSettings", UseSystemSettings));
      }

      /// <summary>
      /// Whether or not to use the proxy settings defined in the system's Internet Options or
      /// the proxy settings below.
      /// </summary>
      public bool UseSystemSettings { get; set; }

      /// <summary>
      /// The url to the proxy.
      /// </summary>
      public string Url { get; set; }

      /// <summary>
      /// The port for the proxy.
      /// </summary>
      public int Port { get; set; }

      /// <summary>
      /// The optional username to the proxy.
      /// </summary>
      public string Username { get; set; }

      /// <summary>
      /// The optional password to the proxy.
      /// </summary>
      public string Password { get; set; }
   }
}
