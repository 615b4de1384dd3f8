using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Dorleren.Cartography.MapUpdate.GLib.Serialization
{
    /// <summary>
    /// Saves objects into XML files. A file holds a root element with one child per saved object,
    /// named by the caller, so several objects can share one file:
    /// &lt;GSerialize&gt;&lt;Program&gt;…&lt;/Program&gt;&lt;GLog&gt;…&lt;/GLog&gt;&lt;/GSerialize&gt;.
    /// </summary>
    public static class IGSerializableExtensions
    {
        internal const string RootElementName = "GSerialize";

        /// <summary>
        /// Writes the object as the child named element, replacing a child of that name and
        /// keeping the others. The folder is created if missing.
        /// </summary>
        public static void SerializeToFile(this IGSerializable obj, string element, string path)
        {
            var xml = obj.Serialize(element);

            lock (GSerialize.FileLock)
            {
                var root = LoadRoot(path) ?? new XElement(RootElementName);
                root.Elements().Where(x => x.Name.LocalName == element).Remove();
                root.Add(xml);

                GDirectory.EnsureExists(PathType.File, path);
                // Written beside the file first, so a failed write leaves the old file whole.
                var temp = path + ".tmp";
                new XDocument(root).Save(temp);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(temp, path);
            }
        }

        /// <summary>
        /// Loads the object from the child named element. Returns false, leaving the object as it
        /// was, when the file or element is missing or can't be read.
        /// </summary>
        public static bool DeserializeFromFile(this IGSerializable obj, string element, string path)
        {
            try
            {
                XElement xml;
                lock (GSerialize.FileLock)
                {
                    var root = LoadRoot(path);
                    xml = root == null ? null : root.Elements().FirstOrDefault(x => x.Name.LocalName == element);
                }

                if (xml == null)
                {
                    return false;
                }

                obj.Deserialize(xml);
                return true;
            }
            catch (Exception e)
            {
                GLog.Warning("Could not load {0} from {1}", element, path);
                GLog.Warning(e);
                return false;
            }
        }

        /// <summary>
        /// The root element of a file, or null when the file is missing or no XML.
        /// </summary>
        internal static XElement LoadRoot(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                return XDocument.Load(path).Root;
            }
            catch (Exception e)
            {
                GLog.Warning("Could not read XML file {0}", path);
                GLog.Warning(e);
                return null;
            }
        }
    }
}
