using System;
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Splits absolute URLs into the host part that CoreHost holds and the relative path.
    /// </summary>
    public static class CoreUrl
    {
        /// <summary>
        /// The host of an absolute URL as a single foreground host, e.g. "https://h:8443" for
        /// https://h:8443/a/b; an empty list when the URL is not absolute.
        /// </summary>
        public static List<CoreHost> GetHosts(string url)
        {
            var hosts = new List<CoreHost>();
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && !uri.IsFile)
            {
                hosts.Add(new CoreHost(CoreHostType.Foreground) { Address = uri.GetLeftPart(UriPartial.Authority) });
            }

            return hosts;
        }
    }
}
