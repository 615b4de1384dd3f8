using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LifetimeUninstaller
{
    public static class Extensions
    {
        // Return all of the child elements with the given local name, in any namespace
        public static IEnumerable<XElement> ElementsAnyNS(this XElement source, string localName)
        {
            // Matching ignores the namespace, so documents with or without a default namespace are
            // read the same way.
            return source.Elements().Where(e => e.Name.LocalName.Equals(localName));
        }

        /// <summary>
        /// Sequence overload: collects matching children of every element in the sequence, so an
        /// empty sequence yields nothing rather than failing.
        /// </summary>
        public static IEnumerable<XElement> ElementsAnyNS(this IEnumerable<XElement> source, string localName)
        {
            return source.Elements().Where(e => e.Name.LocalName.Equals(localName));
        }

        // Return the first child element with the given local name, in any namespace.
        // Return null if the child doesn't exist.
        public static XElement ElementAnyNS(this XElement source, string localName)
        {
            return source.Elements().FirstOrDefault(e => e.Name.LocalName.Equals(localName));
        }
    }
}
