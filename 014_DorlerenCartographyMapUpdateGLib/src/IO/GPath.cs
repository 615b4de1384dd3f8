using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.GLib.IO
{
    public static class GPath
    {
        /// <summary>
        /// Environment variable that, when set, names the ProgramData root.
        /// </summary>
        public const string ProgramDataVariable = "DORLEREN_PROGRAMDATA";

        private const string CompanyFolderName = "Dorleren";
        private const string ProductFolderName = "MapUpdate";

        private static readonly Lazy<string> s_programDataPath = new Lazy<string>(FindProgramDataPath);
        private static string s_applicationFolderName;

        /// <summary>
        /// Folder of this program's own data under the user's application data (MakeAppDataPath).
        /// It does not change ProgramDataPath, which the service and its clients share.
        /// </summary>
        public static string ApplicationFolderName
        {
            get { return s_applicationFolderName ?? GEnvironment.GetApplicationName() ?? ProductFolderName; }
            set { s_applicationFolderName = value; }
        }

        /// <summary>
        /// Data shared by every program of the product and every user: CommonApplicationData\
        /// Dorleren\MapUpdate. Where that can't be written (a normal user under Mono), the user's
        /// LocalApplicationData is used instead; DORLEREN_PROGRAMDATA overrides both.
        /// </summary>
        public static string ProgramDataPath
        {
            get { return s_programDataPath.Value; }
        }

        public static string ProgramFilesPath
        {
            get
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                return string.IsNullOrEmpty(path) ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) : path;
            }
        }

        public static string MakeProgramDataPath(params string[] parts)
        {
            return SafeCombine(new[] { ProgramDataPath }.Concat(parts ?? new string[0]).ToArray());
        }

        /// <summary>
        /// A path under this program's folder (ApplicationFolderName) in the user's application data.
        /// </summary>
        public static string MakeAppDataPath(params string[] parts)
        {
            var root = SafeCombine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                   CompanyFolderName, ApplicationFolderName);
            return SafeCombine(new[] { root }.Concat(parts ?? new string[0]).ToArray());
        }

        /// <summary>
        /// Creates a new, empty folder under the temp folder and returns its path.
        /// </summary>
        public static string MakeTempPath()
        {
            var path = SafeCombine(Path.GetTempPath(), CompanyFolderName, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Path.Combine that skips null or empty parts, and joins a part with a leading separator
        /// below the previous ones instead of starting over from it. Both '\' and '/' count as
        /// separators. Example: ("C:\Data", null, "\Maps", "a.img") gives C:\Data\Maps\a.img.
        /// </summary>
        public static string SafeCombine(params string[] parts)
        {
            var result = string.Empty;
            foreach (var part in parts ?? new string[0])
            {
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }

                var p = ToSeparator(part);
                if (result.Length == 0)
                {
                    result = p;
                    continue;
                }

                p = p.TrimStart(Path.DirectorySeparatorChar);
                if (p.Length > 0)
                {
                    result = Path.Combine(result, p);
                }
            }

            return result;
        }

        /// <summary>
        /// A path with this system's separators and no surrounding blanks or trailing separator.
        /// </summary>
        public static string Standardize(string path)
        {
            if (path == null)
            {
                return null;
            }

            var result = ToSeparator(path.Trim());
            var trimmed = result.TrimEnd(Path.DirectorySeparatorChar);
            // Keeps a root such as "/" or "C:\" whole.
            return trimmed.Length == 0 || trimmed.EndsWith(Path.VolumeSeparatorChar.ToString()) ? result : trimmed;
        }

        /// <summary>
        /// Turns any text into a legal file or folder name, on every system: characters that
        /// Windows or this system forbid in a name become '_'.
        /// </summary>
        public static string Legalize(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "_";
            }

            var invalid = new HashSet<char>(Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*"));
            var chars = name.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray();
            var result = new string(chars).Trim().TrimEnd('.');
            return result.Length == 0 ? "_" : result;
        }

        private static string ToSeparator(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        private static string FindProgramDataPath()
        {
            var overridePath = Environment.GetEnvironmentVariable(ProgramDataVariable);
            if (!string.IsNullOrWhiteSpace(overridePath))
            {
                return overridePath;
            }

            var common = SafeCombine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                     CompanyFolderName, ProductFolderName);
            if (IsWritable(common))
            {
                return common;
            }

            return SafeCombine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                               CompanyFolderName, ProductFolderName);
        }

        private static bool IsWritable(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                var probe = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
