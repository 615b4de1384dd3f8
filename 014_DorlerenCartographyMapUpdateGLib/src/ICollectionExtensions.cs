/*
 * Removes all items matching a predicate and returns them; matches are listed first so the
 * collection is not changed while being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class ICollectionExtensions
	{
		public static IEnumerable<T> RemoveWhere<T>(this ICollection<T> collection, Func<T, bool> predicate)
		{
			var itemsToRemove = collection.Where(predicate).ToList();
			foreach (var removable in itemsToRemove)
			{
				collection.Remove(removable);
			}

			return itemsToRemove;
		}
	}
}
