/*
 * Carries the Downloader that an event concerns to the handlers of that event.
 */
using System;

namespace Dorleren.Cartography.MyDownloader.Core
{
    public class DownloaderEventArgs : EventArgs
    {
        public DownloaderEventArgs(Downloader download)
        {
            Downloader = download;
        }

        public Downloader Downloader { get; private set; }
    }
}
