// Stands in for Awesomium.Core.LoadingFrameEventArgs of the Awesomium browser library: the
// arguments of the browser's event raised when a frame starts loading, carrying the frame's address.
using System;

namespace Awesomium.Core
{
    public class LoadingFrameEventArgs : EventArgs
    {
        public LoadingFrameEventArgs(Uri url)
        {
            Url = url;
        }

        /// <summary>The address the frame loads.</summary>
        public Uri Url { get; private set; }
    }
}
