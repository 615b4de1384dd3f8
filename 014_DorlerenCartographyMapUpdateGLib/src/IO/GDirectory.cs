using System.IO;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.GLib.IO
{
    public static class GDirectory
    {
        /// <summary>
        /// Creates the folder that the path names (for PathType.File, the folder that holds the
        /// file), with any missing parents.
        /// </summary>
        public static void EnsureExists(PathType type, string path)
        {
            var folder = type == PathType.File ? Path.GetDirectoryName(path) : path;
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// Deletes a folder with everything in it, read-only files included (or, for
        /// PathType.File, a file at that path). A missing path is no error.
        /// </summary>
        public static void Delete(PathType type, string path)
        {
            if (Directory.Exists(path))
            {
                foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }

                Directory.Delete(path, true);
            }
            else if (type == PathType.File)
            {
                GFile.Delete(path);
            }
        }

        /// <summary>
        /// Moves every file below source to the same place below destination, replacing files
        /// already there, and reports the bytes moved so far out of the total after each file.
        /// Source keeps its (emptied) folders.
        /// </summary>
        public static void MoveContents(string source, string destination, GFileProgressDelegate progress)
        {
            var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories)
                .Select(x => new FileInfo(x)).ToList();
            var total = files.Sum(x => x.Length);
            var sourceRoot = Path.GetFullPath(source).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            long moved = 0;

            Directory.CreateDirectory(destination);
            foreach (var file in files)
            {
                var relative = file.FullName.Substring(sourceRoot.Length)
                    .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var target = Path.Combine(destination, relative);
                EnsureExists(PathType.File, target);
                GFile.Delete(target);

                var length = file.Length;
                file.MoveTo(target);
                moved += length;
                if (progress != null)
                {
                    progress(moved, total);
                }
            }
        }
    }
}
