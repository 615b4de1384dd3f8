/*
 * Normalizes path strings to lower case with no separators at either end and only the platform's
 * primary separator, and applies this to a device update file's combined folder and name.
 */
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using System;
using System.IO;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    internal static class PathExtensions
    {
        public static string StandardizePath(this string path)
        {
            string str = path.ToLowerInvariant();
            // Lowercasing comes first, then trimming either separator kind; on Windows
            // "/Maps/A.IMG/" becomes "maps/a.img" here and "maps\a.img" after the replace.
            str = str.Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return str.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        public static string FullFileAndPath(this DeviceUpdateFile file)
        {
            if (!string.IsNullOrWhiteSpace(file.FilePath) && !string.IsNullOrWhiteSpace(file.FileName))
            {
                return GPath.SafeCombine(file.FilePath, file.FileName).StandardizePath();
            }
            // Null when the folder or the name is null, empty or whitespace, so callers must
            // handle a missing path.
            return null;
        }
    }
}
