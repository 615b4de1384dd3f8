namespace Dorleren.Cartography.MapUpdate.GLib
{
    public static class GType
    {
        /// <summary>
        /// default(T); TypeExtensions calls it by reflection for a type known only at run time.
        /// </summary>
        public static T GetDefaultValue<T>()
        {
            return default(T);
        }
    }
}
