using System;
using System.Collections.Generic;

namespace Dorleren.Cartography.MyDownloader.Core
{
    /// <summary>
    /// The shared list of downloads. Callers may lock Downloads while they walk it; the manager
    /// locks it too. DownloadEnded is raised on the download's own thread, with no lock held.
    /// </summary>
    public class DownloadManager
    {
        private static readonly DownloadManager s_instance = new DownloadManager();

        private readonly List<Downloader> m_downloads = new List<Downloader>();

        public static DownloadManager Instance
        {
            get { return s_instance; }
        }

        public List<Downloader> Downloads
        {
            get { return m_downloads; }
        }

        /// <summary>
        /// Raised when a download ended well or with errors (not when paused).
        /// </summary>
        public event EventHandler<DownloaderEventArgs> DownloadEnded;

        /// <summary>
        /// Queues a download of url into localFile. With checkMd5, the file must match md5 (hex)
        /// after the transfer or the download ends with an error. Without overwrite, bytes already
        /// in localFile are kept and the transfer goes on after them when the server allows it.
        /// </summary>
        public Downloader Add(string url, string localFile, int segments, bool autoStart, bool checkMd5, string md5, bool overwrite)
        {
            var downloader = new Downloader(this, ResourceLocation.FromURL(url), localFile, checkMd5, md5, overwrite);

            lock (m_downloads)
                m_downloads.Add(downloader);

            if (autoStart)
                downloader.Start();

            return downloader;
        }

        /// <summary>
        /// Pauses the download and takes it off the list.
        /// </summary>
        public void RemoveDownload(Downloader downloader)
        {
            if (downloader == null)
                return;

            downloader.Pause();
            lock (m_downloads)
                m_downloads.Remove(downloader);
        }

        public void PauseAll()
        {
            foreach (var downloader in Snapshot())
                downloader.Pause();
        }

        /// <summary>
        /// Pauses every download and empties the list.
        /// </summary>
        public void Clear()
        {
            lock (m_downloads)
            {
                foreach (var downloader in m_downloads)
                    downloader.Pause();
                m_downloads.Clear();
            }
        }

        /// <summary>
        /// Takes the downloads that ended (well or not) off the list.
        /// </summary>
        public void ClearEnded()
        {
            lock (m_downloads)
                m_downloads.RemoveAll(x => x.State == DownloaderState.Ended || x.State == DownloaderState.EndedWithError);
        }

        internal void OnDownloadEnded(Downloader downloader)
        {
            var handler = DownloadEnded;
            if (handler != null)
                handler(this, new DownloaderEventArgs(downloader));
        }

        private List<Downloader> Snapshot()
        {
            lock (m_downloads)
                return new List<Downloader>(m_downloads);
        }
    }
}
