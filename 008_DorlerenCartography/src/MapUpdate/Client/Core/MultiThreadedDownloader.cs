/*
 * Drives a batch of file downloads through the shared DownloadManager singleton and tracks their
 * progress, speed and completion for the caller. QueueFilesForDownload (or StartAfterSwitch) adds
 * every manifest element to the manager and to m_DownloadingElements, and BeginDownload subscribes
 * to the DownloadEnded event and starts up to five of them. Instance_DownloadEnded then handles
 * each finished download: a failed one is requeued on a rewritten host until five attempts are
 * used up, a finished one leaves m_DownloadingElements, and a queued one is started to take its
 * place. Cancel, pause and resume act on the whole manager, and the finish is reported once
 * through OnDownloadFinished, with an exception when a file runs out of retries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.DataClasses;
using Dorleren.Cartography.MyDownloader.Core;
using Dorleren.Cartography.MyDownloader.Core.Protocols;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <summary>
    /// Class to allow multi threaded downloads. Wrapper for MyDownloader
    /// </summary>
    public class MultiThreadedDownloader : CoreDownloader
    {
        /// <summary>
        /// Rate history: each read of Rate appends one sample, and only the newest ten are
        /// averaged.
        /// </summary>
        List<double> m_RecentRates = new List<double>();
        /// <summary>
        /// Last transfer total in kilobytes, kept so a failed recount in TotalTransferred still
        /// returns the previous figure.
        /// </summary>
        long m_TotalTransferred;

        #region Constructors

        public MultiThreadedDownloader()
        {
            // Starts paused so the end-of-download handler starts no queued work until
            // BeginDownload clears the flag.
            IsPaused = true;
        }

        public MultiThreadedDownloader(LoggingDelegate logger, long previousProgress = 0)
            : base(logger, previousProgress)
        {
            // Same initial paused state as the parameterless constructor; previousProgress is
            // added into TotalTransferred.
            IsPaused = true;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Exposes the same list the end-of-download handler locks and removes finished elements
        /// from.
        /// </summary>
        internal override List<DownloadManifestElement> DownloadingElements
        {
            get { return m_DownloadingElements; }
            set { m_DownloadingElements = value; }
        }

        /// <summary>
        /// Is all downloads complete
        /// </summary>
        public override bool IsDownloadComplete
        {
            get
            {
                // True when every download in the manager has ended; All is also true when the
                // manager holds no downloads.
                bool downloadsDone;
                lock (DownloadManager.Instance.Downloads)
                    downloadsDone = DownloadManager.Instance.Downloads.All(x => x.State == DownloaderState.Ended);

                // True when no manifest element is still waiting, even if the manager holds
                // unfinished entries.
                bool currentlyDownloading;
                lock (m_DownloadingElements)
                    currentlyDownloading = !m_DownloadingElements.Any();

                return (downloadsDone || currentlyDownloading);
            }
        }

        /// <summary>
        /// Download speed
        /// </summary>
        public override double Rate
        {
            // Each read takes one snapshot of the working downloads' summed rate, times 8 and
            // divided by 1024, then averages the last ten snapshots, smoothing out single spikes.
            get
            {
                try
                {
                    // A failure while sampling is swallowed, so this read averages only the
                    // earlier samples.
                    lock (DownloadManager.Instance.Downloads)
                        m_RecentRates.Add(DownloadManager.Instance.Downloads.ToList().Where(x => x.IsWorking()).Sum(x => (x.Rate * 8d)/1024d));
                }
                catch
                {
                }
                return m_RecentRates.Reverse<double>().Take(10).Average();
            }
        }

        /// <summary>
        /// Download progress (now)
        /// </summary>
        public override long TotalTransferred
        {
            // Sums the bytes of every download in the manager and divides by 1024, e.g. 5,242,880
            // bytes gives 5120; previous-session progress is added on top.
            get
            {
                try
                {
                    // When the manager is empty the stored total is left unchanged rather than
                    // reset to zero.
                    if (DownloadManager.Instance.Downloads.Any())
                        lock (DownloadManager.Instance.Downloads)
                            m_TotalTransferred = DownloadManager.Instance.Downloads.ToList().Sum(x => x.Transfered) / 1024;
                }
                catch
                {
                }
                return m_TotalTransferred + m_PreviousProgress;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Method to dispose of the downloader app
        /// </summary>
        public override void Dispose()
        {
            // Detaches the end-of-download handler so the singleton manager stops calling into
            // this instance.
            DownloadManager.Instance.DownloadEnded -= Instance_DownloadEnded;
        }

        /// <summary>
        /// Method to send a download request to the DownloadManager
        /// </summary>
        /// <param name="url">Source URL</param>
        /// <param name="path">Output path of file</param>
        /// <param name="segments">Number of connection used</param>
        /// <param name="autoStart">Start the download after it was added to the list</param>
        /// <param name="overwrite">Overwrite already existing target file</param>
        public void AddDownload(string url, string path, int segments, bool autoStart, bool overwrite)
        {
            // Adds the token to the URL before queuing; the same tokenized URL is fetched again
            // below only to read the size.
            var newUrl = GetUrlWithToken(url, false);

            DownloadManager.Instance.Add(newUrl, path, segments, autoStart, false, string.Empty, overwrite);

            // A separate request reads the response length, e.g. 3,145,728 bytes adds 3072 to
            // TotalToTransfer; an unknown length of -1 adds 0 after integer division.
            var request = (HttpWebRequest)WebRequest.Create(newUrl);
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                TotalToTransfer += (response.ContentLength / 1024);
            }
        }

        /// <summary>
        /// Method to check all files for previous errors downloading, and bad md5
        /// </summary>
        /// <returns>Number of downloader object retained even after error</returns>
        public override int GetBadDownloadCount()
        {
            // Checks each ended download on its own task, then requeues the ones whose local copy
            // fails the size and MD5 check; returns how many downloads remain in the manager
            // afterwards.
            var allDownloads = DownloadManager.Instance.Downloads.ToList();
            var tasks = new List<Task<Downloader>>();
            foreach (var cur in allDownloads)
            {
                var curDownload = cur;
                var manifestElem = m_DownloadManifestElements.FirstOrDefault(x => x.PathToFile.Equals(curDownload.LocalFile));
                if (cur.State == DownloaderState.Ended)
                {
                    // DoesFileExist returns null for a good file and the downloader itself for a
                    // bad one, so a non-null result marks a requeue.
                    tasks.Add(Task.Factory.StartNew(() => DoesFileExist(curDownload, manifestElem.Size, false)));
                }
            }
            // Ended entries leave the manager before the checks finish; the tasks keep their own
            // downloader references, so the results stay usable.
            DownloadManager.Instance.ClearEnded();
            Task.WaitAll(tasks.ToArray());
            foreach (var cur in tasks.Where(x => x.Result != null))
            {
                Log("{0} ended without error but does not have a correct local copy. Requeuing for download.", cur.Result.LocalFile);
                var dl = cur.Result;
                // The bad file is queued again from its stripped URL with a fresh token, six
                // segments and its MD5 override, and its manifest element goes back into the
                // pending list.
                DownloadManager.Instance.Add(GetUrlWithToken(StripQueryString(dl.ResourceLocation.URL), true), dl.LocalFile, 6, false, true, dl.Md5Override, true);
                var downloadedManifest = m_DownloadManifestElements.FirstOrDefault(x => x.PathToFile.Equals(dl.LocalFile));
                m_DownloadingElements.Add(downloadedManifest);
            }

            return DownloadManager.Instance.Downloads.Count;
        }

        /// <summary>
        /// Starts the queued downloads
        /// </summary>
        public override void BeginDownload()
        {
            // Clears the cancel flag set by an earlier CancelDownload so queuing and the end
            // handler run normally again.
            m_IsCanceled = false;
            IsPaused = false;
            DownloadManager.Instance.DownloadEnded += Instance_DownloadEnded;

            // At most five downloads start here; the end handler starts one queued download each
            // time another ends, keeping that number in flight.
            for (var i = 0; i < Math.Min(DownloadManager.Instance.Downloads.Count, 5); ++i)
            {
                DownloadManager.Instance.Downloads[i].Start();
                Log("Starting download of {0}", DownloadManager.Instance.Downloads[i].LocalFile);
            }
        }

        /// <summary>
        /// Cancels a download process in progress. Clears download queues
        /// </summary>
        public override void CancelDownload()
        {
            // The flag stops QueueFilesForDownload mid-loop and the end handler from starting
            // further downloads.
            m_IsCanceled = true;
            DownloadManager.Instance.DownloadEnded -= Instance_DownloadEnded;
            DownloadManager.Instance.Clear();
            FileManager.AdditionsFiles.Clear();
            m_DownloadManifestElements.Clear();
        }

        /// <summary>
        /// Calculates the bandwidth of the network during a test download
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public double GetBandwidth(string filepath)
        {
            // Measures throughput by the rise in each network interface's received-byte counter
            // across one test download.
            var previousStats = new Dictionary<NetworkInterface, long>();
            foreach (var iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                previousStats.Add(iface, iface.GetIPv4Statistics().BytesReceived);
            }

            var start = DateTime.Now;
            // The test download auto-starts with eight segments, and the loop below polls every
            // 100 ms until it stops working.
            var downloader = AddSingleDownload(@"http://download.mapupdate.example/dlm/temp.tmp", filepath, 8, true, true);
            while (downloader.IsWorking())
            {
                Thread.Sleep(100);
            }

            var seconds = DateTime.Now - start;

            var curTotal = 0L;

            // The largest single-interface increase is taken rather than the sum, so traffic
            // counted on several interfaces is not added up.
            foreach (var iface in previousStats)
            {
                var bandwidth = iface.Key.GetIPv4Statistics().BytesReceived - iface.Value;
                if (bandwidth > curTotal)
                    curTotal = bandwidth;
            }
            DownloadManager.Instance.RemoveDownload(downloader);

            // Bytes become kilobits per second, e.g. 2,560,000 bytes over 10 s: 2,560,000*8/1024 =
            // 20,000, then /10 = 2000; the division by 1024 is integer before the seconds divide.
            return ((curTotal * 8) / 1024) / seconds.TotalSeconds;
        }

        /// <summary>
        /// Pause the current state of all downloads
        /// </summary>
        public override void PauseDownload()
        {
            IsPaused = true;
            DownloadManager.Instance.PauseAll();
        }

        /// <summary>
        /// Resume current state of all downloads
        /// </summary>
        public override void ResumeDownload()
        {
            // Blocks until the connection is back so restarted downloads do not fail at once.
            WaitForInternetConnection();
            IsPaused = false;
            var paused = DownloadManager.Instance.Downloads.Where(x => x.State == DownloaderState.Paused).ToList();
            // With fewer than five paused downloads, queued ones fill the batch, e.g. 2 paused and
            // 10 queued start the 2 paused then 3 queued.
            if(paused.Count < 5)
            {
                var needToPrepare = DownloadManager.Instance.Downloads.Where(x => x.State == DownloaderState.NeedToPrepare);
                if(needToPrepare != null)
                    paused.AddRange(needToPrepare);
            }
            var downloadChunk = Math.Min(paused.Count, 5);

            Log("Download resumed");
            
            Log("After pause:");
            for (var i = 0; i < downloadChunk; ++i)
            {
                paused[i].Start();
               Log("\tStarting download of {0}", paused[i].LocalFile);
            }
        }

        /// <summary>
        /// Sets up the download queue.
        /// </summary>
        /// <param name="elements"></param>
        internal override void QueueFilesForDownload(List<DownloadManifestElement> elements)
        {
            // Every element is added to the total size, the pending list and the manager; an empty
            // manager afterwards reports the finish at once with no error.
            if (elements == null) throw new ArgumentNullException("elements");

            // One proxy settings object is built and shared by every downloader queued below;
            // UseProxy is false when the system proxy settings are to be used.
            var proxySettings = new HttpFtpProxySettings();
            if (Proxy != null)
            {
                proxySettings.ProxyAddress = Proxy.Url;
                proxySettings.ProxyPassword = Proxy.Password;
                proxySettings.ProxyPort = Proxy.Port;
                proxySettings.ProxyUserName = Proxy.Username;
                proxySettings.UseProxy = !Proxy.UseSystemSettings;
            }

            // Iterates a copy so the caller's list can change during queuing; the cancel check
            // runs before each element.
            foreach (var cur in elements.ToList())
            {
                if(m_IsCanceled)
                {
                    Log("Download cancelled while files were being queued.");
                    m_DownloadingElements.Clear();
                    DownloadManager.Instance.Clear();
                    return;
                }
                TotalToTransfer += cur.Size;
                m_DownloadingElements.Add(cur);
                // Added without auto-start, with six segments and the element's MD5, so
                // BeginDownload decides when it runs.
                var downloader = DownloadManager.Instance.Add(GetUrlWithToken(cur.SourceUrl, true), cur.PathToFile, 6, false, true, cur.MD5, true);
                if (Proxy != null)
                    downloader.Proxy = proxySettings;
            }

            if (!DownloadManager.Instance.Downloads.Any())
            {
                OnDownloadFinished(null);
            }
        }

        /// <summary>
        /// Adds an auto-start-capable download without a token or pending-list entry; GetBandwidth
        /// uses it for its test file.
        /// </summary>
        internal Downloader AddSingleDownload(string url, string path, int segments, bool autoStart, bool overwrite)
        {
            return DownloadManager.Instance.Add(url, path, segments, autoStart, false, string.Empty, overwrite);
        }

        #endregion

        /// <summary>
        /// Rebuilds the manager queue from the pending elements, each with a fresh token, e.g.
        /// after the manager was cleared.
        /// </summary>
        internal override void StartAfterSwitch()
        {
            foreach (var pair in m_DownloadingElements)
            {
                DownloadManager.Instance.Add(GetUrlWithToken(pair.SourceUrl, true), pair.PathToFile, 6, false, true, pair.MD5, true);
            }

            if (!DownloadManager.Instance.Downloads.Any())
            {
                OnDownloadFinished(null);
            }
        }

        private Downloader DoesFileExist(Downloader download, long size, bool isForceMd5)
        {
            // CheckFile records the size and MD5 result that IsFileOk then reads for the same
            // path.
            FileManager.CheckFile(download.LocalFile, size, download.Md5Override, isForceMd5);

            if (FileManager.IsFileOk(download.LocalFile)) return null;

            return download;
        }
        /// <summary>
        /// Runs for every ended download: retries failures, drops successes from the pending list,
        /// then either reports completion or starts the next queued download.
        /// </summary>
        private void Instance_DownloadEnded(object sender, DownloaderEventArgs e)
        {
            var requeued = false;
            // A download counts as failed when it ended with an error or left no local file
            // behind.
            if (e.Downloader.State == DownloaderState.EndedWithError || !File.Exists(e.Downloader.LocalFile))
            {
                var url = "";
                // Error, try to download from other sources
                Log("File {0} ended with error(s):\n\t\t{1}", e.Downloader.LocalFile, e.Downloader.Errors.LastOrDefault() == null ? "(no error set)" : 
                    Utilities.Join(e.Downloader.Errors.Select(x => x.Message), "\n\t\t"));
                if(!File.Exists(e.Downloader.LocalFile))
                {
                    Log("File does not exist ({0})", e.Downloader.LocalFile);
                }
                // Network errors are only logged here; a lost connection waits for the link unless
                // downloads are paused.
                if((e.Downloader.Errors.LastOrDefault() == null) || e.Downloader.Errors.Any(x => x is WebException))
                {
                    if (e.Downloader.Errors.OfType<WebException>().Any(x => x.Status == WebExceptionStatus.ReceiveFailure || x.Status == WebExceptionStatus.NameResolutionFailure))
                    {
                        if(!IsPaused)
                        {
                            Log("\tInternet connection lost during download of {0}", StripQueryString(e.Downloader.ResourceLocation.URL));
                            WaitForInternetConnection();
                        }
                    }
                    else if(e.Downloader.Errors.OfType<WebException>().Any(x => x.Status == WebExceptionStatus.ProxyNameResolutionFailure))
                    {
                        Log("\tProxy resolution failure for the following info:\n\t\tAddress:{0}\n\t\tPort{1}\n\t\tUsername:{2}",
                            e.Downloader.Proxy.ProxyAddress,
                            e.Downloader.Proxy.ProxyPort,
                            e.Downloader.Proxy.ProxyUserName);
                    }
                }
                // Check if we already have a downloading try, if not add a new one
                if (e.Downloader.ResourceLocation == null)
                {
                    Log("\tResource location is empty. Cannot requeue.");
                    IsDownloadError = true;
                }

                else
                {
                    url = e.Downloader.ResourceLocation.URL;
                    // Attempt count per file drives the host choice: first failure uses the plain
                    // host, later ones the numbered mirror equal to the count, so four requeues go
                    // to plain, 1, 2 and 3, and the fifth failure gives up.
                    if (!m_FilesToDownloadAttempts.Keys.Contains(e.Downloader.LocalFile))
                    {
                        const string plainHost = @"downloadg.mapupdate.example";
                        url = Regex.Replace(url, @"downloadg[0-9]{0,2}.mapupdate.example", plainHost);
                        m_FilesToDownloadAttempts.Add(e.Downloader.LocalFile, 0);
                    }
                    else if (m_FilesToDownloadAttempts[e.Downloader.LocalFile] < 5)
                    {
                        var mirrorHost = string.Format(@"downloadg{0}.mapupdate.example", m_FilesToDownloadAttempts[e.Downloader.LocalFile]);
                        url = Regex.Replace(url, @"downloadg[0-9]{0,2}.mapupdate.example", mirrorHost);
                    }
                    m_FilesToDownloadAttempts[e.Downloader.LocalFile]++;
                    // Five recorded attempts mark the whole batch as failed; the failed response
                    // header is logged for that file.
                    if (m_FilesToDownloadAttempts[e.Downloader.LocalFile] >= 5)
                    {
                        Log("\tFailed Download Header:\n{0}", e.Downloader.RemoteFileInfo.FullHeader);
                        IsDownloadError = true;
                    }
                    else
                    {
                        try
                        {
                            // The partial file is made writable and deleted so the retry starts
                            // from an empty file; a failed delete is only logged.
                            if (File.Exists(e.Downloader.LocalFile))
                            {
                                Log("\tDownloaded {0} bytes", new FileInfo(e.Downloader.LocalFile).Length);
                                File.SetAttributes(e.Downloader.LocalFile, FileAttributes.Normal);
                                File.Delete(e.Downloader.LocalFile);
                            }
                        }
                        catch (Exception)
                        {
                            Log("\tCould not delete local file " + e.Downloader.LocalFile);
                        }


                        if (e.Downloader.ResourceLocation != null && !string.IsNullOrEmpty(url))
                        {
                            Log("\tRequeueing " + e.Downloader.LocalFile);
                            Log("\tDownloading from: " + StripQueryString(url));
                            // The old downloader is replaced by a new one with three segments and
                            // a fresh token on the stripped, rewritten URL.
                            DownloadManager.Instance.RemoveDownload(e.Downloader);
                            DownloadManager.Instance.Add(GetUrlWithToken(StripQueryString(url), false), e.Downloader.LocalFile, 3, false, true,
                                                          e.Downloader.Md5Override, true);
                            requeued = true;
                        }
                        else
                        {
                            Log("Could not requeue " + e.Downloader.LocalFile);
                        }
                    }
                }
            }

            // Once the error flag is set, every download is paused and the finish reports the
            // first file that used up five attempts.
            if (IsDownloadError)
            {
                DownloadManager.Instance.PauseAll();
                var error =
                    "Error downloading " +
                    m_FilesToDownloadAttempts.FirstOrDefault(x => x.Value >= 5).Key;
                OnDownloadFinished(new DownloadException(error, e.Downloader.Errors.LastOrDefault()));
                return;
            }

            // Only downloads not requeued leave the pending list; a requeued file stays pending
            // under its new downloader.
            if (!requeued)
            {
                lock (m_DownloadingElements)
                    m_DownloadingElements.Remove(m_DownloadManifestElements.FirstOrDefault(x => x.PathToFile.Equals(e.Downloader.LocalFile)));
            }

            if (IsDownloadComplete)
            {
                // Detaching before the finish callback keeps later end events from reporting
                // completion again.
                DownloadManager.Instance.DownloadEnded -= Instance_DownloadEnded;
                OnDownloadFinished(null);
            }
            else if (!IsPaused)
            {
                // Starts one queued download in place of the one that ended, unless downloads were
                // paused or canceled.
                if (IsPaused || m_IsCanceled) return;
                lock (DownloadManager.Instance.Downloads)
                {
                    var nextTodo = DownloadManager.Instance.Downloads.FirstOrDefault(x => x.State == DownloaderState.NeedToPrepare);
                    if (nextTodo != null)
                    {
                        nextTodo.Start();
                        Log("Starting download of {0}", nextTodo.LocalFile);
                    }
                }

            }
        }
    }
}
