/*
 * Implements the settings, download, logging and OAuth operations of the WCF service contract by
 * passing each call to a process-wide singleton (the update, download, device and remote-service
 * managers) or to the static GLog. Most operations follow one pattern: open a GLogScope, log the
 * calling client and the inputs, do the work, log the result, and wrap any exception in a
 * FaultException<CoreException> so it reaches the caller as a typed fault. A few differ:
 * StopActiveUpdates and SendLogsToServer report failure through their return value,
 * SetDownloadMode only logs a failure to apply the mode, and CollectLogs opens no scope. Bandwidth
 * measurement and device registration return at once and deliver their outcome later through
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.Download;
using Dorleren.Cartography.MapUpdate.CoreService.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Sync;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreService
{
	public sealed partial class CoreWcfService : ICoreServiceContract
	{
		#region ICoreServiceContract Members

		/// <summary>
		/// Passes the key through unchanged; the update manager decides what completing an unknown
		/// or empty key means, and any exception it throws becomes a fault.
		/// </summary>
		public void CompleteDeviceUpdate(string updateKey)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(updateKey, "updateKey");
					CoreUpdateManager.Instance.CompleteDeviceUpdate(updateKey);
				}
				catch (Exception e)
				{
					GLog.Error("CompleteDeviceUpdate failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		/// <summary>
		/// Never throws for a failing stop: the outcome is reported only as true or false.
		/// </summary>
		public bool StopActiveUpdates()
		{
			using (var scope = new GLogScope())
			{
				LogClientName();
				bool result;
				try
				{
					scope.Log("Stopping active updates.");
					// The manager returns every update it knows about, not just running ones, and
					// each is asked to stop.
					List<CoreUpdateDto> updates = CoreUpdateManager.Instance.GetAllKnownUpdates();
					foreach (CoreUpdateDto cud in updates)
					{
						// If one StopUpdate throws, the loop ends there, so updates later in the
						// list are not stopped and the method returns false.
						CoreUpdateManager.Instance.StopUpdate(cud.Key, true);
					}
					result = true;
				}
				catch (Exception e)
				{
					GLog.Warning("Stop active updates failed:");
					GLog.Warning(e);
					result = false;
				}
				scope.Log(result, "result");
				return result;
			}
		}

		/// <summary>
		/// The service ticket is passed on but is never written to the log; only the language and
		/// URL are.
		/// </summary>
		public CoreCustomerDto AuthenticateLogIn(string language, string serviceTicket, string serviceUrl)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(language, "language");
					scope.Log(serviceUrl, "serviceUrl");

					CoreCustomerDto result = CoreRemoteService.Instance.AuthenticateLogIn(language, serviceTicket, serviceUrl);

					scope.Log(result, "result");
					return result;
				}
				catch (CoreWebException wex)
				{
					GLog.Error("AuthenticateLogIn failed.");
					GLog.Error(wex);
					throw new FaultException<CoreWebException>(wex);
				}
				catch (Exception e)
				{
					GLog.Error("AuthenticateLogIn failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public CoreDownloadScheduleDto GetDownloadSchedule()
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					// Returns whatever schedule object the download manager holds; nothing here
					// copies or validates it.
					CoreDownloadScheduleDto result = CoreDownloadManager.Instance.Schedule;
					scope.Log(result, "result");
					return result;
				}
				catch (Exception e)
				{
					GLog.Error("GetDownloadSchedule failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public void SetDownloadSchedule(CoreDownloadScheduleDto schedule)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(schedule, "schedule");

					// The setter receives the client's DTO as is, including null; any rejection
					// surfaces as a fault.
					CoreDownloadManager.Instance.Schedule = schedule;
				}
				catch (Exception e)
				{
					GLog.Error("SetDownloadSchedule failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public CoreDownloadMode GetDownloadMode()
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					CoreDownloadMode result = CoreDownloadManager.Instance.DownloadMode;
					scope.Log(result, "result");
					return result;
				}
				catch (Exception e)
				{
					GLog.Error("GetDownloadMode failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public void SetDownloadMode(CoreDownloadMode mode)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(mode, "mode");
					// Failures of the setter itself are caught here and only logged as warnings,
					// so the call returns normally and the client cannot tell the mode was not
					// applied. The outer catch covers only the logging steps.
					try
					{
						CoreDownloadManager.Instance.DownloadMode = mode;
					}
					catch (Exception e)
					{
						GLog.Warning("Setting download mode failed:");
						GLog.Warning(e);
					}
				}
				catch (Exception e)
				{
					GLog.Error("SetDownloadMode failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public CoreProxySettingsDto GetProxySettings()
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					CoreProxySettingsDto result = CoreDownloadManager.Instance.ProxySettings;
					scope.Log(result, "result");
					return result;
				}
				catch (Exception e)
				{
					GLog.Error("GetProxySettings failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public void SetProxySettings(CoreProxySettingsDto proxySettings)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(proxySettings, "proxySettings");

					// Same pass-through as the schedule setter: no validation happens at this
					// layer.
					CoreDownloadManager.Instance.ProxySettings = proxySettings;
				}
				catch (Exception e)
				{
					GLog.Error("SetProxySettings failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public void PauseDownloads()
		{
			using (new GLogScope())
			{
				try
				{
					LogClientName();
					// Pausing and resuming only flip this flag; this method does nothing with
					// downloads already in progress.
					CoreDownloadManager.Instance.IsPaused = true;
				}
				catch (Exception e)
				{
					GLog.Error("PauseDownloads failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public void ResumeDownloads()
		{
			using (new GLogScope())
			{
				try
				{
					LogClientName();
					CoreDownloadManager.Instance.IsPaused = false;
				}
				catch (Exception e)
				{
					GLog.Error("ResumeDownloads failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public double GetLastKnownBandwidth()
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					// Reads the value stored by the most recent bandwidth calculation and does not
					// start a new measurement; BeginCalculatingBandwidth does that.
					double result = CoreDownloadManager.Instance.LastKnownBandwidth;
					scope.Log(result, "result");
					return result;
				}
				catch (Exception e)
				{
					GLog.Error("GetLastKnownBandwidth failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public void BeginCalculatingBandwidth()
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					// The work item is queued and this call returns at once; the measured value
					// reaches clients only through OnBandwidthCalculated. The outer catch covers
					// only a failure to queue the work.
					ThreadPool.QueueUserWorkItem(
						delegate
						{
							using (new GLogScope("CoreWcfService.BeginCalculatingBandwidth.BackgroundThread"))
							{
								try
								{
									double result = CoreDownloadManager.Instance.CalculateBandwidth();
									OnBandwidthCalculated(result);
								}
								catch (Exception e)
								{
									GLog.Warning("Failed to calculate bandwidth.");
									GLog.Warning(e);
								}
							}
						});
				}
				catch (Exception e)
				{
					GLog.Error("BeginCalculatingBandwidth failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public string GetDataDirectory()
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					string result = CoreUpdateManager.Instance.CurrentDataPath;
					scope.Log(result, "result");
					return result;
				}
				catch (Exception e)
				{
					GLog.Error("GetDataDirectory failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		/// <summary>
		/// The path defaults to null and is handed to the update manager unchanged, so the meaning
		/// of null is decided there.
		/// </summary>
		public void SetDataDirectory(string path = null)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(path, "path");
					CoreUpdateManager.Instance.SetDataDirectory(path);
				}
				catch (Exception e)
				{
					GLog.Error("SetDataDirectory failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public GLogLevel GetLogLevel()
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					// PrimaryThreshold is a static setting on GLog, so the value is process-wide
					// and not tied to the calling client.
					GLogLevel result = GLog.PrimaryThreshold;
					scope.Log(result, "result");
					return result;
				}
				catch (Exception e)
				{
					GLog.Error("GetLogLevel failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public void SetLogLevel(GLogLevel level)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(level, "level");

					// Changing the threshold affects logging for all later calls in the process,
					// including other clients' calls.
					GLog.PrimaryThreshold = level;
				}
				catch (Exception e)
				{
					GLog.Error("SetLogLevel failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public int SendLogsToServer(byte[] logData, string referenceCode)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(referenceCode, "referenceCode");
					// Wraps the client's log bytes in an error event so they can travel through
					// the same transmission path as error reports.
					var eventData = new CoreErrorEvent();
					// Uses local time, not UTC.
					eventData.Timestamp = DateTime.Now;
					eventData.Message = "Log collecting from client";
					eventData.ReferenceCode = referenceCode;
					// The component and version come from the service's own event reporter, not
					// from the client.
					eventData.ApplicationComponent = CoreEventReporter.ApplicationComponent;
					eventData.ApplicationVersion = CoreEventReporter.ApplicationVersion;
					var result = CoreRemoteService.Instance.TransmitErrorEventReport(eventData, logData);
					scope.Log(result, "result");
					// Return code convention: -1 means the report was sent, 0 means
					// TransmitErrorEventReport returned false, and any other value is an HTTP
					// status taken from a CoreWebException; for example a 503 response returns
					// 503.
					return result ? -1 : 0;
				}
				catch (CoreWebException wex)
				{
					// Web failures are returned as a status code without being logged or turned
					// into a fault.
					return wex.HttpStatusCode;
				}
				catch (Exception e)
				{
					GLog.Error("SendLogsToServer failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		/// <summary>
		/// Unlike the other operations, this one opens no GLogScope and does not log the client
		/// name.
		/// </summary>
		public CoreLogCollectorResults CollectLogs()
		{
			try
			{
				var results = new CoreLogCollectorResults();
				var collector = new CoreLogCollector(null);
				results.LogData = collector.CollectLogs();
				// HasLogs is queried after CollectLogs has run on the same collector instance.
				results.HasLogs = collector.HasLogs();
				return results;
			}
			catch (Exception e)
			{
				GLog.Error("CollectLogs failed.");
				GLog.Error(e);
				throw new FaultException<CoreException>(new CoreException(e));
			}
		}

		public CoreOAuthDto GetOAuthToken(string url, string ticket)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(url, "url");
					// The ticket is used to obtain a token but, like the service ticket above, is
					// not logged.
					var gotDel = new GetOAuthTokenDelegate(url, ticket);
					var request = new CoreServerRequest<CoreOAuthDto>(gotDel);
					// PerformRequest runs synchronously, so the WCF call blocks until the server
					// answers or the request throws.
					return request.PerformRequest();
				}
				catch (Exception e)
				{
					GLog.Error("GetOAuthToken failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public CoreOAuthDto MigrateOAuthToken(string token)
		{
			using (new GLogScope())
			{
				try
				{
					LogClientName();
					// Uses the single-argument constructor, starting from an existing token
					// instead of a URL and ticket.
					var gotDel = new GetOAuthTokenDelegate(token);
					var request = new CoreServerRequest<CoreOAuthDto>(gotDel);
					return request.PerformRequest();
				}
				catch (Exception e)
				{
					GLog.Error("MigrateOAuthToken failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public void SetOAuthData(long unitId, CoreOAuthDto oauth)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(unitId, "unitId");
					// Only the DTO's hash code is logged; a null oauth throws here and the caller
					// receives a fault before anything is stored.
					scope.Log(oauth.GetHashCode(), "oauthDto(hashcode)");
					// The token is stored first, whether or not the device is currently known.
					OAuthUtilities.StoreOAuth(unitId, oauth);
					// The needs-OAuth flag is cleared only for devices the device manager already
					// holds; for an unknown unit the stored token is the only effect.
					if (CoreDeviceManager.Instance.HasDevice(unitId))
					{
						CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, false);
					}
				}
				catch (Exception e)
				{
					GLog.Error("SetOAuthData failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		public CoreOAuthDto GetOAuthData(long unitId)
		{
			using (var scope = new GLogScope())
			{
				try
				{
					LogClientName();
					scope.Log(unitId, "unitId");
					CoreOAuthDto oauth = null;
					OAuthUtilities.RetrieveOAuth(unitId, out oauth);
					// Returns whatever RetrieveOAuth assigned to the out parameter.
					return oauth;
				}
				catch (Exception e)
				{
					GLog.Error("GetOAuthData failed.");
					GLog.Error(e);
					throw new FaultException<CoreException>(new CoreException(e));
				}
			}
		}

		/// <summary>
		/// Returns as soon as the device load has started; the outcome reaches clients later
		/// through the registration complete or failed handlers, or through
		/// OnRegisterDeviceFinished.
		/// </summary>
		public void BeginRegisterDeviceWithConnect(long unitId, RegistrationOverrideOptions overrideOption)
		{
			using (var scope = new GLogScope())
			{
				LogClientName();
				scope.Log(unitId, "unitId");

				Task<CoreDevice> task = CoreDeviceManager.Instance.LoadDeviceAsync(unitId);
				// The continuation runs whether or not the load succeeded. If the load faulted,
				// task.Result rethrows inside the try, and the catch tells the clients through
				// OnRegisterDeviceFinished. The fault thrown after that stays on the continuation
				// task and never reaches the original WCF caller, because that call has already
				// returned.
				task.ContinueWith(delegate
				{
					try
					{
						// task.Result is read inside the try so that a faulted load is handled by
						// the catch below.
						var regDel = new RegisterDeviceDelegate(task.Result, overrideOption);
						var request = new CoreServerRequest<CoreSyncDeviceRegistrationDto>(regDel);
						// Both handlers are attached before PerformAsyncRequest starts the
						// request.
						request.RequestComplete += OnRegisterDeviceWithConnectComplete;
						request.RequestFailed += OnRegisterDeviceWithConnectFailed;
						request.PerformAsyncRequest();
					}
					catch (Exception e)
					{
						GLog.Error("BeginRegisterDeviceWithConnect failed.");
						GLog.Error(e);
						// Every connected client is told that registration for this unit ended
						// with no registration result and with the exception.
						this.ForEachClient("OnRegisterDeviceFinished",
							client => client.OnRegisterDeviceFinished(unitId, null, new CoreException(e)));
						throw new FaultException<CoreException>(new CoreException(e));
					}
				});
			}
		}

		#endregion
	}
}
