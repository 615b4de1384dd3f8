/*
 * Broadcasts service events to connected clients and carries the client-facing calls for
 * registering, pinging, broadcasting and querying. Each internal On… method is called from
 * elsewhere in the program: it logs inside a GLogScope, builds any DTOs it needs, and hands
 * ForEachClient an event name plus an action that invokes the matching callback on one client.
 * Public contract methods identify the caller through GetCurrentClient. Failures in most public
 * methods are logged and rethrown as FaultException<CoreException>, so they reach the client as a
 * typed fault.
 */
namespace Dorleren.Cartography.MapUpdate.CoreService
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.ServiceModel;
	using System.Threading;
	using CoreLibrary;
	using CoreLibrary.Messages;
	using CoreLibrary.Sync;
	using Device;
	using EventReporting;
	using GLib;
	using GLib.Logging;
	using RemoteService;
	using Sync;
	using Update;

	public sealed partial class CoreWcfService : ICoreServiceContract
	{
		/// <summary>
		/// The DTO list is built once, before ForEachClient runs, so every client receives the same
		/// list instead of converting the devices once per client.
		/// </summary>
		internal void OnDevicesDetached(List<Device.CoreDevice> devicesJustDetached)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				// The joined UnitIds are used only for the log line.
				var coreIds = devicesJustDetached.StringJoin(x => x.UnitId);
				scope.Log("Devices just detached: {0}", coreIds);

				// convert to DTOs
				var deviceDtos = devicesJustDetached.Select(x => new CoreDeviceDto(x)).ToList();

				this.ForEachClient("OnDevicesDetached",
					client =>
					{
						GLog.Debug("Sending \"OnDevicesDetached\" event to client {0}.", GetClientName(client));
						client.OnDevicesDetached(deviceDtos);
					});
			}
		}

		/// <summary>
		/// Known and unknown detached devices are converted separately and sent in one
		/// OnDevicesDetachedV2 callback that carries both lists.
		/// </summary>
		internal void OnDevicesDetachedV2(List<Device.CoreDevice> known, List<Device.CoreDevice> unknown)
		{
			using (new GLogScope(GLogLevel.Info))
			{
				var knownDtos = known.Select(x => new CoreDeviceDto(x)).ToList();
				var unknownDtos = unknown.Select(x => new CoreDeviceDto(x)).ToList();

				this.ForEachClient("OnDevicesDetached",
					client =>
						{
							GLog.Debug("Sending \"OnDevicesDetached\" event to client {0}.", GetClientName(client));
							client.OnDevicesDetachedV2(knownDtos, unknownDtos);
						});
			}
		}

		internal void OnDeviceUpdateRetrievalFinished(long unitId, List<CoreException> errors)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				scope.Log(unitId, "unitId");
				// Reading errors.Count means a null errors list throws here, before any client is
				// notified.
				scope.Log("{0} errors", errors.Count);

				this.ForEachClient("OnDeviceUpdateRetrievalFinished",
					client =>
					{
						GLog.Debug("Sending \"OnDeviceUpdateRetrievalFinished\" event to client {0}.", GetClientName(client));
						client.OnDeviceUpdateRetrievalFinished(unitId, errors);
					});
			}
		}

		internal void OnGarageContentRetrievalFinished(CoreException error)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				// A null error is logged as a null message and still forwarded to clients
				// unchanged.
				scope.Log(error?.Message, "error");

				this.ForEachClient("OnGarageContentRetrievalFinished",
					client =>
						{
							GLog.Debug("Sending \"OnGarageContentRetrievalFinished\" event to client {0}.", GetClientName(client));
							client.OnGarageContentRetrievalFinished(error);
						});
			}
		}

		internal void OnUpdateStatusChanged(ICoreInternalUpdate iupdate)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				scope.Log(iupdate.Key, "key");
				scope.Log(iupdate.Status, "status");

				this.ForEachClient("OnUpdateStatusChanged",
					client =>
					{
						GLog.Debug("Sending \"OnUpdateStatusChanged\" event to client {0}.", GetClientName(client));
						// ToDto runs inside the per-client action, so each client gets its own DTO
						// built from the update's state at that moment.
						client.OnUpdateStatusChanged(iupdate.ToDto(), iupdate.Status);
					});
			}
		}

		internal void OnDownloadProgress(ICoreInternalUpdate iupdate, CoreDownloadStatusDto status)
		{
			// Download progress uses the scope's default level and logs each send through the
			// scope, rather than through GLog.Debug as the other events do.
			using (var scope = new GLogScope())
			{
				scope.Log(iupdate.Key, "key");
				scope.Log(status, "status");

				this.ForEachClient("OnDownloadProgress",
					client =>
					{
						scope.Log( "Sending \"OnDownloadProgress\" event to client {0}.", GetClientName(client));
						client.OnDownloadProgress(iupdate.ToDto(), status);
					});
			}
		}

		internal void OnBroadcastMessage(CoreMessage message, ICoreServiceCallbackContract sender = null)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				scope.Log(message, "message");

				this.ForEachClient("OnBroadcastMessage",
					client =>
					{
						// Skips the client that sent the message, so the sender does not receive
						// its own broadcast back.
						if (ClientComparer.Instance.Equals(client, sender))
							return;

						scope.Log("Sending \"OnMessageReceived\" event to client {0}.", GetClientName(client));
						client.OnMessageReceived(message);
					});
			}
		}

		internal void OnBandwidthCalculated(double bandwidth)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				scope.Log(bandwidth, "bandwidth");

				this.ForEachClient("OnBandwidthCalculated",
					client =>
					{
						GLog.Debug("Sending \"OnBandwidthCalculated\" event to client {0}.", GetClientName(client));
						client.OnBandwidthCalculated(bandwidth);
					});
			}
		}

		internal void OnRegisterDeviceWithConnectFailed(IServerRequestDelegate<CoreSyncDeviceRegistrationDto> del, CoreSyncDeviceRegistrationDto result, Exception error)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				// The cast assumes the request delegate is a RegisterDeviceDelegate; any other
				// implementation throws here before any client is notified.
				var regDel = (RegisterDeviceDelegate)del;

				this.ForEachClient("OnRegisterDeviceFinished",
					client =>
					{
						GLog.Debug("Sending \"OnRegisterDeviceFinished\" event to client {0}.", GetClientName(client));
						// The failure is wrapped in a new CoreException for each client, and the
						// server's result is passed along with it.
						client.OnRegisterDeviceFinished(regDel.UnitId, result, new CoreException(error));
					});
			}
		}

		internal void OnRegisterDeviceWithConnectComplete(IServerRequestDelegate<CoreSyncDeviceRegistrationDto> del, CoreSyncDeviceRegistrationDto result)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				var regDel = (RegisterDeviceDelegate)del;

				// Only a non-null hybrid result marks the device; a null or non-hybrid result goes
				// straight to the notification.
				if (result != null && result.IsHybrid)
				{
					try
					{
						scope.Log(regDel.UnitId, "UnitId");
						scope.Log("Setting IsHybrid");
						CoreDeviceManager.Instance.SetDeviceIsHybrid(regDel.UnitId, true);
					}
					catch (Exception ex)
					{
						// A failure to set the flag is logged and swallowed, so clients are still
						// told that registration succeeded, with a null error.
						GLog.Error("SetDeviceIsHybrid failed.");
						GLog.Error( ex );
					}
				}

				this.ForEachClient("OnRegisterDeviceFinished",
					client =>
					{
						GLog.Debug("Sending \"OnRegisterDeviceFinished\" event to client {0}.", GetClientName(client));
						client.OnRegisterDeviceFinished(regDel.UnitId, result, null);
					});
			}
		}

		private void OnSocialProfileRetrievalFailed(IServerRequestDelegate<CoreSocialProfileDto> del, CoreSocialProfileDto result, Exception error)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				var socialDel = (GetSocialProfileDelegate)del;

				this.ForEachClient("OnRegisterDeviceFinished",
					client =>
					{
						GLog.Debug("Sending \"OnRegisterDeviceFinished\" event to client {0}.", GetClientName(client));
						// On failure, clients get an empty CoreSocialProfileDto rather than the
						// result argument, together with the wrapped error.
						client.OnSocialProfileRetrievalFinished(socialDel.UnitId, new CoreSocialProfileDto(), new CoreException(error));
					});
			}
		}

		private void OnSocialProfileRetrievalComplete(IServerRequestDelegate<CoreSocialProfileDto> del, CoreSocialProfileDto result)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				var socialDel = (GetSocialProfileDelegate)del;

				// The profile is stored on the device before any client is notified; if storing
				// throws, the exception propagates and no client hears of the result.
				CoreDeviceManager.Instance.SetDeviceSocialProfile(socialDel.UnitId, result);

				this.ForEachClient("OnSocialProfileRetrievalComplete",
					client =>
					{
						GLog.Debug("Sending \"OnSocialProfileRetrievalComplete\" event to client {0}.", GetClientName(client));
						client.OnSocialProfileRetrievalFinished(socialDel.UnitId, result, null);
					});
			}
		}

		internal void OnSyncStatusChanged(long unitID, CoreSyncStatusDto status)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				// TotalProgress is treated as a fraction, so 0.4567 is logged as "45.67%"; a null
				// Files collection would throw here.
				scope.Log("Device {0} has {1} files that are {2:0.00}% complete.", unitID, status.Files.Count, status.TotalProgress * 100d);

				this.ForEachClient("OnSyncStatusChanged",
					client =>
					{
						GLog.Debug("Sending \"OnSyncStatusChanged\" event to client {0}.", GetClientName(client));
						client.OnSyncStatusChanged(unitID, status);
					});
			}
		}

		internal void OnAntStickConnectionChanged(Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant.AntStickStatus connectedStatus)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				scope.Log("Ant Stick status changed to Connected={0}", connectedStatus);

				this.ForEachClient("OnAntStickConnectionChanged", client =>
					{
						GLog.Debug("Sending \"OnAntStickConnectionChanged\" event to client {0}.", GetClientName(client));
						client.OnAntSickConnectionChanged(connectedStatus);
					});
			}
		}

		internal void SyncComplete(long unitID)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				scope.Log("Sync complete for device {0}.", unitID);

				this.ForEachClient("OnSyncComplete",
					client =>
					{
						GLog.Debug("Sending \"OnSyncComplete\" event to client {0}.", GetClientName(client));
						client.OnSyncComplete(unitID);
					});
			}
		}

		internal void SyncAuthenticationFail(long unitID)
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				scope.Log("Sync authentication fail for device {0}.", unitID);

				this.ForEachClient("OnSyncAuthenticationFail",
					client =>
					{
						GLog.Debug("Sending \"OnSyncAuthenticationFail\" event to client {0}.", GetClientName(client));
						client.OnSyncAuthenticationFail(unitID);
					});
			}
		}

		/// <summary>
		/// Logs the caller's name and returns true, so a successful call only shows that a round
		/// trip to the service works.
		/// </summary>
		public bool Ping()
		{
			using (new GLogScope(GLogLevel.Info))
			{
				LogClientName();

				return true;
			}
		}

		public void BroadcastMessage(CoreMessage message)
		{
			using (new GLogScope(GLogLevel.Info))
			{
				try
				{
					LogClientName();
					// The current client is passed as the sender so that OnBroadcastMessage leaves
					// it out of the recipients.
					OnBroadcastMessage(message, GetCurrentClient());
				}
				catch (Exception ex)
				{
					GLog.Error("Failed to retrieve last application check time.");
					GLog.Error(ex);

					throw new FaultException<CoreException>(new CoreException(ex));
				}
			}
		}

		public void RegisterForCoreEvents(string clientName)
		{
			try
			{
				// Registers the calling client's callback under the supplied name.
				RegisterCoreEventListener(GetCurrentClient(), clientName);
			}
			catch (Exception ex)
			{
				GLog.Error("Failed to retrieve last application check time.");
				GLog.Error(ex);

				throw new FaultException<CoreException>(new CoreException(ex));
			}
		}

		public void UnregisterForCoreEvents()
		{
			// Unlike registration, this call has no catch, so any exception leaves the method
			// without being wrapped in a fault.
			UnregisterCoreEventListener(GetCurrentClient());
		}

		public void NotifyEventOccurred()
		{
			using (new GLogScope(GLogLevel.Info))
			{
				// The call returns as soon as the work item is queued; the transmission itself
				// runs on a thread-pool thread.
				ThreadPool.QueueUserWorkItem(state =>
					{
						using (new GLogScope(GLogLevel.Info, "CoreWcfService.NotifyEventOccurred.BackgroundThread"))
						{
							try
							{
								CoreEventReportTransmitter.Instance.TransmitAllQueuedEventReports();
							}
							catch (Exception ex)
							{
								// Exceptions are caught and logged as warnings, because an
								// unhandled exception on a thread-pool thread would end the
								// process and no caller is waiting for the result.
								GLog.Warning("Failed to transmit queued event reports.");
								GLog.Warning(ex);
							}
						}
					});
			}
		}

		public List<CoreNotificationDto> GetNotifications()
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				try
				{
					LogClientName();

					// check the notifications
					var devices = CoreDeviceManager.Instance.GetAllDevices(false);
					// The device list from the device manager is passed to the remote service,
					// which builds the notifications returned to the client.
					var result = CoreRemoteService.Instance.GetNotifications(devices);

					scope.Log("Returning {0} notifications.", result.Count);
					return result;
				}
				catch (CoreWebException ex)
				{
					GLog.Error("Failed to retrieve notifications.");
					GLog.Error(ex);

					throw new FaultException<CoreWebException>(ex);
				}
				catch (Exception ex)
				{
					GLog.Error("Failed to retrieve last application check time.");
					GLog.Error(ex);

					throw new FaultException<CoreException>(new CoreException(ex));
				}
			}
		}

		public DateTime GetLastApplicationCheckTime()
		{
			using (var scope = new GLogScope(GLogLevel.Info))
			{
				try
				{
					LogClientName();
					// Returns the update manager's stored time as is; nothing here triggers a new
					// check.
					var result = CoreUpdateManager.Instance.LastApplicationCheckTime;
					scope.Log(result, "result");
					return result;
				}
				catch (Exception ex)
				{
					GLog.Error("Failed to retrieve last application check time.");
					GLog.Error(ex);

					throw new FaultException<CoreException>(new CoreException(ex));
				}
			}
		}
	}
}
