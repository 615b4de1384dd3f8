/*
 * Downloads manifest files through the shared DownloadManager, splitting each file into segments
 * and capping how many files run at once. StartDownloading seeds the completed byte count and
 * empties the manager before subscribing to its end event. StartFileDownload queues each file
 * after the base class has handled it. The end handler removes the finished download, updates the
 * byte total and reports the outcome to the base class. StopAll unsubscribes and empties the
 * manager. Every member takes m_stateLock, so end events are handled one at a time alongside the
 * other calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MyDownloader.Core;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MyDownloader.Core.Protocols;

namespace Dorleren.Cartography.MapUpdate.CoreService.Download
{
    internal class CoreMultithreadedManifestDownloader : CoreManifestDownloader
    {
        /// <summary>
        /// Taken from DownloadManager.Instance, so it is shared with any other user of that
        /// instance. Its download list is what the slot limit and the progress report read.
        /// </summary>
        private DownloadManager m_downloadManager;

        /// <summary>
        /// Defaults to 5. CanStartFileDownload refuses once this many downloads sit in the manager,
        /// so a value of 0 would block every file.
        /// </summary>
        private readonly int m_maxConcurrentFileDownloads;

        /// <summary>
        /// Segment count passed to each Add call, 6 by default.
        /// </summary>
        private readonly int m_segmentsPerFile;

        public CoreMultithreadedManifestDownloader(CoreManifest manifest, 
                                                   int maxFiles = 5, 
                                                   int segments = 6) : base(manifest)
        {
            m_downloadManager = DownloadManager.Instance;
            m_maxConcurrentFileDownloads = maxFiles;
            m_segmentsPerFile = segments;
        }

        protected override CoreDownloadMode DownloadMode
        {
            get
            {
                return CoreDownloadMode.Multithreaded;
            }
        }

        protected override bool ShouldCollectAnalytics
        {
            get
            {
                return true;
            }
        }

        internal override void StartDownloading()
        {
            lock (m_stateLock)
            {
                using (var scope = new GLogScope())
                {
                    // Start from the bytes already present on disk
                    m_bytesCompleted = ValidKB * 1024L;

                    base.StartDownloading();

                    // PauseAll and Clear empty the shared manager of any downloads left from
                    // earlier use. The handler is subscribed after them, so end events those
                    // downloads raise there are not counted as this run's.
                    m_downloadManager.PauseAll();
                    m_downloadManager.Clear();
                    m_downloadManager.DownloadEnded += DownloadManager_DownloadEnded;
                }
            }
        }

        internal override void StopAll()
        {
            lock (m_stateLock)
            {
                using (var scope = new GLogScope())
                {
                    // Unsubscribing before PauseAll and Clear keeps any end event they raise from
                    // reaching the handler.
                    m_downloadManager.DownloadEnded -= DownloadManager_DownloadEnded;
                    m_downloadManager.PauseAll();
                    m_downloadManager.Clear();
                    base.StopAll();
                }
            }
        }

        protected override bool CanStartFileDownload()
        {
            lock (m_stateLock)
            {
                using (var scope = new GLogScope())
                {
                    // A slot is freed only when the end handler removes a finished download. With
                    // the default of 5, a sixth file waits until one of the five ends.
                    if (m_downloadManager.Downloads.Count >= m_maxConcurrentFileDownloads)
                    {
                        scope.Log("All download slots are active.");
                        scope.Log("The next file will be downloaded when a slot is available.");

                        return false;
                    }
                    return true;
                }
            }
        }

        protected override Dictionary<CoreFile, long> GetActiveFilesWithBytesTransferred()
        {
            lock (m_stateLock)
            {
                Dictionary<CoreFile, long> files = new Dictionary<CoreFile, long>();

                foreach (Downloader downloader in m_downloadManager.Downloads)
                {
                    string downloaderFile = downloader.LocalFile;

                    if (!string.IsNullOrEmpty(downloaderFile))
                    {
                        // Downloads are matched to active files by full local path, and those with
                        // no path or no match are left out. Each active file is expected to have
                        // one downloader, since Dictionary.Add rejects a repeated key.
                        CoreFile coreFile = m_activeFiles.FirstOrDefault(x => x.LocalFullPath == downloaderFile);

                        if (coreFile != null)
                        {
                            files.Add(coreFile, downloader.Transfered);
                        }
                    }
                }

                return files;
            }
        }

        protected override void StartFileDownload(CoreFile file)
        {
            lock (m_stateLock)
            {
                using (var scope = new GLogScope())
                {
                    // Do this before queueing the download
                    base.StartFileDownload(file);

                    string url = file.GetTokenizedRemotePath();

                    scope.Log("Starting multithreaded download from url: {0}", url);

                    Downloader dl = m_downloadManager.Add(url, file.LocalFullPath, m_segmentsPerFile, true, false, string.Empty, true);

                    // Add can return null, and then no proxy setting is applied.
                    if (dl != null)
                    {
                        // Sets the download to connect without a proxy.
                        dl.Proxy = new HttpFtpProxySettings() {UseProxy = false};
                    }
                }
            }
        }

        private void DownloadManager_DownloadEnded(object sender, DownloaderEventArgs e)
        {
            lock (m_stateLock)
            {
                using (var scope = new GLogScope())
                {
                    // After StopAll, the handler returns without removing the download, because
                    // StopAll clears the manager itself.
                    if (m_isStopped)
                    {
                        scope.Log("Downloader has been stopped. Aborting.");
                        return;
                    }

                    // Get downloaded file
                    Downloader dl = e.Downloader;

                    // Remove it from the Download Manager
                    m_downloadManager.RemoveDownload(dl);

                    // Download is over, let's update our transfer stats
                    long bytes = dl.Transfered;
                    // Rounded up, so 1500 bytes give 2 KB, any partial kilobyte counts as a whole
                    // one, and 0 bytes give 0.
                    long kilobytes = (long)Math.Ceiling(bytes / 1024d);

                    // And check if it was in error
                    if (dl.Errors != null && dl.Errors.Any())
                    {
                        // Only the first recorded error is logged and passed on. A failed file's
                        // bytes are still reported in kilobytes but are not added to
                        // m_bytesCompleted.
                        Exception ex = dl.Errors.First();
                        GLog.Error("Multithreaded download failed: {0}", dl.LocalFile);
                        GLog.Error(ex);

                        OnFileDownloadComplete(dl.LocalFile, kilobytes, ex);
                    }
                    else
                    {
                        // Only successful files add to the running byte total seeded in
                        // StartDownloading.
                        m_bytesCompleted += bytes;

                        OnFileDownloadComplete(dl.LocalFile, kilobytes, null);
                    }
                }
            }
        }
    }
}
