// Stands in for Awesomium.Core.UrlEventArgs of the Awesomium browser library: the arguments of the
// browser's address-changed event, carrying the new address.
using System;

namespace Awesomium.Core
{
    public class UrlEventArgs : EventArgs
    {
        public UrlEventArgs(Uri url)
        {
            Url = url;
        }

        /// <summary>The address the browser moved to.</summary>
        public Uri Url { get; private set; }
    }
}
