/*
 * Downloads the files of a manifest over HTTP with a WebClient, one file at a time, and signs each
 * request with an OAuth Authorization header built from a token and token secret.
 * CanStartFileDownload reports a free slot only while no file is active, and the download mode is
 * Single. The active file, its client and its received byte count are shared state guarded by
 * m_stateLock, which the WebClient's progress and completion handlers also take. A finished
 * transfer is reported through OnFileDownloadComplete, and then the active file is cleared so the
 * next one may start.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Download
{
    internal class CoreOAuthManifestDownloader : CoreManifestDownloader
    {
        /// <summary>
        /// Its Token and TokenSecret are read for every request to build the signed header.
        /// </summary>
        private CoreLibrary.OAuth.CoreOAuthDto m_oauthInfo;
        private WebClient m_webClient;
        private CoreFile m_activeFile;
        /// <summary>
        /// Holds the latest BytesReceived from progress events; it is reset to 0 at each start and
        /// passed on as the transferred size when the file completes.
        /// </summary>
        private long m_activeBytesReceived;

        protected override CoreDownloadMode DownloadMode
        {
            get { return CoreDownloadMode.Single; }
        }

        protected override bool ShouldCollectAnalytics
        {
            get { return false; }
        }

        public CoreOAuthManifestDownloader(CoreManifest manifest, CoreLibrary.OAuth.CoreOAuthDto oauthInfo)
            : base(manifest)
        {
            GAssert.ArgumentIsNotNull(() => oauthInfo, "oauthInfo");
            m_oauthInfo = oauthInfo;
            m_webClient = null;
            m_activeFile = null;
        }

        internal override void StartDownloading()
        {
            lock (m_stateLock)
            {
                using (new GLogScope(GLogLevel.Info))
                {
                    base.StartDownloading();
                }
            }
        }

        internal override void StopAll()
        {
            lock (m_stateLock)
            {
                using (new GLogScope(GLogLevel.Info))
                {
                    if (m_webClient != null)
                    {
                        // Handlers are detached right after this by CleanupActiveFile, so a later
                        // completion event from the cancelled client is not handled here.
                        m_webClient.CancelAsync();
                    }

                    CleanupActiveFile();

                    base.StopAll();
                }
            }
        }

        protected override bool CanStartFileDownload()
        {
            lock (m_stateLock)
            {
                using (new GLogScope(GLogLevel.Info))
                {
                    // A new download may start only after CleanupActiveFile has cleared
                    // m_activeFile, which keeps at most one transfer running.
                    bool canStart = (m_activeFile == null);
                    return canStart;
                }
            }
        }

        protected override System.Collections.Generic.Dictionary<CoreFile, long> GetActiveFilesWithBytesTransferred()
        {
            lock (m_stateLock)
            {
                // A new dictionary is built on each call, so the caller gets a snapshot taken
                // under the lock; it is empty when no file is active.
                Dictionary<CoreFile, long> pair = new Dictionary<CoreFile, long>();
                if (m_activeFile != null)
                {
                    pair.Add(m_activeFile, m_activeBytesReceived);
                }
                return pair;
            }
        }
        
        protected override void StartFileDownload(CoreFile file)
        {
            lock (m_stateLock)
            {
                using (var logScope = new GLogScope(GLogLevel.Info))
                {
                    base.StartFileDownload(file);

                    string remoteTokenizedPath = file.GetTokenizedRemotePath();
                    logScope.Log("Starting OAuth WebClient download from url: {0}", remoteTokenizedPath);

                    // The folder for the local file must exist before DownloadFileAsync writes to
                    // it.
                    GDirectory.EnsureExists(PathType.File, file.LocalFullPath);
                    m_activeFile = file;
                    m_activeBytesReceived = 0;

                    m_webClient = new WebClient();
                    // The signature is built from RemoteFullPath, whereas the request URI below
                    // uses the tokenized path.
                    AddOAuthHeaders(m_webClient, file.RemoteFullPath);
                    m_webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                    m_webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                    // This returns at once; progress and completion arrive later through the
                    // handlers, which take m_stateLock before they touch shared fields.
                    m_webClient.DownloadFileAsync(new Uri(remoteTokenizedPath), file.LocalFullPath);
                }
            }
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lock (m_stateLock)
            {
                m_activeBytesReceived = e.BytesReceived;
            }
        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            lock (m_stateLock)
            {
                using (var logScope = new GLogScope(GLogLevel.Info))
                {
                    // Once the downloader is stopped, a completion is dropped without calling
                    // OnFileDownloadComplete.
                    if (m_isStopped)
                    {
                        logScope.Log("Downloader has been stopped. Aborting.");
                        CleanupActiveFile();
                        return;
                    }

                    if (e.Error != null)
                    {
                        GLog.Error("OAuth WebClient download failed: {0}", m_activeFile.LocalFileName);
                        GLog.Error(e.Error);
                    }

                    // This is called on success and on failure alike; e.Error is null on success
                    // and carries the exception otherwise.
                    OnFileDownloadComplete(m_activeFile.LocalFullPath, m_activeBytesReceived, e.Error);
                    CleanupActiveFile();
                }
            }
        }

        /// <summary>
        /// Detaching the handlers keeps a client that has been dropped from updating state later,
        /// and clearing m_activeFile frees the single download slot.
        /// </summary>
        private void CleanupActiveFile()
        {
            lock (m_stateLock)
            {
                if (m_webClient != null)
                {
                    m_webClient.DownloadProgressChanged -= WebClient_DownloadProgressChanged;
                    m_webClient.DownloadFileCompleted -= WebClient_DownloadFileCompleted;
                    m_webClient = null;
                }

                m_activeFile = null;
            }
        }

        /// <summary>
        /// The signature covers the GET method and the given url, using the stored token and
        /// secret, and the builder turns it into the header value.
        /// </summary>
        private void AddOAuthHeaders(WebClient webClient, string url)
        {
            CoreLibrary.OAuth.OAuthRequestBuilder builder = new CoreLibrary.OAuth.OAuthRequestBuilder(url);
            string signature = builder.GenerateSignatureWithToken("GET", m_oauthInfo.Token, m_oauthInfo.TokenSecret);
            string authHeader = builder.GenerateHeader(m_oauthInfo.Token, signature);
            webClient.Headers.Add("Authorization", authHeader);
        }
    }
}
