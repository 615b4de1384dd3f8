/*
 * Round-trips a type through XML: Serialize names the element, Deserialize reads it back.
 */
using Dorleren.Cartography.MapUpdate.Client.Core;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public interface IDorlerenSerializable
    {
        void Deserialize(XElement xml);
        XElement Serialize(string elementName);
    }
}
