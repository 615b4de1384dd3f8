/*
 * Downloads the map files listed in a manifest through Windows BITS, one BITS job per file, with
 * no more than 10 jobs of its own and fewer than 60 BITS jobs on the machine at once. Elements
 * over that cap wait in a list, and each completion or acknowledged job moves one waiting element
 * into a new job. Completion and error events from BITS come back into Job_Completed and
 * Job_Error, which verify files, retry against other mirror hosts and report the end through
 * OnDownloadFinished. Jobs are found again after a restart by their display name, so
 * ReconnectDownloader can take over transfers left from an earlier run. Progress in KB and the bit
 * rate are built from completed byte counts, in-flight job progress and earlier progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core.DataClasses;
using Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers;
using Microsoft.Net.BITS;
using System.Text.RegularExpressions;

namespace Dorleren.Cartography.MapUpdate.Client.Core {
    /// <summary>
    /// Methods that change m_Jobs, m_WaitingJobs or m_DownloadingElements lock that list's own
    /// object with Monitor, because BITS raises its events on other threads.
    /// </summary>
    public class BitsDownloader : CoreDownloader {
        /// <summary>
        /// BITS jobs this downloader owns and watches. The list is also the lock for any change to
        /// it, and an empty list counts as a finished download.
        /// </summary>
        private readonly List<BackgroundCopyJob> m_Jobs = new List<BackgroundCopyJob>();
        /// <summary>
        /// Manifest elements that could not get a job because CanStartBitsFile was false.
        /// StartWaitingJob takes them from the front.
        /// </summary>
        private List<DownloadManifestElement> m_WaitingJobs = new List<DownloadManifestElement>();
        /// <summary>
        /// Time of the last Rate sample. BeginDownload resets it so the first sample does not span
        /// the idle time before the start.
        /// </summary>
        private DateTime m_Time;
        /// <summary>
        /// Bytes of jobs that reached Job_Completed. Jobs still running add their own progress in
        /// TotalTransferred.
        /// </summary>
        private long m_TotalTransferred;
        /// <summary>
        /// Copy of the machine's BITS job list, taken before each batch of QueueBitsFile calls so
        /// those calls can reuse a job that already writes to the same local path.
        /// </summary>
        private List<BackgroundCopyJob> m_TempBackgroundJobs = new List<BackgroundCopyJob>();

        /// <summary>
        /// TotalTransferred value seen by the last Rate call.
        /// </summary>
        private long m_PreviousTransferred = 0;
        /// <summary>
        /// Every rate sample taken. Rate averages only the newest 10.
        /// </summary>
        private List<double> m_RecentRates = new List<double>();

        public BitsDownloader() {
            // Starting paused keeps Rate from recording samples before BeginDownload.
            IsPaused = true;
        }

        public BitsDownloader(LoggingDelegate logger, long previousProgress = 0) : base(logger, previousProgress) {
            IsPaused = true;
        }

        /// <summary>
        /// True while fewer than 60 BITS jobs exist on the machine and this downloader owns fewer
        /// than 10. The first limit counts jobs of any owner.
        /// </summary>
        private bool CanStartBitsFile {
            get {
                bool lockTaken = false;
                try {
                    // The lock on BackgroundCopyManager.Jobs keeps the count read consistent with
                    // other code that takes the same lock.
                    Monitor.Enter(BackgroundCopyManager.Jobs, ref lockTaken);

                    // Can't use m_TempBackgroundJobs here, because a new job might have been queued since the last sweep.
                    return BackgroundCopyManager.Jobs.Count < 60 && m_Jobs.Count < 10;
                } finally {
                    if (lockTaken) {
                        Monitor.Exit(BackgroundCopyManager.Jobs);
                    }
                }
            }
        }


        /// <summary>
        /// The getter returns a new list of downloading elements followed by waiting ones, so
        /// changing it changes neither internal list.
        /// </summary>
        internal override List<DownloadManifestElement> DownloadingElements {
            get {
                List<DownloadManifestElement> merged = m_DownloadingElements.ToList();
                merged.AddRange(m_WaitingJobs);
                return merged;
            }
            set {
                // The first 10 elements match the 10-job cap in CanStartBitsFile. The rest wait.
                m_DownloadingElements = value.Take(10).ToList();
                m_WaitingJobs = value.Skip(10).ToList();
            }
        }

        public override bool IsDownloadComplete {
            get {
                bool lockTaken = false;
                try {
                    Monitor.Enter(m_Jobs, ref lockTaken);
                    // No jobs at all also counts as complete, so the download is reported finished
                    // once every job has been removed after completion.
                    return !m_Jobs.Any() || m_Jobs.All(x => x.State == BackgroundCopyJobState.Transferred);
                } finally {
                    if (lockTaken) {
                        Monitor.Exit(m_Jobs);
                    }
                }
            }
        }

        public List<Guid> JobIds {
            get {
                List<Guid> jobGuids = null;
                if (m_Jobs != null) {
                    bool lockTaken = false;
                    try {
                        Monitor.Enter(m_Jobs, ref lockTaken);
                        // Snapshot of the job IDs, taken under the lock.
                        jobGuids = m_Jobs.Select(x => x.ID).ToList();
                    } finally {
                        if (lockTaken) {
                            Monitor.Exit(m_Jobs);
                        }
                    }
                }
                return jobGuids;
            }
        }

        /// <summary>
        /// Each read records a sample and moves the baseline, so the time between reads sets the
        /// sample window. TotalTransferred is in KB, so the result is kilobits per second. Example:
        /// a total going from 1000 to 1500 over 2 s gives (500 × 8) / 2 = 2000. While paused, or
        /// when nothing new has arrived, no sample is added, but the baseline still moves.
        /// </summary>
        public override double Rate {
            get {
                long tot = TotalTransferred;
                DateTime now = DateTime.Now;
                TimeSpan delta = now - m_Time;
    
                if (!IsPaused && delta.TotalSeconds > 0 && tot != m_PreviousTransferred) {
                    m_RecentRates.Add((tot - m_PreviousTransferred) * 8 / delta.TotalSeconds);
                }

                m_PreviousTransferred = tot;
                m_Time = now;

                if (!m_RecentRates.Any()) {
                    return 0;
                }

                // Average of the 10 newest samples, or of fewer if fewer exist.
                return m_RecentRates.Reverse<double>().Take(10).Average();
            }
        }

        public override long TotalTransferred {
            get {
                long tot = 0;
                bool lockTaken = false;
                try {
                    Monitor.Enter(m_Jobs, ref lockTaken);
                    // In-flight bytes of the jobs still in m_Jobs. Job_Completed moves a job's
                    // bytes into m_TotalTransferred and then drops the job, so its bytes stay
                    // counted.
                    tot = m_Jobs.Sum(x => (long) x.Progress.BytesTransferred);
                } finally {
                    if (lockTaken) {
                        Monitor.Exit(m_Jobs);
                    }
                }
                // Example: 2048 completed bytes plus 1024 in flight gives 3 KB, plus the earlier
                // progress in m_PreviousProgress.
                return ((m_TotalTransferred + tot) / 1024) + m_PreviousProgress;
            }
        }

        public override int GetBadDownloadCount() {
            var badDownloads = new List<DownloadManifestElement>();
            foreach (var element in m_DownloadManifestElements) {
                DownloadManifestElement downloadManifestElement = element;
                // Checks every manifest element, so files already fine are counted again on each
                // call but not requeued.
                if (!FileManager.IsFileOk(downloadManifestElement.PathToFile)) {
                    badDownloads.Add(downloadManifestElement);
                }
            }

            // Fresh snapshot so QueueBitsFile can take over an existing job for the same path
            // instead of creating a second one.
            m_TempBackgroundJobs = BackgroundCopyManager.Jobs.ToList();

            foreach (var element in badDownloads) {
                Log("{0} ended without error but does not have a correct local copy. Requeuing for download.", element.PathToFile);
                if (CanStartBitsFile) {
                    // BITS creates jobs suspended, so a job queued here does not transfer until
                    // something resumes it.
                    QueueBitsFile(element.SourceUrl, element.PathToFile);
                } else {
                    m_WaitingJobs.Add(element);
                }
            }

            return badDownloads.Count;
        }

        /// <summary>
        /// Resumes every owned job. Waiting elements start only later, as StartWaitingJob frees
        /// slots.
        /// </summary>
        public override void BeginDownload() {
            m_Time = DateTime.Now;
            m_IsCanceled = false;
            IsPaused = false;
            bool lockTaken = false;
            try {
                Monitor.Enter(m_Jobs, ref lockTaken);
                foreach (BackgroundCopyJob job in m_Jobs) {
                    StartJob(job);
                }
            } finally {
                if (lockTaken) {
                    Monitor.Exit(m_Jobs);
                }
            }
        }

        public override void CancelDownload() {
            // Set first so that Job_Completed, StartWaitingJob and a running QueueFilesForDownload
            // loop stop acting on jobs being cancelled.
            m_IsCanceled = true;
            FileManager.AdditionsFiles.Clear();
            m_DownloadManifestElements.Clear();

            bool lockTaken = false;
            try {
                Monitor.Enter(m_Jobs, ref lockTaken);
                foreach (BackgroundCopyJob fileByFileJob in m_Jobs) {
                    try {
                        // Errors are swallowed per job so that one job in a bad state does not
                        // leave the others running.
                        fileByFileJob.Cancel();
                    } catch {}
                }
                m_Jobs.Clear();
            } finally {
                if (lockTaken) {
                    Monitor.Exit(m_Jobs);
                }
            }
        }

        /// <summary>
        /// Cancels every BITS job on the machine with the display name QueueBitsFile gives its
        /// jobs, including this downloader's own jobs. Calling it after queueing would cancel the
        /// current download.
        /// </summary>
        public void CleanUpOldJobs() {
            try {
                var jobsToCancel =
                    BackgroundCopyManager.Jobs.Where(x => x.DisplayName.Equals("Dorleren Download")).ToList();
                foreach (BackgroundCopyJob job in jobsToCancel) {
                    try {
                        job.Cancel();
                    } catch {}
                }
            } catch (Exception ex) {
                Log("Error cleaning up old jobs");
                Log(ex.Message);
                Log(ex.StackTrace);
            }
        }

        public override void Dispose() {}

        /// <summary>
        /// Suspends each owned job. IsPaused is set afterwards and stops Rate from sampling.
        /// </summary>
        public override void PauseDownload() {
            bool lockTaken = false;
            try {
                Monitor.Enter(m_Jobs, ref lockTaken);
                m_Jobs.ForEach(x => x.Suspend());
            } finally {
                if (lockTaken) {
                    Monitor.Exit(m_Jobs);
                }
            }
            IsPaused = true;
        }

        /// <summary>
        /// Rebuilds the manifest and takes over BITS jobs from an earlier run. Files already
        /// correct count as done. The rest are queued, where QueueBitsFile adopts a matching old
        /// job instead of creating a new one. Each old job is then settled by its state.
        /// </summary>
        public void ReconnectDownloader(GetMapRegionInfo region, string computerManifestUrl, List<Guid> jobIds, bool isForceMd5) {
            FileManager.AddFilesToList(region, computerManifestUrl, DownloadLocation, MapPathInfo, null);
            FileManager.CheckFiles(m_DownloadManifestElements, isForceMd5);

            // Progress is rebuilt from scratch: the sizes of verified files plus the files of
            // finished old jobs, divided by 1024.
            m_PreviousProgress = 0;

            var okFiles = m_DownloadManifestElements.ToList().Where(x => FileManager.IsFileOk(x.PathToFile)).ToList();
            foreach (var file in okFiles) {
                m_PreviousProgress += file.Size;
                TotalToTransfer += file.Size;
            }

            // Taken before QueueFilesForDownload, so it lists only jobs that existed before this
            // call.
            var jobs = BackgroundCopyManager.Jobs.Where(x => x.DisplayName.Equals("Dorleren Download")).ToList();

            QueueFilesForDownload(m_DownloadManifestElements.Except(okFiles).ToList());

            if (jobs.Any()) {
                foreach (BackgroundCopyJob job in jobs) {
                    try {
                        // Pick up where we left off
                        if (job.State == BackgroundCopyJobState.Acknowledged) {
                            // An acknowledged job has already been completed, so its file size in
                            // KB counts as done and the job leaves m_Jobs, freeing a slot for a
                            // waiting element.
                            var localTransferredNow = job.Files.Sum(x => x.Length/1024);
                            m_PreviousProgress += localTransferredNow;
                            TotalToTransfer += localTransferredNow;

                            bool lockTaken1 = false;
                            try {
                                Monitor.Enter(m_Jobs, ref lockTaken1);
                                m_Jobs.Remove(job);
                            } finally {
                                if (lockTaken1) {
                                    Monitor.Exit(m_Jobs);
                                }
                            }

                            Log("Gathered acknowledged file: " + job.Description);
                            StartWaitingJob();
                            continue;
                        }

                        // Get this job completed
                        if (job.State == BackgroundCopyJobState.Transferred) {
                            var localTransferredNow = job.Files.Sum(x => x.Length/1024);
                            m_PreviousProgress += localTransferredNow;
                            TotalToTransfer += localTransferredNow;

                            // Complete() tells BITS to move the transferred file to its local
                            // path. The job is then dropped like an acknowledged one.
                            job.Complete();

                            bool lockTaken1 = false;
                            try {
                                Monitor.Enter(m_Jobs, ref lockTaken1);
                                m_Jobs.Remove(job);
                            } finally {
                                if (lockTaken1) {
                                    Monitor.Exit(m_Jobs);
                                }
                            }

                            Log("Gathered completed file: " + job.Description);
                            StartWaitingJob();
                            continue;
                        }

                        // Add the job back to the queue

                        Log("Adding job back to queue: " + job.Description);

                        // Adopted jobs get no handlers in QueueBitsFile, so the handlers are
                        // attached here for jobs still transferring.
                        job.Completed += Job_Completed;
                        job.Error += Job_Error;

                        bool lockTaken = false;
                        try {
                            Monitor.Enter(m_Jobs, ref lockTaken);
                            if (!m_Jobs.Contains(job)) {
                                m_Jobs.Add(job);
                            }
                        } finally {
                            if (lockTaken) {
                                Monitor.Exit(m_Jobs);
                            }
                        }
                    } catch (Exception ex) {
                        Log("Error reconnecting downloader: {0}", ex.Message);
                        Log(ex.StackTrace);
                    }
                }

                // Runs only when old jobs existed. If all of them were finished and nothing new
                // was queued, the download is reported done.
                if (!m_Jobs.Any()) {
                    Log("Download complete.");
                    OnDownloadFinished(null);
                }
            }
        }

        /// <summary>
        /// Resumes each owned job, the same way BeginDownload does, but it keeps the Rate baseline
        /// and the cancel flag as they are.
        /// </summary>
        public override void ResumeDownload() {
            bool lockTaken = false;
            try {
                Monitor.Enter(m_Jobs, ref lockTaken);
                foreach (BackgroundCopyJob job in m_Jobs) {
                    job.Resume();
                }
            } finally {
                if (lockTaken) {
                    Monitor.Exit(m_Jobs);
                }
            }
            IsPaused = false;
        }

        internal override void QueueFilesForDownload(List<DownloadManifestElement> elements) {
            if (elements == null) {
                throw new ArgumentNullException("elements");
            }

            // One snapshot serves the whole batch, so jobs created in this loop are not found as
            // existing ones.
            m_TempBackgroundJobs = BackgroundCopyManager.Jobs.ToList();

            foreach (DownloadManifestElement e in elements.ToList()) {
                if (m_IsCanceled) {
                    Log("Download cancelled while files were being queued.");
                    return;
                }

                // Elements over the cap go to m_WaitingJobs. TotalToTransfer still grows for every
                // element, so the total covers waiting files too.
                if (CanStartBitsFile) {
                    string filePath = Utilities.GetLocalFilePath(e.BasePath, e.RelativeDLPath, Path.GetFileName(e.SourceUrl));
                    // The job is only created here. Transfers begin when BeginDownload or
                    // ResumeDownload resumes it.
                    QueueBitsFile(e.SourceUrl, filePath);
                    m_DownloadingElements.Add(e);
                } else {
                    m_WaitingJobs.Add(e);
                }
                TotalToTransfer += e.Size;
            }

            // With an empty list, or when every element had to wait or failed to queue, the
            // download is reported finished at once.
            if (!m_Jobs.Any()) {
                OnDownloadFinished(null);
            }
        }

        /// <summary>
        /// Queues a job again for each element marked as downloading, which adopts a matching
        /// existing job where one is found, and moves elements over the cap back to waiting.
        /// </summary>
        internal override void StartAfterSwitch() {
            m_TempBackgroundJobs = BackgroundCopyManager.Jobs.ToList();

            foreach (var element in m_DownloadingElements.ToList()) {
                if (CanStartBitsFile) {
                    QueueBitsFile(element.SourceUrl, element.PathToFile);
                } else {
                    m_DownloadingElements.Remove(element);
                    m_WaitingJobs.Add(element);
                }
            }

            if (!m_Jobs.Any()) {
                OnDownloadFinished(null);
            }
        }

        private void Job_Completed(object sender,BackgroundCopyJobEventArgs e) {
            if (m_IsCanceled) {
                return;
            }

            try {
                // Adds the raw byte length of the job's files before the job leaves m_Jobs, so
                // TotalTransferred does not drop.
                m_TotalTransferred += e.Job.Files.Sum(x => x.Length);
                e.Job.Complete();
                var manifestElement = new DownloadManifestElement();

                foreach (BackgroundCopyFileInfo fi in e.Job.Files) {
                    // Jobs created by QueueBitsFile hold one file, so the element found is the one
                    // removed below.
                    manifestElement = m_DownloadManifestElements.FirstOrDefault(x => x.PathToFile.Equals(fi.LocalFilePath));
                    if (manifestElement == null) {
                        Log(
                            "This should never happen (Element not found in the donwload manifest elements list in the job completed handler for file {0})",
                            fi.LocalFilePath);
                    }

                    // Verifies the committed file against the manifest size and MD5. A bad file is
                    // only logged here. GetBadDownloadCount finds and requeues it later.
                    FileManager.CheckFile(manifestElement.PathToFile, manifestElement.Size, manifestElement.MD5, false);
                    if (!FileManager.IsFileOk(manifestElement.PathToFile)) {
                        Log("File {0} ended with error(s): {1}", fi.LocalFilePath, e.Job.LastError);
                    }
                }

                bool lockTaken = false;
                try {
                    Monitor.Enter(m_DownloadingElements, ref lockTaken);
                    m_DownloadingElements.Remove(manifestElement);
                } finally {
                    if (lockTaken) {
                        Monitor.Exit(m_DownloadingElements);
                    }
                }

                bool lockTaken2 = false;
                try {
                    Monitor.Enter(m_Jobs, ref lockTaken2);
                    m_Jobs.Remove(e.Job);
                } finally {
                    if (lockTaken2) {
                        Monitor.Exit(m_Jobs);
                    }
                }

                // The freed slot goes to one waiting element.
                StartWaitingJob();
            } catch (Exception ex) {
                Log("Exception in download finished: {0}", ex.Message);
                OnDownloadFinished(ex);
            } finally {
                // Runs after an exception too, so OnDownloadFinished can be raised twice: once
                // with the exception and once with null.
                if (IsDownloadComplete && !m_IsCanceled) {
                    OnDownloadFinished(null);
                }
            }
        }

        /// <summary>
        /// Retries a failed file on other mirror hosts. Attempts are counted per local path. The
        /// first error adds the path with 0 and rewrites the host to the unnumbered mirror. Later
        /// errors rewrite it to the numbered mirror that matches the count. Trace: errors 1–4 raise
        /// the count to 1–4 and requeue the file, and the 5th error raises it to 5, which sets
        /// IsDownloadError.
        /// </summary>
        private void Job_Error(object sender, ErrorEventArgs e) {
            var job = sender as BackgroundCopyJob;
            Log("File {0} ended with error(s):\n\t\t{1}", job.Files.First().LocalFilePath, e.GetException());
            if (!File.Exists(job.Files.First().LocalFilePath)) {
                Log("File does not exist ({0})", job.Files.First().LocalFilePath);
            }

            if (job.Files.First().RemoteFilePath == null) {
                Log("\tResource location is empty. Cannot requeue.");
                IsDownloadError = true;
            } else {
                string filePath = job.Files.First().RemoteFilePath;

                if (!m_FilesToDownloadAttempts.Keys.Contains(job.Files.First().LocalFilePath)) {
                    string newServerName = "mirror.maps.example"; 
                    filePath = Regex.Replace(filePath, @"mirror[0-9]{0,2}.maps.example", newServerName);
                    m_FilesToDownloadAttempts.Add(job.Files.First().LocalFilePath, 0);
                }

                else if (m_FilesToDownloadAttempts[job.Files.First().LocalFilePath] < 6) {
                    string newServerName = string.Format("mirror{0}.maps.example", m_FilesToDownloadAttempts[job.Files.First().LocalFilePath]);
                    filePath = Regex.Replace(filePath, @"mirror[0-9]{0,2}.maps.example", newServerName);
                }

                m_FilesToDownloadAttempts[job.Files.First().LocalFilePath]++;

                if (m_FilesToDownloadAttempts[job.Files.First().LocalFilePath] >= 5) { 
                    IsDownloadError = true;
                }

                else {
                    try {
                        // A partial file is deleted before the retry. Clearing its attributes
                        // first lets File.Delete remove a read-only file.
                        if (File.Exists(job.Files.First().LocalFilePath)) {
                            Log("\tDownloaded {0} bytes", new FileInfo(job.Files.First().LocalFilePath).Length);

                            File.SetAttributes(job.Files.First().LocalFilePath, FileAttributes.Normal);
                            File.Delete(job.Files.First().LocalFilePath);
                        }
                    } catch {
                        Log("\tCould not delete local file " + job.Files.First().LocalFilePath);
                    }

                    if (job.Files.First().RemoteFilePath != null && !string.IsNullOrEmpty(filePath)) {
                        Log("\tRequeueing " + job.Files.First().LocalFilePath);
                        Log("\tDownloading from: " + StripQueryString(filePath));

                        // The path is kept before the job is cancelled and disposed, and the job
                        // leaves m_Jobs so the new job takes its slot.
                        string localFilePath = job.Files.First().LocalFilePath;
                        m_Jobs.Remove(job);

                        job.Cancel();
                        job.Dispose();

                        m_TempBackgroundJobs = BackgroundCopyManager.Jobs.ToList();

                        // The replacement job is built from the element's SourceUrl. filePath
                        // feeds only the log line and the empty check above.
                        DownloadManifestElement element =
                            m_DownloadingElements.FirstOrDefault(x => x.PathToFile.Equals(localFilePath)) ??
                            m_DownloadManifestElements.FirstOrDefault(x => x.PathToFile.Equals(localFilePath));

                        BackgroundCopyJob newJob = QueueBitsFile(element.SourceUrl, localFilePath);
                        // A retry made while paused stays suspended until ResumeDownload.
                        if (newJob != null && !IsPaused) {
                            StartJob(newJob);
                        }
                    } else {
                        Log("Could not requeue " + job.Files.First().LocalFilePath);
                    }
                }
            }

            if (IsDownloadError) {
                PauseDownload();
                string errMessage = "Error downloading ";
                // Names the first path that has reached 5 attempts in the error message.
                var errFile = m_FilesToDownloadAttempts.FirstOrDefault(x => x.Value >= 5);
                string ex = errMessage + errFile.Key;
                OnDownloadFinished(new DownloadException(ex, e.GetException()));
            }
        }

        /// <summary>
        /// Returns the job for a file: an existing job from m_TempBackgroundJobs that writes to the
        /// same local path, or a new one. Either way the job is in m_Jobs. It returns null after
        /// logging any exception, and callers check for null.
        /// </summary>
        private BackgroundCopyJob QueueBitsFile(string sourceUrl, string localFilePath) {
            try {
                if (!Directory.Exists(localFilePath)) {
                    Directory.CreateDirectory(Path.GetDirectoryName(localFilePath));
                }

                BackgroundCopyJob existingJob =
                    m_TempBackgroundJobs.FirstOrDefault(
                        x => x.Files != null && x.Files.Any() && x.Files.First().LocalFilePath.Equals(localFilePath));
                if (existingJob != null) {
                    if (!m_Jobs.Contains(existingJob)) {
                        bool lockTaken = false;
                        try {
                            Monitor.Enter(m_Jobs, ref lockTaken);
                            m_Jobs.Add(existingJob);
                        } finally {
                            if (lockTaken) {
                                Monitor.Exit(m_Jobs);
                            }
                        }
                    }
                    return existingJob;
                }

                // Callers may use Path.GetFileName(localFilePath), the job's description, in log
                // lines. CleanUpOldJobs and ReconnectDownloader find jobs by this display name.
                var bitsFile = BackgroundCopyManager.CreateJob("Dorleren Download", Path.GetFileName(localFilePath));

                bitsFile.Error += Job_Error;
                bitsFile.Completed += Job_Completed;

                // A custom proxy with credentials is set only when the settings do not ask for the
                // system proxy.
                if (Proxy != null && !Proxy.UseSystemSettings) {
                    var webProxy = new WebProxy();
                    webProxy.Credentials = new NetworkCredential(Proxy.Username, Proxy.Password);
                    var uriBuilder = new UriBuilder(Proxy.Url) {Port = Proxy.Port};
                    webProxy.Address = uriBuilder.Uri;
                    bitsFile.Proxy = webProxy;
                }

                // The remote address carries a token from GetUrlWithToken.
                bitsFile.Files.Add(GetUrlWithToken(sourceUrl, true), localFilePath);

                bool lockTaken2 = false;
                try {
                    Monitor.Enter(m_Jobs, ref lockTaken2);
                    m_Jobs.Add(bitsFile);
                } finally {
                    if (lockTaken2) {
                        Monitor.Exit(m_Jobs);
                    }
                }

                return bitsFile;
            } catch (Exception ex) {
                Log("Error queueing job: " + ex.Message);
                Log(ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Starts at most one waiting element per call, matching the one slot freed by each
        /// completion or acknowledged job.
        /// </summary>
        private void StartWaitingJob() {
            if (m_IsCanceled) {
                return;
            }

            bool lockTaken = false;
            try {
                Monitor.Enter(m_WaitingJobs, ref lockTaken);
                if (m_WaitingJobs.Any() && CanStartBitsFile) {
                    DownloadManifestElement element = m_WaitingJobs.FirstOrDefault();
                    BackgroundCopyJob newJob = QueueBitsFile(element.SourceUrl, element.PathToFile);

                    // The element leaves the waiting list even if QueueBitsFile returned null.
                    m_WaitingJobs.Remove(element);

                    if (newJob != null) {
                        StartJob(newJob);
                    }

                    bool lockTaken2 = false;
                    try {
                        Monitor.Enter(m_DownloadingElements, ref lockTaken2);
                        m_DownloadingElements.Add(element);
                    } finally {
                        if (lockTaken2) {
                            Monitor.Exit(m_DownloadingElements);
                        }
                    }
                }
            } finally {
                if (lockTaken) {
                    Monitor.Exit(m_WaitingJobs);
                }
            }
        }

        /// <summary>
        /// Resumes the job so BITS starts transferring. Failures are logged, not thrown, so loops
        /// over many jobs continue.
        /// </summary>
        private void StartJob(BackgroundCopyJob job) {
            try {
                Log("Starting job {0}", job.Description);
                job.Resume();
            } catch (Exception ex) {
                Log("Error starting job {0}: {1}", job.Description, ex.Message);
                Log(ex.StackTrace);
            }
        }
    }
}
