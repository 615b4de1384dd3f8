/*
 * Tests the object's runtime type for an interface, matching by interface name.
 */
namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class ObjectExtensions
	{
		public static bool Implements<TInterface>(this object obj)
		{
			return obj.GetType().Implements<TInterface>();
		}
	}
}
