/*
 * Downloads one file over HTTP on a background thread, resuming from the local file's length with
 * a Range request and falling back to each mirror in turn. Start and Pause run on the caller's
 * thread. They share State, Errors, the pause flag and the live request with the worker through
 * m_lock, volatile fields and Interlocked. Run calls Download for each location until one returns,
 * optionally checks the MD5, sets the final state and notifies the manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Dorleren.Cartography.MyDownloader.Core.Protocols;

namespace Dorleren.Cartography.MyDownloader.Core
{
    /// <summary>
    /// Fetches one file over HTTP on its own thread, over one connection. When the server takes
    /// byte ranges, a Start after Pause goes on from the bytes already written. The mirrors are
    /// tried in turn when a location fails. A run ends Ended, EndedWithError or Paused; the first
    /// two are reported through DownloadManager.DownloadEnded.
    /// </summary>
    public class Downloader
    {
        const int BufferSize = 64 * 1024;
        /// <summary>
        /// Applies to the response wait and to each read or write, so a stalled connection throws
        /// after 30 seconds and Run moves to the next location.
        /// </summary>
        const int TimeoutMilliseconds = 30000;

        private readonly object m_lock = new object();
        private readonly DownloadManager m_manager;
        private readonly bool m_checkMd5;
        /// <summary>
        /// Download clears this once the file is open, so every later attempt or restart resumes
        /// from the bytes on disk.
        /// </summary>
        private bool m_overwrite;
        private volatile bool m_pauseRequested;
        /// <summary>
        /// Published so Pause can abort a request blocked on the worker thread.
        /// </summary>
        private volatile HttpWebRequest m_request;
        /// <summary>
        /// Changed only through Interlocked, so other threads read whole 64-bit values.
        /// </summary>
        private long m_transfered;
        private double m_rate;

        internal Downloader(DownloadManager manager, ResourceLocation rl, string localFile,
                            bool checkMd5, string md5, bool overwrite)
        {
            m_manager = manager;
            m_checkMd5 = checkMd5;
            m_overwrite = overwrite;
            ResourceLocation = rl;
            LocalFile = localFile;
            Md5Override = md5;
            Mirrors = new List<ResourceLocation>();
            Errors = new List<Exception>();
            State = DownloaderState.NeedToPrepare;
        }

        public ResourceLocation ResourceLocation { get; private set; }

        public List<ResourceLocation> Mirrors { get; private set; }

        public string LocalFile { get; private set; }

        /// <summary>
        /// Expected MD5 (hex) of the file; checked after the transfer when the download was added
        /// with MD5 checking on.
        /// </summary>
        public string Md5Override { get; private set; }

        /// <summary>
        /// Null uses the system proxy; UseProxy false connects directly.
        /// </summary>
        public IHttpFtpProxySettings Proxy { get; set; }

        public RemoteFileInfo RemoteFileInfo { get; private set; }

        public DownloaderState State { get; private set; }

        /// <summary>
        /// The errors of the last run; empty when it ended well.
        /// </summary>
        public List<Exception> Errors { get; private set; }

        public long FileSize
        {
            get { return RemoteFileInfo == null ? -1 : RemoteFileInfo.FileSize; }
        }

        /// <summary>
        /// Bytes of the file written so far.
        /// </summary>
        public long Transfered
        {
            get { return Interlocked.Read(ref m_transfered); }
        }

        /// <summary>
        /// Bytes per second over the last second or so; 0 when not transferring.
        /// </summary>
        public double Rate
        {
            get { return m_rate; }
        }

        public bool IsWorking()
        {
            // NeedToPrepare, Paused and EndedWithError are outside this list, so Start may begin a
            // new run from them.
            var state = State;
            return state == DownloaderState.Preparing || state == DownloaderState.WaitingForReconnect ||
                   state == DownloaderState.Prepared || state == DownloaderState.Working ||
                   state == DownloaderState.Pausing || state == DownloaderState.Verifying;
        }

        /// <summary>
        /// Starts (or restarts) the transfer on a new thread. Does nothing while a run is going on
        /// or after the download ended well.
        /// </summary>
        public void Start()
        {
            lock (m_lock)
            {
                if (IsWorking() || State == DownloaderState.Ended)
                    return;

                // State becomes Preparing before the thread starts, so a second Start racing in
                // sees IsWorking true and returns.
                m_pauseRequested = false;
                Errors = new List<Exception>();
                State = DownloaderState.Preparing;
                new Thread(Run) { IsBackground = true, Name = "Downloader " + LocalFile }.Start();
            }
        }

        /// <summary>
        /// Asks a running transfer to stop; it ends Paused without raising DownloadEnded. Does not
        /// wait for the thread.
        /// </summary>
        public void Pause()
        {
            lock (m_lock)
            {
                // Verifying is left alone, so an MD5 check always runs to its end.
                if (!IsWorking() || State == DownloaderState.Verifying)
                    return;

                m_pauseRequested = true;
                State = DownloaderState.Pausing;
                // Aborting makes a blocked GetResponse or Read throw at once; Run then sees the
                // flag and stops.
                var request = m_request;
                if (request != null)
                    request.Abort();
            }
        }

        private void Run()
        {
            var errors = new List<Exception>();
            // The primary location comes first, then the mirrors as they were when the run began.
            var locations = new List<ResourceLocation> { ResourceLocation };
            lock (m_lock)
                locations.AddRange(Mirrors);

            bool completed = false;
            foreach (var location in locations)
            {
                try
                {
                    // Any return, including false for a pause, ends the loop; only an exception
                    // moves on to the next location.
                    completed = Download(location);
                    break;
                }
                catch (Exception e)
                {
                    errors.Add(e);
                    // After a pause request no further mirror is tried, since the exception may
                    // come from Pause's abort.
                    if (m_pauseRequested)
                        break;
                }
                finally
                {
                    m_request = null;
                    m_rate = 0;
                }
            }

            // Without checking on or an expected value, completion alone means Ended.
            if (completed && m_checkMd5 && !string.IsNullOrEmpty(Md5Override))
            {
                lock (m_lock)
                    State = DownloaderState.Verifying;
                try
                {
                    string md5 = ComputeMd5(LocalFile);
                    // ComputeMd5 returns uppercase hex, so a lowercase or space-padded expected
                    // value still matches.
                    if (!string.Equals(md5, Md5Override.Trim(), StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException(string.Format(
                            "MD5 of {0} is {1}, expected {2}.", LocalFile, md5, Md5Override));
                }
                catch (Exception e)
                {
                    errors.Add(e);
                    // A mismatch keeps the file but ends the run EndedWithError.
                    completed = false;
                }
            }

            lock (m_lock)
            {
                // A pause that lands after Download returned true is ignored when the file checks
                // out: the run ends Ended and is reported.
                if (m_pauseRequested && !completed)
                {
                    State = DownloaderState.Paused;
                    return;
                }

                // Only a failed run publishes errors, so a success on a mirror drops the failures
                // of earlier locations.
                if (!completed)
                    Errors.AddRange(errors);
                State = completed ? DownloaderState.Ended : DownloaderState.EndedWithError;
            }

            // Called after the lock is released; a paused run returned above and never reports.
            m_manager.OnDownloadEnded(this);
        }

        /// <summary>
        /// Returns false when paused before the end of the file.
        /// </summary>
        private bool Download(ResourceLocation location)
        {
            long start = 0;
            // For example, 1,000,000 bytes already on disk makes the request ask for bytes from
            // 1000000 on.
            if (!m_overwrite && File.Exists(LocalFile))
                start = new FileInfo(LocalFile).Length;

            var request = (HttpWebRequest)WebRequest.Create(location.URL);
            request.Timeout = TimeoutMilliseconds;
            request.ReadWriteTimeout = TimeoutMilliseconds;
            // A null Proxy keeps the request's default proxy; UseProxy false sets none, so the
            // connection is direct.
            if (Proxy != null)
            {
                if (Proxy.UseProxy)
                {
                    var proxy = new WebProxy(Proxy.ProxyAddress, Proxy.ProxyPort) { BypassProxyOnLocal = Proxy.ProxyByPassOnLocal };
                    if (!string.IsNullOrEmpty(Proxy.ProxyUserName))
                        proxy.Credentials = new NetworkCredential(Proxy.ProxyUserName, Proxy.ProxyPassword, Proxy.ProxyDomain);
                    request.Proxy = proxy;
                }
                else
                {
                    request.Proxy = null;
                }
            }
            if (start > 0)
                request.AddRange(start);

            // Published before the flag is checked, so a racing Pause either aborts this request
            // or is seen here.
            m_request = request;
            if (m_pauseRequested)
                return false;

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                // The local file already holds the whole remote file.
                var errorResponse = e.Response as HttpWebResponse;
                // A 416 for a range starting at the file's length means the file is already whole:
                // Transfered becomes start and RemoteFileInfo stays as it was.
                if (start > 0 && errorResponse != null && (int)errorResponse.StatusCode == 416)
                {
                    errorResponse.Close();
                    Interlocked.Exchange(ref m_transfered, start);
                    return true;
                }
                throw;
            }

            using (response)
            {
                // Any success other than 206 sends the whole file, so start drops to 0 and the
                // file is rewritten from the beginning.
                bool partial = response.StatusCode == HttpStatusCode.PartialContent;
                if (!partial)
                    start = 0;

                // For example, start 1,000,000 and Content-Length 500,000 give 1,500,000; an
                // unknown length gives -1.
                RemoteFileInfo = new RemoteFileInfo
                {
                    FileSize = response.ContentLength < 0 ? -1 : start + response.ContentLength,
                    FullHeader = response.Headers.ToString()
                };

                // Checked under the lock so a Pause made during the connection is not overwritten
                // by Working.
                lock (m_lock)
                {
                    if (m_pauseRequested)
                        return false;
                    State = DownloaderState.Working;
                }

                Interlocked.Exchange(ref m_transfered, start);
                string directory = Path.GetDirectoryName(Path.GetFullPath(LocalFile));
                Directory.CreateDirectory(directory);

                // Append adds to the bytes on disk and Create truncates them; FileShare.Read lets
                // others read the file while it grows.
                using (var input = response.GetResponseStream())
                using (var output = new FileStream(LocalFile, partial ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // From here on a restart goes on from what is written.
                    m_overwrite = false;

                    var buffer = new byte[BufferSize];
                    var sampleStart = DateTime.UtcNow;
                    long sampleBytes = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        Interlocked.Add(ref m_transfered, read);

                        sampleBytes += read;
                        // Rate is renewed once a second has passed: 3,145,728 bytes over 1.5
                        // seconds gives 2,097,152 bytes per second.
                        double seconds = (DateTime.UtcNow - sampleStart).TotalSeconds;
                        if (seconds >= 1)
                        {
                            m_rate = sampleBytes / seconds;
                            sampleStart = DateTime.UtcNow;
                            sampleBytes = 0;
                        }

                        if (m_pauseRequested)
                            return false;
                    }
                }

                // A stream ending short of a known size throws, so Run tries the next location,
                // which resumes from the bytes written; with size -1 any end counts as complete.
                if (RemoteFileInfo.FileSize >= 0 && Transfered < RemoteFileInfo.FileSize)
                    throw new WebException(string.Format("The connection closed after {0} of {1} bytes.",
                        Transfered, RemoteFileInfo.FileSize), WebExceptionStatus.ReceiveFailure);

                return true;
            }
        }

        private static string ComputeMd5(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
        }

        public override string ToString()
        {
            return string.Format("{0} -> {1} ({2})", ResourceLocation, LocalFile, State);
        }
    }
}
