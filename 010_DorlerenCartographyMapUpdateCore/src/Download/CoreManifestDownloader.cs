/*
 * Validates and downloads the files of a manifest one step at a time, with each step queued on the
 * thread pool. StartValidating checks each file whose validity is still unknown, then raises
 * ValidationCompleted. StartDownloading repeatedly picks a file that is neither valid nor active,
 * assigns it a host and hands it to the subclass through StartFileDownload. The subclass reports
 * back through OnFileDownloadComplete, which requeues failed files at the end of the list. A
 * one-shot timer, re-armed every second, samples bytes transferred for speed and progress events,
 * and connectivity changes resume both the loop and the timer. Shared state is guarded by
 * m_stateLock, and all three events are raised on thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.Build;
using Dorleren.Cartography.MapUpdate.CoreService.EventReporting;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Collections;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreService.Download
{
	abstract class CoreManifestDownloader
	{
		const int ProgressTickMilliseconds = 1000;

		internal string UpdateKey { get; set; }
		internal string ContentKey { get; set; }
		internal CoreProxySettingsDto ProxySettings { get { return CoreDownloadManager.Instance.ProxySettings; } }
		internal long TotalKB { get { return m_manifest.GetTotalExpectedKB (); } }
		internal long ValidKB { get { return m_manifest.GetTotalValidKB (); } }
		/// <summary>
		/// Active bytes are integer-divided, so partial kilobytes are dropped: 1536 active bytes
		/// add 1 KB.
		/// </summary>
		internal long TransferredKB { get { return ValidKB + GetActiveBytesTransferred () / 1024; } }

		internal double Progress {
			// Returns 0 when TotalKB is zero to avoid dividing by zero; for example, 1000 total,
			// 400 valid and 102400 active bytes (100 KB) gives 0.5.
			get { return TotalKB == 0 ? 0 : (ValidKB + (GetActiveBytesTransferred () / 1024d)) / TotalKB; }
		}

		protected double SpeedKB {
			get {
				double speedKb;

				// The lock is needed because the timer callback adds samples to the same buffer.
				lock (m_stateLock) {
					speedKb = m_speedBuffer.Average;
				}

				return speedKb;
			}
		}

		internal event ManifestDownloaderValidatedEventHandler ValidationCompleted;

		protected void OnValidationCompleted ()
		{
			{
				// Copying the handler to a local keeps a concurrent unsubscribe from nulling it
				// between the check and the call, and queueing it keeps subscriber code off the
				// caller's thread and lock.
				var handler = ValidationCompleted;
				if (handler != null)
					ThreadPool.QueueUserWorkItem (state => {
						handler ();
					});
			};
		}

		internal event ManifestDownloaderProgressEventHandler DownloadProgress;

		protected void OnDownloadProgress (
			long totalKB, long validKB, long transferredKB, double progress, double speedKB, bool hasConnection)
		{
			{
				var handler = DownloadProgress;
				if (handler != null)
					ThreadPool.QueueUserWorkItem (state => {
						handler (totalKB, validKB, transferredKB, progress, speedKB, hasConnection);
					});
			};
		}

		internal event ManifestDownloaderCompletedEventHandler DownloadCompleted;

		protected void OnDownloadCompleted (long totalKB, long validKB, long transferredKB, Exception error = null)
		{
			{
				var handler = DownloadCompleted;
				if (handler != null)
					ThreadPool.QueueUserWorkItem (state => {
						handler (totalKB, validKB, transferredKB, error);
					});
			};
		}

		protected abstract CoreDownloadMode DownloadMode { get; }
		protected abstract bool ShouldCollectAnalytics { get; }
		protected abstract bool CanStartFileDownload ();
		protected abstract Dictionary<CoreFile, long> GetActiveFilesWithBytesTransferred ();

		/// <summary>
		/// Guards every field below as well as the manifest list; it is protected so subclasses can
		/// take the same lock.
		/// </summary>
		protected Object m_stateLock = new Object ();
		protected Random m_random;
		protected CoreManifest m_manifest;
		/// <summary>
		/// Added to active bytes in GetTotalBytesTransferred and reset to zero whenever a finished
		/// file fails validation.
		/// </summary>
		protected long m_bytesCompleted;
		protected List<CoreFile> m_activeFiles;
		protected bool m_isStopped;
		private Timer m_progressTimer;
		private long m_previousBytesTransferred;
		private DateTime m_previousTickTime;
		private SampleBuffer m_speedBuffer;
		/// <summary>
		/// These two flags ensure at most one queued attempt of each kind is pending at a time.
		/// </summary>
		private bool m_willTryStartNextValidation;
		private bool m_willTryStartNextFile;

		internal CoreManifestDownloader (CoreManifest manifest)
		{
			m_random = new Random ();
			m_manifest = manifest;
			m_activeFiles = new List<CoreFile> ();
			m_isStopped = false;

			m_previousBytesTransferred = 0;
			// With MaxValue, the first tick sees a hugely negative interval, so the first speed
			// sample comes out near zero.
			m_previousTickTime = DateTime.MaxValue;
			m_speedBuffer = new SampleBuffer ();
			// Created stopped and only ever armed for a single tick; ProgressTimer_Elapsed re-arms
			// it.
			m_progressTimer = new Timer (ProgressTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);

			m_willTryStartNextValidation = false;
			m_willTryStartNextFile = false;
		}

		internal virtual void StartValidating ()
		{
			lock (m_stateLock) {
				using (new GLogScope ())
				{
					m_isStopped = false;
					// Validation neither starts the progress timer nor listens for connectivity
					// changes.
					PostTryStartNextValidation ();
				}
			}
		}

		internal virtual void StartDownloading ()
		{
			lock (m_stateLock) {
				using (new GLogScope ())
				{
					m_isStopped = false;
					// Restarting forgets earlier active files, so every non-valid file becomes a
					// candidate again.
					m_activeFiles.Clear ();
					m_progressTimer.Change (ProgressTickMilliseconds, Timeout.Infinite);
					PostTryStartNextFile ();
					// The subscription is removed again in StopAll.
					GInternet.IsConnectedChanged += GInternet_IsConnectedChanged;
				}
			}
		}

		internal virtual void StopAll ()
		{
			lock (m_stateLock) {
				using (new GLogScope ())
				{
					m_isStopped = true;
					m_activeFiles.Clear ();
					// A tick that is already running returns early once it sees m_isStopped.
					m_progressTimer.Change (Timeout.Infinite, Timeout.Infinite);
					GInternet.IsConnectedChanged -= GInternet_IsConnectedChanged;
				}
			}
		}

		protected long GetActiveBytesTransferred ()
		{
			long bytes;

			lock (m_stateLock) {
				// The subclass supplies the per-file byte counts, and they are summed under the
				// lock.
				bytes = GetActiveFilesWithBytesTransferred ().Values.Sum ();
			}

			return bytes;
		}

		protected long GetTotalBytesTransferred ()
		{
			long totalBytes;

			lock (m_stateLock) {
				totalBytes = m_bytesCompleted + GetActiveBytesTransferred ();
			}

			return totalBytes;
		}

		protected virtual void StartFileDownload (CoreFile file)
		{
			if (ShouldCollectAnalytics)
				CoreAnalyticRecorder.Instance.RecordFileDownloadStarting (UpdateKey, DownloadMode, file);
		}

		protected void OnFileDownloadComplete (string localPath, long transferredKB, Exception error = null)
		{
			lock (m_stateLock) {
				using (var scope = new GLogScope (GLogLevel.Info))
				{
					// Files are matched by full local path. An unknown path logs and returns
					// without posting another attempt.
					var file = m_activeFiles.FirstOrDefault (x => x.LocalFullPath == localPath);

					if (file == null) {
						GLog.Error ("File is not in active downloads list: {0}", localPath);
						return;
					}

					m_activeFiles.Remove (file);

					// The code passes true whenever it needs a definitive check before acting;
					// false is used only to filter candidates.
					var validity = file.GetValidity (true);

					if (validity == FileValidity.Valid) {

						scope.Log ("Downloaded file is verified: {0}", file.LocalFileName);

						if (ShouldCollectAnalytics)
							CoreAnalyticRecorder.Instance.RecordFileDownloadStopped (UpdateKey, file, DownloadMode, CoreResult.Success, transferredKB);

					} else {

						// Any failed file discards the completed byte count.
						m_bytesCompleted = 0;

						if (error != null) {
							GLog.Error ("Encountered an error while downloading file. Requeueing. {0}", file.LocalFileName);

							file.Error = new CoreException (error);

							var webException = error as WebException;

							if (webException != null && webException.Response != null) {
								GLog.Error ("WebException.Response:");
								GLog.Error ("    ResponseUri = {0}", webException.Response.ResponseUri);
								GLog.Error ("    ContentType = {0}", webException.Response.ContentType);
								GLog.Error ("    ContentLength = {0}", webException.Response.ContentLength);
							}

							if (ShouldCollectAnalytics)
								CoreAnalyticRecorder.Instance.RecordFileDownloadStopped (
									UpdateKey, file, DownloadMode, CoreResult.Failure, transferredKB, new CoreException (error));
						} else {
							GLog.Warning ("Downloaded file is invalid. Requeueing. {0}", file.LocalFileName);
							if (ShouldCollectAnalytics)
								CoreAnalyticRecorder.Instance.RecordFileDownloadStopped (
									UpdateKey, file, DownloadMode, CoreResult.Failure, transferredKB, new CoreException ("InvalidFileSignatureException"));
						}

						// A host is marked failed only while online, so failures while offline do
						// not use up hosts; UpdateHostForFile skips failed hosts.
						if (GInternet.IsConnected && file.CurrentHost != null)
							file.CurrentHost.HasFailed = true;

						//move the file to the end of the line
						m_manifest.AllFiles.Remove (file);
						// TryStartNextFile takes the first non-valid entry, so moving the failed
						// file to the end lets other files go first.
						m_manifest.AllFiles.Add (file);
					}

					// The next attempt is posted on both success and failure.
					PostTryStartNextFile ();
				}
			}
		}

		protected void PostTryStartNextFile ()
		{
			GLog.Debug ("Posting PostTryStartNextFile().");

			lock (m_stateLock) {
				// Coalesces requests. The flag is cleared before TryStartNextFile runs, so posts
				// made during that run can queue another attempt.
				if (m_willTryStartNextFile)
					return;

				m_willTryStartNextFile = true;
			}

			ThreadPool.QueueUserWorkItem (state => {
				lock (m_stateLock)
					m_willTryStartNextFile = false;
				TryStartNextFile ();
			});
		}

		void PostTryStartNextValidation ()
		{
			lock (m_stateLock) {
				if (m_willTryStartNextValidation)
					return;

				m_willTryStartNextValidation = true;
			}

			ThreadPool.QueueUserWorkItem (state => {
				lock (m_stateLock)
					m_willTryStartNextValidation = false;
				TryStartNextValidation ();
			});
		}

		void TryStartNextValidation ()
		{
			lock (m_stateLock) {
				if (m_isStopped)
				{ using (var scope = new GLogScope (GLogLevel.Debug)) scope.Log ("Downloader has been stopped. Aborting."); return; }

				// Each queued step checks one file and re-posts itself; the chain ends when no
				// file's validity is Unknown.
				var file = m_manifest.AllFiles.FirstOrDefault (x => x.GetValidity (false) == FileValidity.Unknown);
				if (file == null)
				{
					OnValidationCompleted ();
					return;
				}

				// The index is zero-based, so the first of ten files logs as 0/10.
				int index = m_manifest.AllFiles.IndexOf (file);
				int count = m_manifest.AllFiles.Count;
				GLog.Debug ("Validating file ({0}/{1}): {2}", index, count, file.LocalFileName);

				if (file.GetValidity (true) == FileValidity.Valid) {
					if (ShouldCollectAnalytics)
						CoreAnalyticRecorder.Instance.RecordFileAlreadyValid (UpdateKey, file);
				} else if (file.Type == CoreFileType.ManifestContent) {
					// A content file that fails its check marks ContentKey dirty in the build
					// manager.
					CoreBuildManager.Instance.SetDirty (ContentKey);
				}

				PostTryStartNextValidation ();
			}
		}

		void TryStartNextFile ()
		{
			lock (m_stateLock) {
				using (var scope = new GLogScope (GLogLevel.Debug))
				{
					if (m_isStopped)
					{ scope.Log ("Downloader has been stopped. Aborting."); return; }

					if (!GInternet.IsConnected)
					{
						scope.Log ("Internet connection not detected.");
						scope.Log ("The next file will be downloaded when the internet becomes available.");
						return;
					}

					if (!CanStartFileDownload ())
						return;


					// Except is evaluated lazily, so both searches below see the current lists.
					var allFilesEnumerable = m_manifest.AllFiles.Except (m_activeFiles);

					var file = allFilesEnumerable.FirstOrDefault (x => x.GetValidity (false) != FileValidity.Valid);

					if (file != null) {

						// A file that passed the forced check is only recorded and skipped, and
						// the loop continues with another post.
						if (file.GetValidity (true) == FileValidity.Valid) {
							scope.Log ("Found a valid file: {0}", file.LocalFileName);

							if (ShouldCollectAnalytics)
								CoreAnalyticRecorder.Instance.RecordFileAlreadyValid (UpdateKey, file);

							PostTryStartNextFile ();
							return;
						}

					} else {

						scope.Log ("Download may be complete. Revalidating files to be sure.");

						// When the cheap pass finds nothing, every remaining file is checked again
						// with the forced check before completion is declared.
						file = allFilesEnumerable.FirstOrDefault (x => x.GetValidity (true) != FileValidity.Valid);

						if (file == null) {
							// Completion waits for active downloads. Each download's
							// OnFileDownloadComplete posts again, so a later pass finishes the
							// job.
							if (!m_activeFiles.Any ()) {
								scope.Log ("All files downloaded successfully.");
								StopAll ();
								OnDownloadCompleted (TotalKB, ValidKB, TransferredKB);
							} else {
								scope.Log ("No more queued files to download.");
								scope.Log ("Waiting for active files to finish downloading:");
								scope.Log ("    {0}", m_activeFiles.StringJoin (x => x.LocalFileName));
							}

							return;
						}
					}

					// One file is started per pass and the pass re-posts, so starts continue until
					// CanStartFileDownload refuses or no candidates remain.
					if (UpdateHostForFile (file)) {
						scope.Log ("Downloading file: [{0}] to [{1}]", file.RemoteFileName, file.LocalFullPath);

						m_activeFiles.Add (file);
						StartFileDownload (file);

						// If no host is found, UpdateHostForFile has already stopped the download,
						// so nothing is posted.
						PostTryStartNextFile ();
					}
				}
			}
		}

		bool UpdateHostForFile (CoreFile file)
		{
			using (var scope = new GLogScope (GLogLevel.Info))
			{
				CoreHostType ignoredType;

				switch (DownloadMode) {
				// Remote mode skips Local hosts, and every other mode skips Remote hosts.
				case CoreDownloadMode.Remote: ignoredType = CoreHostType.Local; break;
				default: ignoredType = CoreHostType.Remote; break;
				}

				// Hosts are preferred in enum order of their type, and the first that has not
				// failed is taken.
				var host = file.AvailableHosts
					.Where (x => x.Type != ignoredType)
					.OrderBy (x => x.Type)
					.FirstOrDefault (x => !x.HasFailed);

				// Running out of hosts stops the whole download and reports an error whose inner
				// exception is the file's last error.
				if (host == null) {
					var message = string.Format ("File {0} has no available unfailed hosts.", file.LocalFileName);
					var exception = new Exception (message, file.Error);

					GLog.Error ("Aborting download.");
					GLog.Error (exception);

					StopAll ();
					OnDownloadCompleted (TotalKB, ValidKB, TransferredKB, exception);
					return false;
				}

				scope.Log ("Setting current host for file {0} to {1}", file.LocalFileName, host.Address);
				file.CurrentHost = host;
				return true;
			}
		}

		void ProgressTimer_Elapsed (object state)
		{
			long totalKB;
			long validKB;
			long transferredKB;

			double progress;
			double speedKB;

			DateTime now;
			long totalBytesTransferred;
			double deltaKB;
			double deltaSeconds;
			double sampleSpeedKB;

			bool hasConnection;

			Dictionary<CoreFile, long> activeFilesWithBytesTransferred;

			lock (m_stateLock) {
				if (m_isStopped)
					return;

				totalKB = TotalKB;
				validKB = ValidKB;
				transferredKB = TransferredKB;

				progress = Progress;

				now = DateTime.UtcNow;
				totalBytesTransferred = GetTotalBytesTransferred ();
				// For example, 512000 more bytes over 1 second gives a sample of 500 KB/s; an
				// interval of zero is treated as one second.
				deltaKB = (totalBytesTransferred - m_previousBytesTransferred) / 1024.0;
				deltaSeconds = now.Subtract (m_previousTickTime).TotalSeconds;
				sampleSpeedKB = deltaKB / (deltaSeconds == 0 ? 1 : deltaSeconds);

				m_speedBuffer.AddSample (sampleSpeedKB);

				m_previousBytesTransferred = totalBytesTransferred;
				m_previousTickTime = now;

				speedKB = SpeedKB;

				// A positive average speed counts as connected even when GInternet reports
				// offline.
				hasConnection = GInternet.IsConnected || speedKB > 0;

				// When not connected, the timer is not re-armed; GInternet_IsConnectedChanged
				// restarts it.
				if (hasConnection)
					m_progressTimer.Change (ProgressTickMilliseconds, Timeout.Infinite);

				activeFilesWithBytesTransferred = GetActiveFilesWithBytesTransferred ();
			}

			// Analytics are recorded outside the lock using the snapshot taken inside it.
			foreach (var file in activeFilesWithBytesTransferred.Keys) {
				var bytesTransferred = activeFilesWithBytesTransferred[file];
				// Rounds up, so 1500 bytes is reported as 2 KB.
				var bytesTransferredRoundedUpToNearestKB = (long)Math.Ceiling (bytesTransferred / 1024d);

				if (ShouldCollectAnalytics)
					CoreAnalyticRecorder.Instance.RecordFileDownloadProgress (
						UpdateKey, file, DownloadMode, bytesTransferredRoundedUpToNearestKB);
			}

			OnDownloadProgress (totalKB, validKB, transferredKB, progress, speedKB, hasConnection);
		}

		void GInternet_IsConnectedChanged (bool isConnected)
		{
			using (var scope = new GLogScope (GLogLevel.Info))
			{
				scope.Log (isConnected, "isConnected");

				if (isConnected) {
					PostTryStartNextFile ();
					// Re-arms the timer, which may have stopped while offline.
					m_progressTimer.Change (ProgressTickMilliseconds, Timeout.Infinite);
				}
			}
		}
	}
}
