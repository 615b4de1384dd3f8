using System.IO;

namespace Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore
{
    internal static class PathExtensions
    {
        /// <summary>
        /// Makes set lookups case-insensitive, e.g. "/GPX/Current.GPX" becomes "gpx\current.gpx" on
        /// Windows.
        /// </summary>
        public static string StandardizePath(this string path)
        {
            // Lower-case, strip leading and trailing separators and normalize content to use the directory separator
            var ret = path.ToLowerInvariant();
            ret = ret.Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return ret.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }
    }
}
