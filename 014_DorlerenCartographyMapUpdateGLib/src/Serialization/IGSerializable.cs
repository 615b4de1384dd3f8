using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.GLib.Serialization
{
    /// <summary>
    /// An object that saves itself as an XML element of a given name and loads itself back from one.
    /// </summary>
    public interface IGSerializable
    {
        XElement Serialize(string elementName);
        void Deserialize(XElement xml);
    }
}
