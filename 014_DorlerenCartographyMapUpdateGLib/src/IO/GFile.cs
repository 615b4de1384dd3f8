using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dorleren.Cartography.MapUpdate.GLib.IO
{
    public static class GFile
    {
        /// <summary>
        /// Deletes a file, read-only or not. A missing file is no error.
        /// </summary>
        public static void Delete(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            var attributes = File.GetAttributes(path);
            if ((attributes & FileAttributes.ReadOnly) != 0)
            {
                File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
            }

            File.Delete(path);
        }

        /// <summary>
        /// MD5 of a file's content as 32 lower-case hex digits. On failure it throws when
        /// throwOnError is set, and otherwise logs and returns "" (callers retry).
        /// </summary>
        public static string GetMd5(string path, bool throwOnError)
        {
            try
            {
                using (var md5 = MD5.Create())
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var hash = md5.ComputeHash(stream);
                    var sb = new StringBuilder(hash.Length * 2);
                    foreach (var b in hash)
                    {
                        sb.Append(b.ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception e)
            {
                if (throwOnError)
                {
                    throw;
                }

                GLog.Warning("Could not compute the MD5 of {0}", path);
                GLog.Warning(e);
                return string.Empty;
            }
        }
    }
}
