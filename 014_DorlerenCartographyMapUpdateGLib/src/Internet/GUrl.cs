using System;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.GLib.Internet
{
    public static class GUrl
    {
        /// <summary>
        /// Joins URL parts with single '/'; null or empty parts are skipped, and a part starting
        /// with '?', '&amp;' or '#' is appended as it is.
        /// Example: ("https://h/", "/a/b", "?x=1") gives https://h/a/b?x=1.
        /// </summary>
        public static string SafeCombine(params string[] parts)
        {
            var result = string.Empty;
            foreach (var part in (parts ?? new string[0]).Where(x => !string.IsNullOrEmpty(x)))
            {
                if (result.Length == 0)
                {
                    result = part;
                }
                else if (part[0] == '?' || part[0] == '&' || part[0] == '#')
                {
                    result = result.TrimEnd('/') + part;
                }
                else
                {
                    result = result.TrimEnd('/') + "/" + part.TrimStart('/');
                }
            }

            return result;
        }

        /// <summary>
        /// The path and query of an absolute URL without the leading '/', e.g. "a/b?x=1" for
        /// https://h/a/b?x=1. Anything else is returned as it is.
        /// </summary>
        public static string GetRelativePath(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile)
            {
                return url;
            }

            return uri.PathAndQuery.TrimStart('/');
        }
    }
}
