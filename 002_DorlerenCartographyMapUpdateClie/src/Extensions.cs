using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.renu
{
    /// <summary>
    /// XML, string, collection and dispatcher helpers used across the client.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Returns any child element of the source regardless of the XNamespace 
        /// that localNamematches the given object's name.
        /// </summary>
        /// <param name="source">Source element.</param>
        /// <param name="localName">Local Name to search for.</param>
        /// <returns>An IEnumerable`&lt;XElement&gt; that contains the child elements
        /// named localName.</returns>
        public static IEnumerable<XElement> ElementsAnyNS(this XElement source, string localName)
        {
            // Only the name is compared. Elements with this local name in any namespace match, and
            // the match is case-sensitive and ordinal.
            return from e in source.Elements()
                    where e.Name.LocalName.Equals(localName)
                    select e;
        }

        /// <summary>
        /// Returns any child element of the source regardless of XNamespace
        /// that localName matches the first XElement object's name.
        /// </summary>
        /// <param name="source">Source element.</param>
        /// <param name="localName">Element name to search for.</param>
        /// <returns>An IEnumerable`&lt;XElement&gt; that contains the matching child 
        /// elements named localName.</returns>
        public static IEnumerable<XElement> ElementsAnyNS(this IEnumerable<XElement> source,
                string localName)
        {
            // Searches the children of every element in the source, in order, not the source
            // elements themselves.
            return from e in source.Elements()
                   where e.Name.LocalName.Equals(localName)
                   select e;
        }

        /// <summary>
        /// Returns any child element of the source regardless of XNamespace
        /// that localName matches the first XElement object's name.
        /// </summary>
        /// <param name="source">Source element.</param>
        /// <param name="localName">Element name to search for.</param>
        /// <returns>An XElement that is the first child element named localName; 
        /// otherwise null.</returns>
        public static XElement ElementAnyNS(this XElement source, string localName)
        {
            // Returns null when no child matches.
            return source.ElementsAnyNS(localName).FirstOrDefault();
        }

        /// <summary>
        /// Joins the strings with separator between them, with none before or after. For example,
        /// {"a","b","c"} with ", " gives "a, b, c". An empty source gives an empty string.
        /// </summary>
        public static string Join(this IEnumerable<string> source, string separator)
        {
            StringBuilder sb = null;
            using (var iter = source.GetEnumerator())
            {
                while (iter.MoveNext())
                { 
                    if (sb == null)
                    {
                        // The first item seeds the builder, so no separator comes before it.
                        sb = new StringBuilder(iter.Current);
                    }
                    else
                    {
                        // A null or empty separator joins the items with nothing between them.
                        if (!string.IsNullOrEmpty(separator))
                        {
                            sb.Append(separator);
                        }
                        sb.Append(iter.Current);
                    }
                }
            }

            // sb will be null if there are no items
            if (sb == null)
            {
                return string.Empty;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Updates the <paramref name="originalItems"/> collection with 
        /// the unique items from the <paramref name="newItems"/> 
        /// collection that have been added or removed.
        /// </summary>
        /// <typeparam name="T">Type of items contained in the collections.</typeparam>
        /// <param name="originalItems">The collection to update.</param>
        /// <param name="newItems">The collection containing unique items
        /// that should be present in the <paramref name="originalItems"/>
        /// collection when the method returns.</param>
        /// <param name="comparer">Compare used to determine if two items
        /// are equal.</param>
        public static void UpdateCollection<T>(this ICollection<T> originalItems,
            IEnumerable<T> newItems, IEqualityComparer<T> comparer = null)
        {
            // A null collection on either side means no change, with no exception.
            if (originalItems == null || newItems == null)
            {
                return;
            }

            // Quickly check if the two are the same
            if (originalItems.SequenceEqual(newItems))
            {
                return;
            }

            // Except returns distinct items. Duplicates in newItems are added only once, and a
            // duplicate in originalItems loses only one copy per removal.
            List<T> addedItems;
            List<T> removedItems;
            if (comparer == null)
            {
                addedItems = newItems.Except(originalItems).ToList();
                // Both differences are fully materialized with ToList before any mutation, so
                // changing originalItems cannot disturb the enumeration.
                removedItems = originalItems.Except(newItems).ToList();
            }
            else
            {
                addedItems = newItems.Except(originalItems, comparer).ToList();
                removedItems = originalItems.Except(newItems, comparer).ToList();
            }
            // Removals run before additions. New items are appended at the end, and existing items
            // keep their order.
            foreach (var item in removedItems)
            {
                originalItems.Remove(item);
            }
            
            foreach (var item in addedItems)
            {
                originalItems.Add(item);
            }
        }

        /// <summary>
        /// Invokes the <paramref name="action"/> on the dispatcher immediately
        /// if the current thread has access to the dispatcher; otherwise calls
        /// the standard dispatcher's Invoke.
        /// </summary>
        /// <param name="source">Instance to invoke on.</param>
        /// <param name="action">Action to execute on the dispatcher.</param>
        public static void CheckInvoke(this Dispatcher source, Action action)
        {
            // When the caller is already on the dispatcher thread, the action runs inline. This
            // avoids queueing it behind pending work.
            if (source.CheckAccess())
            {
                action();
            }
            else
            {
                // This call is synchronous. The caller blocks until the dispatcher thread has run
                // the action.
                source.Invoke(action);
            }
        }

        /// <summary>
        /// Determines if toCheck is found within the source string.
        /// </summary>
        /// <param name="source">Source string to check.</param>
        /// <param name="toCheck">String to find within the source.</param>
        /// <param name="comparison">Type of comparison to perform, i.e. <see cref="StringComparison.CurrentCultureIgnoreCase"/></param>
        /// <returns></returns>
        public static bool Contains(this string source, string toCheck, StringComparison comparison)
        {
            // IndexOf returns 0 for an empty toCheck, so an empty search string always matches.
            return source.IndexOf(toCheck, comparison) >= 0;
        }
    }
}
