/*
 * Looks up direct child elements by local name, ignoring their XML namespace, with an ordinal
 * case-sensitive comparison. The enumerable overload searches the children of every container in
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class XContainerExtensions
	{
		public static XElement? ElementAnyNS(this XContainer source, string localName)
		{
			return source.Elements().FirstOrDefault(e => e.Name.LocalName.Equals(localName));
		}

		public static IEnumerable<XElement> ElementsAnyNS(this XContainer source, string localName)
		{
			return source.Elements().Where(e => e.Name.LocalName.Equals(localName));
		}

		public static IEnumerable<XElement> ElementsAnyNS(this IEnumerable<XContainer> source, string localName)
		{
			return source.Elements().Where(e => e.Name.LocalName.Equals(localName));
		}
	}
}
