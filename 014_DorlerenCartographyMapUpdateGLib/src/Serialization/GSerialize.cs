using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System;
using System.Linq;
using System.Reflection;

namespace Dorleren.Cartography.MapUpdate.GLib.Serialization
{
    public static class GSerialize
    {
        /// <summary>
        /// Serializes reads and writes of files by IGSerializableExtensions within the process.
        /// </summary>
        internal static readonly object FileLock = new object();

        /// <summary>
        /// Loads the first object saved in a file by SerializeToFile. The element name picks the
        /// type: a non-abstract T, or a type derived from T, whose name equals it (objects saved
        /// under their type name, such as analytic events). Returns null when the file can't be
        /// read.
        /// </summary>
        public static T DeserializeElementFromFile<T>(string path) where T : class, IGSerializable
        {
            try
            {
                var root = IGSerializableExtensions.LoadRoot(path);
                var xml = root == null ? null : root.Elements().FirstOrDefault();
                if (xml == null)
                {
                    return null;
                }

                var type = FindType(typeof(T), xml.Name.LocalName);
                if (type == null)
                {
                    GLog.Warning("No type {0} for element {1} in {2}", typeof(T).Name, xml.Name.LocalName, path);
                    return null;
                }

                var obj = (T)Activator.CreateInstance(type, true);
                obj.Deserialize(xml);
                return obj;
            }
            catch (Exception e)
            {
                GLog.Warning("Could not load {0} from {1}", typeof(T).Name, path);
                GLog.Warning(e);
                return null;
            }
        }

        private static Type FindType(Type baseType, string name)
        {
            if (!baseType.IsAbstract && baseType.Name == name)
            {
                return baseType;
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(x => x != null).ToArray();
                }

                var match = types.FirstOrDefault(x => x.Name == name && !x.IsAbstract && baseType.IsAssignableFrom(x));
                if (match != null)
                {
                    return match;
                }
            }

            return baseType.IsAbstract ? null : baseType;
        }
    }
}
