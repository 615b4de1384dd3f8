/*
 * Reflection helpers for interface checks, a runtime type's default value, and finding types
 * assignable to a base type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class TypeExtensions
	{
		public static bool Implements<TInterface>(this Type type)
		{
			// Matches the interface by simple name only, so a same-named interface from another
			// namespace also counts.
			return type.GetInterface(typeof(TInterface).Name) != null;
		}

		public static object? GetDefaultValue(this Type t)
		{
			var method = typeof(GType).GetMethod(nameof(GType.GetDefaultValue), Type.EmptyTypes)!;
			method = method.MakeGenericMethod(t);

			return method.Invoke(null, null);
		}

		public static IEnumerable<Type> FindDerivedTypes(this Type baseType)
		{
			return FindDerivedTypes(baseType, baseType.Assembly);
		}

		public static IEnumerable<Type> FindDerivedTypes(this Type baseType, Assembly assembly)
		{
			// Results include abstract types and, for an interface base, its implementers; the
			// base type itself is excluded.
			return assembly.GetTypes().Where(t => t != baseType && baseType.IsAssignableFrom(t));
		}
	}
}
