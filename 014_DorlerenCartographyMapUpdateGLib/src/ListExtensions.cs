using Dorleren.Cartography.MapUpdate.GLib.Collections;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.GLib {
    public static class ListExtensions {
        #region String

        /// <summary>
        /// Copies each string in the list in a new list
        /// </summary>
        public static List<string> CopyEach(this List<string> list) {
            // A null element would throw NullReferenceException here.
            return list.Select(x => (string)x.Clone()).ToList();
        }

        #endregion

        /// <summary>
        /// Copies each element in the list.
        /// </summary>
        public static List<T> CopyEach<T>(this List<T> list) {
            // T must have a public constructor that takes a single T; otherwise Activator throws
            // at runtime.
            return list.Select(x => (T)Activator.CreateInstance(typeof(T), new object[] { x })).ToList();
        }

        public static List<T> DistinctBy<T,TSelector>(this List<T> list, Func<T,TSelector> selector) {
            // Keeps the first element of each selector group, in the order each group first
            // appears.
            return list.GroupBy(selector).Select(grouping => grouping.First()).ToList();
        }

        /// <summary>
        /// Performs an inner join on the two lists.
        /// </summary>
        public static List<T> Join<T>(this List<T> outer, List<T> inner) {
            // Each pair matching by default equality yields the outer element; an element matching
            // several times appears several times.
            return outer.Join(inner, o => o, i => i, (i, o) => i).ToList();
        }

        /// <summary>
        /// Performs an inner join on the two lists.
        /// </summary>
        public static List<T> Join<T>(this List<T> outer, List<T> inner, IEqualityComparer<T> comparer) {
            // Same as the other Join, but matches elements with the given comparer.
            return outer.Join(inner, o => o, i => i, (i, o) => i, comparer).ToList();
        }
    }
}
