/*
 * LINQ-style sequence helpers for copying elements, key-based distinct, eager iteration, equality
 * joins and delimited string joining.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class IEnumerableExtensions
	{
		public static IEnumerable<string> CopyEach(this IEnumerable<string> sequence)
		{
			return sequence.Select(x => (string)x.Clone());
		}

		public static IEnumerable<T> CopyEach<T>(this IEnumerable<T> sequence)
		{
			// Evaluated lazily; T needs a public constructor taking a single T argument, or
			// Activator throws when an element is reached.
			return sequence.Select(x => (T)Activator.CreateInstance(typeof(T), x)!);
		}

		public static IEnumerable<T> DistinctBy<T, TSelector>(this IEnumerable<T> sequence, Func<T, TSelector> selector)
		{
			// Keeps the first item for each key in first-seen order: (a,1),(b,2),(a,3) keyed on
			// the letter yields (a,1),(b,2).
			return sequence.GroupBy(selector).Select(grouping => grouping.First());
		}

		public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
		{
			GAssert.ArgumentIsNotNull(() => action, nameof(action));
			foreach (var item in sequence)
			{
				action(item);
			}
		}

		public static IEnumerable<T> Join<T>(this IEnumerable<T> outer, IEnumerable<T> inner)
		{
			// Yields outer items that equal some inner item, once per matching pair: outer [1,1,2]
			// with inner [1,1] yields four 1s.
			return outer.Join(inner, o => o, i => i, (i, o) => i);
		}

		public static IEnumerable<T> Join<T>(this IEnumerable<T> outer, IEnumerable<T> inner, IEqualityComparer<T> comparer)
		{
			// The outer item is returned, so a case-insensitive comparer matching "A" in outer to
			// "a" in inner yields "A".
			return outer.Join(inner, o => o, i => i, (i, o) => i, comparer);
		}

		public static string StringJoin<T>(this IEnumerable<T> sequence)
		{
			return string.Join(", ", sequence);
		}

		public static string StringJoin<T>(this IEnumerable<T> sequence, string delimiter)
		{
			return string.Join(delimiter, sequence);
		}

		public static string StringJoin<T, K>(this IEnumerable<T> sequence, Func<T, K> selector)
		{
			return string.Join(", ", sequence.Select(selector));
		}

		public static string StringJoin<T, K>(this IEnumerable<T> sequence, string delimiter, Func<T, K> selector)
		{
			return string.Join(delimiter, sequence.Select(selector));
		}
	}
}
