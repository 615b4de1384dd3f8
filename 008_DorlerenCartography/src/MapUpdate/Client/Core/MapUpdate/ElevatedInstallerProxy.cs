/*
 * Feeds queued computer installs, one at a time, to an elevated helper process and reports their
 * start, progress and end through events. An install is first queued as not ready, which launches
 * the helper on a background thread if none is running; StartInstallation later supplies its
 * details and marks it ready. The helper announces itself with ComputerInstallAvailable, after
 * which CheckStartInstallation broadcasts a start message for a ready entry, and
 * ComputerInstallComplete frees the slot for the next one. The queue and state fields are shared
 * between callers, the helper thread and the message handler, and are guarded by m_stateLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Messages;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.GLib.Win32;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
	public class ElevatedInstallerProxy
	{
		private class QueueEntry
		{
			public bool IsReady { get; set; }
			public CoreComputerInstallDto InstallDetails { get; set; }
		}

		private CoreService m_coreService;
		/// <summary>
		/// Installs waiting to run, keyed by update key; the running one is removed from here and
		/// tracked in m_runningUpdateKey.
		/// </summary>
		private Dictionary<string, QueueEntry> m_queue;

		private string m_runningUpdateKey;
		private Thread m_processThread;
		private object m_stateLock = new object();
		/// <summary>
		/// Set by ComputerInstallAvailable and cleared when the helper exits; no install starts
		/// while it is false.
		/// </summary>
		private bool m_isProcessReady;

		public event ElevatedInstallationStartedEventHandler InstallationStarted;

		public void OnInstallationStarted(string updateKey)
		{
			// Handlers run later on a pool thread, so subscriber code never runs on the calling
			// thread or under m_stateLock, which the callers here often hold.
			var handler = InstallationStarted;
			if (null != handler)
				ThreadPool.QueueUserWorkItem((object state) => handler(updateKey));
		}

		public event ElevatedInstallationProgressEventHandler InstallationProgress;

		public void OnInstallationProgress(string updateKey, int progress)
		{
			var handler = InstallationProgress;
			if (null != handler)
				ThreadPool.QueueUserWorkItem((object state) => handler(updateKey, progress));
		}

		public event ElevatedInstallationEndedEventHandler InstallationEnded;

		public void OnInstallationEnded(string updateKey, bool success, Exception error, List<string> messages)
		{
			var handler = InstallationEnded;
			if (null != handler)
				ThreadPool.QueueUserWorkItem((object state) => handler(updateKey, success, error, messages));
		}

		public ElevatedInstallerProxy(CoreService coreService)
		{
			m_coreService = coreService;
			m_queue = new Dictionary<string, QueueEntry>();

			m_runningUpdateKey = null;
			m_processThread = null;
			m_isProcessReady = false;

			m_coreService.MessageReceived += CoreService_OnMessageReceived;
		}

		public void QueueInstallation(string updateKey)
		{
			lock (m_stateLock)
			{
				// Each key may be queued once; a repeat fails this assertion.
				GAssert.IsFalse(() => m_queue.ContainsKey(updateKey), "Install queue already contains {0}", updateKey);

				var entry = new QueueEntry();
				entry.IsReady = false;
				m_queue[updateKey] = entry;

				// Start the process if it isn't running
				if (null == m_processThread)
				{
					m_processThread = new Thread(ProcessThreadProc);
					m_processThread.Start();
				}
			}
		}

		public void StartInstallation(string updateKey, CoreComputerInstallDto computerInstallDetails)
		{
			lock (m_stateLock)
			{
				GAssert.IsTrue(() => m_queue.ContainsKey(updateKey), "Install queue already does not contain {0}", updateKey);

				m_queue[updateKey].InstallDetails = computerInstallDetails;
				if (!m_queue[updateKey].IsReady)
					m_queue[updateKey].IsReady = true;

				// The lock is re-entrant, so the nested lock in CheckStartInstallation does not
				// block here.
				CheckStartInstallation();
			}
		}

		public void CancelInstallation(string updateKey)
		{
			lock (m_stateLock)
			{
				if (!m_queue.ContainsKey(updateKey))
					return;

				// Only waiting entries can be cancelled; a key already started has left the queue,
				// so the call returns early above and its install runs on.
				m_queue.Remove(updateKey);

				// Stop the process if there are no more installations and none is running
				if (!m_queue.Any() && string.IsNullOrEmpty(m_runningUpdateKey))
				{
					CoreMessage message = new CoreMessage(CoreMessageType.ComputerInstallAbort);
					CoreService.Instance.BroadcastMessage(message);
				}
			}
		}

		private void ProcessThreadProc()
		{
			Exception error = null;

			try
			{
				// The helper path comes from a value under the local machine registry; a failure
				// here, like one in launching, is caught below as the launch error.
				string exeName = GRegistry.GetKeyLM("Software\\Dorleren\\Express").GetValue("ElevatedInstallPath").ToString();

				GLog.Info("Launching elevated installer from {0}", exeName);
				var proc = new Process();
				proc.StartInfo.FileName = exeName;
				// The runas verb asks Windows to start the helper elevated; the thread then blocks
				// until the helper exits.
				proc.StartInfo.Verb = "runas";
				proc.StartInfo.Arguments = "dorleren";
				proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				proc.StartInfo.CreateNoWindow = true;
				proc.Start();
				proc.WaitForExit();
			}
			catch (Exception ex)
			{
				GLog.Error("Elevated installer process encountered an error.");
				GLog.Error(ex);
				error = ex;
			}
			finally
			{
				GLog.Info("Elevated installer process exited.");

				// Clearing m_processThread lets the next QueueInstallation launch a new helper.
				// Resetting m_isProcessReady holds starts until that helper sends
				// ComputerInstallAvailable.
				lock (m_stateLock)
				{
					m_isProcessReady = false;
					m_processThread = null;

					// After a launch error the queued installs end with it too and the queue is
					// cleared, under the same lock that frees m_processThread, so none of them
					// waits for ever.
					if (null != error)
					{
						foreach (string key in m_queue.Keys)
							OnInstallationEnded(key, false, error, new List<string>());
						m_queue.Clear();
					}

					// Reports the running key as failed after a launch error, or when the helper
					// exited in the middle of an install. After a launch error the queue is empty,
					// so the follow-up check only broadcasts shutdown.
					if (null != error || !string.IsNullOrEmpty(m_runningUpdateKey))
						HandleInstallationEnded(false, error, new List<string>());
				}
			}
		}

		private void CheckStartInstallation()
		{
			lock (m_stateLock)
			{
				// A start needs all three: a ready entry, no install running and a helper that has
				// announced itself. For example, with an entry ready but no
				// ComputerInstallAvailable yet, nothing happens until that message arrives.
				if (m_queue.Values.Any(x => x.IsReady) && string.IsNullOrEmpty(m_runningUpdateKey) && m_isProcessReady)
				{
					// Start the next update in the queue
					string key = m_queue.First(e => e.Value.IsReady).Key;
					CoreComputerInstallDto details = m_queue[key].InstallDetails;
					// Removing the entry before broadcasting keeps it from being started twice,
					// and cancellation no longer finds it.
					m_queue.Remove(key);
					m_runningUpdateKey = key;

					GLog.Info("Starting computer install for update {0}", key);
					CoreComputerInstallStartMessage startMessage = new CoreComputerInstallStartMessage(details);
					CoreService.Instance.BroadcastMessage(startMessage);

					OnInstallationStarted(key);
				}
				else if (!m_queue.Any())
				{
					// Stop the process if there are no more installations
					CoreMessage stopMessage = new CoreMessage(CoreMessageType.ComputerInstallAbort);
					CoreService.Instance.BroadcastMessage(stopMessage);
				}
			}
		}

		private void HandleInstallationEnded(bool success, Exception error, List<string> messages)
		{
			lock (m_stateLock)
			{
				// Notify the subscribers
				OnInstallationEnded(m_runningUpdateKey, success, error, messages);

				// Clearing the running key before the check lets the next ready entry start, or
				// ends the helper if the queue is empty.
				m_runningUpdateKey = null;
				CheckStartInstallation();
			}
		}

		private void CoreService_OnMessageReceived(CoreMessage message)
		{
			switch (message.Type)
			{
				case CoreMessageType.ComputerInstallAvailable:
					{
						GLog.Info("Message Received: {0}", message.Type);

						lock (m_stateLock)
						{
							m_isProcessReady = true;
							CheckStartInstallation();
						}
					}
					break;
				case CoreMessageType.ComputerInstallProgress:
					{
						GLog.Info("Message Received: {0}", message.Type);
						var progressMessage = (CoreComputerInstallProgressMessage)message;
						// Progress carries no key, so it is attributed to the install currently
						// running.
						OnInstallationProgress(m_runningUpdateKey, progressMessage.Progress);
					}
					break;
				case CoreMessageType.ComputerInstallComplete:
					{
						GLog.Info("Message Received: {0}", message.Type);
						var completeMessage = (CoreComputerInstallCompleteMessage)message;
						HandleInstallationEnded(completeMessage.Success, null, completeMessage.Messages);
					}
					break;
			}
		}
	}
}
