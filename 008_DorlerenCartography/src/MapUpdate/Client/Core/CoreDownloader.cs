/*
 * Abstract base that keeps the set of map update files to fetch and the progress of fetching them,
 * and leaves the transfer itself to subclasses. Callers build the file set through the public
 * QueueFilesForDownload, which merges new elements into m_DownloadManifestElements, verifies what
 * is already on disk, and passes only files that fail that check to the abstract overload.
 * Subclasses report TotalTransferred and Rate, Progress is computed from those, and completion is
 * announced through OnDownloadFinished. SwitchDownloaders moves the queued files, counters and
 * event subscribers to a new subclass instance and starts it there. Helpers build tokenized URLs,
 * pick a host and block until a connection appears.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers;
using System.Net.NetworkInformation;
using Dorleren.Cartography.MapUpdate.Client.Core.DataClasses;
using System.IO;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <summary>
    /// Base class for downloading offline map update files.
    /// </summary>
    public abstract class CoreDownloader : IDisposable
    {
        /// <summary>
        /// Occurs when download completes.
        /// </summary>
        public event EventHandler<CoreDownloaderCompletedEventArgs> DownloadFinished;

        #region Underlying Fields

        /// <summary>
        /// Every file known to this download, built up across calls. Duplicates are merged rather
        /// than appended, and the list is kept after files finish, so completion, cleanup and
        /// install lookups can still find them.
        /// </summary>
        internal List<DownloadManifestElement> m_DownloadManifestElements = new List<DownloadManifestElement>();
        internal List<DownloadManifestElement> m_DownloadingElements = new List<DownloadManifestElement>();
        /// <summary>
        /// Cleared each time the public QueueFilesForDownload runs, so a download canceled earlier
        /// can be queued again on the same instance.
        /// </summary>
        internal bool m_IsCanceled;
        /// <summary>
        /// Bytes already transferred before this instance took over. It is set by the constructor
        /// or by SwitchDownloaders from the old instance's TotalTransferred.
        /// </summary>
        internal long m_PreviousProgress;
        internal Dictionary<string, int> m_FilesToDownloadAttempts = new Dictionary<string, int>();

        #endregion

        #region Private Fields

        /// <summary>
        /// Static, so one lock is shared by every downloader instance. While one thread waits in
        /// WaitForInternetConnection, any other instance that calls it is held as well.
        /// </summary>
        private static object m_Locker = new object();
        private LoggingDelegate m_Logger;
        private string m_DownloadHost = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the custom download drive as a fully qualified path i.e. C:\Temp
        /// </summary>
        public string CustomDownloadDrive { get; set; }

        /// <summary>
        /// Gets the random download host.  This value is cached over
        /// multiple calls to download files until a new instance is created.
        /// </summary>
        public string DownloadHost
        {
            get
            {
                // The host is picked only once and kept for later calls. A null or empty result
                // would cause a new pick on the next read.
                if (string.IsNullOrEmpty(m_DownloadHost))
                {
                    m_DownloadHost = GetRandomDownloadHost();
                }

                return m_DownloadHost;
            }
        }

        /// <summary>
        /// Gets or sets the downloading elements.
        /// </summary>
        internal abstract List<DownloadManifestElement> DownloadingElements { get; set; }

        /// <summary>
        /// Gets or sets the download location.
        /// </summary>
        public DownloadLocations DownloadLocation { get; set; }

        /// <summary>
        /// Gets if the instance has any null handlers or not.  This is used when switching
        /// instances to determine if any old event handlers need to transfer over.
        /// </summary>
        public bool HaveAnyEventHandlersAssigned
        {
            get
            {
                // True if at least one subscriber is attached. SwitchDownloaders moves the whole
                // invocation list, so this reflects what a new instance would receive.
                if (DownloadFinished != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets if the download is complete or not.
        /// </summary>
        public abstract bool IsDownloadComplete { get; }

        /// <summary>
        /// Gets or sets if there is a download error.
        /// </summary>
        public bool IsDownloadError { get; set; }

        /// <summary>
        /// Gets or sets if the download is paused or not.
        /// </summary>
        public bool IsPaused { get; protected set; }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        public LoggingDelegate Logger
        {
            get { return m_Logger; }
            set
            {
                m_Logger = value;
                FileManager.Logger = value;
            }
        }

        /// <summary>
        /// Gets the progress as a %.
        /// </summary>
        public double Progress
        {
            get
            {
                // Guards against dividing by zero before any sizes are known. Otherwise, 250 bytes
                // transferred out of 1000 gives 0.25 × 100 = 25.0.
                if (TotalToTransfer == 0)
                    return 0;

                return ((double)(this.TotalTransferred /
                    (double)TotalToTransfer)) * 100;
            }
        }

        /// <summary>
        /// Gets the download rate in bps.
        /// </summary>        
        public abstract double Rate { get; }

        /// <summary>
        /// Gets or sets the map path info. This is used for downloading on different drives.
        /// </summary>
        /// <value>The map path info.</value>
        public string MapPathInfo { get; set; }

        /// <summary>
        /// Gets or sets the proxy.
        /// </summary>
        public ProxySettings Proxy { get; set; }

        /// <summary>
        /// Gets the total transferred.
        /// </summary>        
        public abstract long TotalTransferred { get; }

        /// <summary>
        /// Gets the total bytes to transfer.
        /// </summary>
        public long TotalToTransfer { get; protected set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreDownloader"/> class.
        /// </summary>				
        public CoreDownloader() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreDownloader"/> class.
        /// </summary>
        public CoreDownloader(LoggingDelegate logger, long previousProgress = 0)
        {
            m_PreviousProgress = previousProgress;
            // Added rather than assigned, so the total counts bytes from the earlier session
            // together with whatever subclasses add later. With previousProgress 500 the total
            // starts at 500.
            this.TotalToTransfer += m_PreviousProgress;
            this.Logger = logger;
            FileManager.Logger = logger;
       }

        #endregion

        #region Methods

        /// <summary>
        /// Begins the download.
        /// </summary>
        public abstract void BeginDownload();

        public void CleanUpFiles()
        {
            // Deletes every manifest file, including files that never finished. The list itself is
            // not cleared.
            foreach (var file in m_DownloadManifestElements)
            {
                string fullFileName = file.PathToFile;

                try
                {
                    // Clears attributes such as read-only first, because File.Delete throws on a
                    // read-only file. A failure is logged and the loop moves on to the next file.
                    File.SetAttributes(fullFileName, FileAttributes.Normal);
                    File.Delete(fullFileName);
                }
                catch (Exception ex)
                {
                    Log("Error deleting file: " + fullFileName);
                    Log(Utilities.PrepareLog(ex));
                }
            }
        }

        /// <summary>
        /// Returns a count of the number of downloaded files that couldn't be downloaded because of
        /// a lack of write permission.
        /// </summary>
        /// <returns></returns>
        public abstract int GetBadDownloadCount();

        /// <summary>
        /// In some scenarios, there can be more than one installation file.  In that case, we must get
        /// the files from the download and query them to determine the right order of the installation
        /// files, which is done on the computer.
        /// </summary>
        /// <returns></returns>
        public ComputerInstallComponents GetComputerInstallFiles()
        {
            ComputerInstallComponents files = new ComputerInstallComponents();

            // Picks the first element whose URL ends in .msi, ignoring case, and whose file name
            // contains "Update", which is matched case-sensitively. If none matches, MsiPath is
            // left unset.
            var msi = m_DownloadManifestElements.FirstOrDefault(x =>
            {
                return Path.GetExtension(x.SourceUrl).Equals(".msi", StringComparison.InvariantCultureIgnoreCase)
                    && Path.GetFileName(x.SourceUrl).Contains("Update");
            });

            if (msi != null)
            {
                // Forward slashes become backslashes, so a path built from URL-style parts becomes
                // a Windows path.
                files.MsiPath = msi.PathToFile.Replace("/", "\\");
            }

            // Only the first .tdb element is used, and any later ones are ignored.
            var tdb = m_DownloadManifestElements.FirstOrDefault(x =>
            {
                return Path.GetExtension(x.SourceUrl).Equals(".tdb", StringComparison.InvariantCultureIgnoreCase);
            });

            if (tdb != null)
            {
                files.TdbPath = tdb.PathToFile.Replace("/", "\\");
            }

            return files;
        }

        /// <summary>
        /// Cancels the download.
        /// </summary>
        public abstract void CancelDownload();

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Pauses the download if it's currently going.
        /// </summary>
        public abstract void PauseDownload();

        /// <summary>
        /// Resumes the download.
        /// </summary>
        public abstract void ResumeDownload();

        /// <summary>
        /// Creates the correct URL with the token embedded in the query string.
        /// </summary> 
        /// <param name="switchToDefaultHost">Should we use the host the
        /// services handed us or switch to our default host?</param>       
        internal string GetUrlWithToken(string url, bool switchToDefaultHost)
        {
            // Throws UriFormatException if url is not absolute. Only the path of the URL is
            // signed, and the query string is dropped.
            Uri uri = new Uri(url);
            string host = string.Empty;

            if (switchToDefaultHost)
            {
                host = "http://" + DownloadHost;
            }
            else
            {
                host = uri.ToString().Substring(0, uri.ToString().IndexOf(uri.LocalPath));
            }

            //1 day login token == 86400            
            URLToken token = new URLToken(uri.LocalPath, 86400, "<URL_TOKEN_USER>", "", 
                0, "dorlerendlm");

            return host + token.AuthUrl;            
        }

        /// <summary>
        /// Determines whether [is internet connection available].
        /// </summary>        
        internal bool IsInternetConnectionAvailable()
        {
            NativeMethods.InternetConnectionState_e flags = 0;
            // Uses the WinINet connected-state check. The flags it fills in are read even when it
            // returns false.
            bool isConnected = NativeMethods.InternetGetConnectedState(ref flags, 0);

            // Treats the machine as online if the call reports a connection or the flags say a
            // connection is configured, unless the offline flag is also set.
            if (isConnected || ((flags & NativeMethods.InternetConnectionState_e.INTERNET_CONNECTION_CONFIGURED) ==
                NativeMethods.InternetConnectionState_e.INTERNET_CONNECTION_CONFIGURED))
            {
                if ((flags & NativeMethods.InternetConnectionState_e.INTERNET_CONNECTION_OFFLINE) !=
                    NativeMethods.InternetConnectionState_e.INTERNET_CONNECTION_OFFLINE)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the list of elements that need to be downloaded in the
        /// current download. This is like adding a block of files.
        /// </summary>        
        internal abstract void QueueFilesForDownload(List<DownloadManifestElement> elements);

        /// <summary>
        /// Queues the list of elements that need to be downloaded in the
        /// current download.
        /// </summary>        
        internal void QueueFileForDownload(DownloadManifestElement element)
        {
            this.QueueFilesForDownload(new List<DownloadManifestElement>() { element });
        }

        /// <summary>
        /// Builds the list of files to be downloaded and/or updated. This
        /// method gathers all the files based on the many parameters.  These
        /// files are not sorted by priority, only all together in one list of map, add-ons,
        /// computer install, topo, etc.
        /// </summary>
        /// <param name="otherElements">Any other files to download, not related to an install set.  For example, Nuvi 500
        /// BirdsEye tile files.</param>
        public void QueueFilesForDownload(GetMapRegionInfo mapRegion,
            string computerInstallManifestUrl, List<DownloadManifestElement> otherElements = null, 
            bool willDownload = true)
        {
            // Throws only when both sources are missing, so either one alone is enough. The
            // elements FileManager gathers are unioned into m_DownloadManifestElements using
            // DownloadManifestElement as the equality comparer, so files already present are not
            // duplicated and elements from earlier calls come first. The merged list is checked on
            // disk with partial data allowed, and only elements whose files IsFileOk rejects are
            // passed to the abstract QueueFilesForDownload.
            if (mapRegion == null && string.IsNullOrEmpty(computerInstallManifestUrl))
            {
                throw new ArgumentNullException("mapRegion and computerInstallManifest");
            }

            m_IsCanceled = false;
            string pathInfo = MapPathInfo;

            // A custom location ignores MapPathInfo and uses CustomDownloadDrive as the base
            // instead.
            if (this.DownloadLocation == DownloadLocations.Custom)
            {
                pathInfo = this.CustomDownloadDrive;
            }

            //all files (add-ons, roads, elevation, computer install, etc)
            List<DownloadManifestElement> allFiles = FileManager.AddFilesToList(
                mapRegion, computerInstallManifestUrl, this.DownloadLocation, pathInfo, otherElements);

            //We have to do this dance because some files in the collection will
            //be the same as ones already added to the existing list
            m_DownloadManifestElements = m_DownloadManifestElements.Union(allFiles, new DownloadManifestElement()).ToList();

            //verify the files in the collection. Useful if downloading after an attempted pause where
            //there is partial data.
            FileManager.CheckFiles(m_DownloadManifestElements, true);

            //now, go through all our check our newly found files and see if
            //any of them are already there and OK to use. If so, skip and add 
            //to the finished information.
            QueueFilesForDownload(m_DownloadManifestElements.Where(x => !FileManager.IsFileOk(x.PathToFile)).ToList());
        }

        /// <summary>
        /// Adds the Nuvi 500 topo file to the list of files to download.
        /// </summary>
        public void QueueNuvi500Topo()
        {
            string basePath;

            // ProgramData combines that folder with MapPathInfo, Custom uses CustomDownloadDrive,
            // and Temp or any other value falls back to the user temp folder.
            switch (this.DownloadLocation)
            {
                case DownloadLocations.ProgramData:
                    basePath = Path.Combine(Constants.ProgramDataPath, MapPathInfo);
                    break;
                case DownloadLocations.Custom:
                    basePath = this.CustomDownloadDrive;
                    break;
                case DownloadLocations.Temp:
                default:
                    basePath = Path.GetTempPath();
                    break;
            }

            // A fixed element with a known checksum and size. It has no relative path, so it sits
            // directly under basePath.
            DownloadManifestElement topo = new DownloadManifestElement()
            {
                BasePath = basePath,
                MD5 = "d8f983df9c90f7b52700b02ca22ebd60",
                RelativeDLPath = string.Empty,
                Size = 899984,
                SourceUrl = "http://downloads.mapupdates.example/rmu/dem/gmapprom1.img"
            };

            // Added only to the manifest list and not handed to the abstract queue. It is
            // downloaded once a later public QueueFilesForDownload call includes it in the merge
            // and finds it missing on disk.
            m_DownloadManifestElements.Add(topo);
        }

        /// <summary>
        /// Called either from Windows Forms or .NET CE to switch instances.
        /// Used when we don't know what platform we're on.
        /// IMPORTANT - You must call this method from the original instance.  
        /// See how the OfflineMapUpdateAsyncWindowsForms class calls this method.  IE:
        /// Downloader = Downloader.SwitchDownloaders();
        /// </summary>
        /// <returns>Returns the new instance.</returns>
        public T SwitchDownloaders<T>() where T : CoreDownloader, new()
        {
            //we're already in the right assembly...
            if (this is T)
            {
                // Returns the same instance unchanged, with nothing canceled or copied.
                return (T)(object)this;
            }

            //cancel the download to make things stop
            this.CancelDownload();
            // Needs a parameterless constructor, so the logger is copied in afterwards through the
            // Logger setter, which also updates FileManager.Logger.
            T init = new T();

            //transfer just the internal state
            init.DownloadingElements = this.DownloadingElements;
            init.DownloadLocation = this.DownloadLocation;
            init.Logger = this.Logger;
            init.MapPathInfo = this.MapPathInfo;
            // The manifest list is shared by reference with the old instance, not copied.
            init.m_DownloadManifestElements = this.m_DownloadManifestElements;
            // The bytes the old instance has transferred become the new instance's starting point.
            // TotalToTransfer is copied on the next line so Progress continues from where it was.
            init.m_PreviousProgress = this.TotalTransferred;
            init.Proxy = this.Proxy;
            init.TotalToTransfer = this.TotalToTransfer;

            //**DO NOT POINT TO THE SAME EVENT HANDLER**
            //We simply want to transfer each event handler we currently have to be
            //part of the new instance that will be returned.
            init.DownloadFinished += this.DownloadFinished;
            // Runs only after all state and handlers are copied, so the restarted download sees
            // the full queue and its subscribers.
            init.StartAfterSwitch();

            return init;
        }

        /// <summary>
        /// Begins the download after an instance switch on WM only.
        /// </summary>
        internal abstract void StartAfterSwitch();

        /// <summary>
        /// Invokes the download finished event.  IE done.
        /// </summary>
        protected void OnDownloadFinished(Exception ex = null)
        {
            // Arguments are built only when someone is subscribed.
            if (this.DownloadFinished != null)
            {
                CoreDownloaderCompletedEventArgs args = new CoreDownloaderCompletedEventArgs();
                args.AdditionsFiles = FileManager.AdditionsFiles;
                args.Error = ex;

                // The first element whose SourceUrl contains "manifest.xml" supplies
                // BuildManifestPath. If there is none, the path stays unset.
                var file = m_DownloadManifestElements.FirstOrDefault(x =>
                x.SourceUrl.Contains("manifest.xml"));

                if (file != null)
                {
                    args.BuildManifestPath = file.PathToFile;
                }

                this.DownloadFinished(this, args);
            }
        }

        /// <summary>
        /// Gets a random download host from the ones we have in case the
        /// web services don't point us to one.
        /// </summary>        
        public static string GetRandomDownloadHost()
        {
            Random rnd = new Random();
            // Next has an exclusive upper bound, so every index from 0 to Length − 1 can be
            // picked. A new Random is created on each call.
            return Constants.DownloadHosts[rnd.Next(0, Constants.DownloadHosts.Length)];
        }

        /// <summary>
        /// Gets the base host from the URL.
        /// </summary>        
        internal string StripQueryString(string url)
        {
            Uri uri = new Uri(url);

            if (!string.IsNullOrEmpty(uri.Query))
            {
                return url.Substring(0, url.IndexOf(uri.Query));
            }

            return url;
        }

        /// <summary>
        /// Blocking call that sleeps until an internet connection is available.
        /// </summary>
        internal void WaitForInternetConnection()
        {
            lock (m_Locker)
            {
                //check to see if we have an internet connection, also.
                int logCount = 0;

                // Checks once a second with no time limit. The log line is written after every 60
                // failed checks, so the first message appears about a minute into the wait.
                while (!IsInternetConnectionAvailable())
                {
                    if (logCount == 60)
                    {
                        logCount = 0;
                        Log("No internet connection detected. Waiting...");
                    }

                    Thread.Sleep(1000);
                    logCount++;
                }
            }
        }

        /// <summary>
        /// Logs the specified log if the the log is not empty, assuming 
        /// we have an logging handler attached to us.
        /// </summary>        
        internal void Log(string log, params object[] args)
        {
            // Without a logger, messages are dropped. The args are passed through unformatted.
            if (Logger != null)
            {
                Logger(log, args);
            }
        }

        #endregion
    }
}
