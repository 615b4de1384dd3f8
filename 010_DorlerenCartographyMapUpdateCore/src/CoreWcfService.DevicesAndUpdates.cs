/*
 * Implements the application, garage, device, update and app store operations of the core WCF
 * service. Synchronous operations open a log scope, log the caller and arguments, delegate to a
 * singleton manager and, on failure, log and rethrow a fault, keeping CoreWebException where it is
 * caught separately and wrapping everything else in CoreException. Fire-and-forget Begin
 * operations queue work on the thread pool and report to every registered client through the
 * callback events, so a client learns of the result only by event or by polling a status
 * operation. AsyncPattern pairs go through BeginTask and EndTask. The last section keeps Mono
 * clients working: a comparer keyed by session id and a fault handler that sets the reply action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Sync.ConnectIq;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.Detection;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService
{
    /// <summary>
    /// Application, garage, device, update and app store operations. Each one logs the caller,
    /// hands the work to the manager that owns it and turns any failure into a typed fault.
    /// </summary>
    public sealed partial class CoreWcfService : ICoreServiceContract
    {
        #region ICoreServiceContract: application and language

        public CoreApplicationUpdateDto GetApplicationUpdate(string currentClientVersion, string appName, CacheBehavior cacheBehavior)
        {
            // The scope wraps the try, so the failure logged in the catches still falls inside
            // this operation's log scope.
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(currentClientVersion, "currentClientVersion");
                    scope.Log(appName, "appName");
                    scope.Log(cacheBehavior, "cacheBehavior");

                    // A client asks on behalf of its user, so a missing cache entry may be
                    // fetched from the server.
                    var update = CoreUpdateManager.Instance.GetApplicationUpdate(currentClientVersion, appName, cacheBehavior, true);
                    // Null when the manager found no update for this client version and app;
                    // otherwise the internal update is cast to the application update DTO its
                    // ToDto returns here.
                    var result = update == null ? null : (CoreApplicationUpdateDto)update.ToDto();
                    scope.Log(result, "result");
                    return result;
                }
                catch (CoreWebException wex)
                {
                    // This catch must stay before the general one, which would otherwise take the
                    // web error; CoreWebException goes to the client unchanged so it can tell a
                    // server problem from a local one.
                    GLog.Error("GetApplicationUpdate failed.");
                    GLog.Error(wex);
                    throw new FaultException<CoreWebException>(wex);
                }
                catch (Exception e)
                {
                    GLog.Error("GetApplicationUpdate failed.");
                    GLog.Error(e);
                    // Any other exception is wrapped in a new CoreException, the fault detail type
                    // the operations declare, so the client receives a typed fault instead of a
                    // generic one.
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public string GetClientLanguage()
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    // Read from the Program singleton; nothing is fetched or checked here.
                    string result = Program.Instance.ClientLanguage;
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetClientLanguage failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void SetClientLanguage(string localeCode)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(localeCode, "localeCode");
                    // Set first and then saved with the rest of Program's settings, so the
                    // language survives a restart; if Save throws, the new language is already set
                    // in memory while the client gets a fault.
                    Program.Instance.ClientLanguage = localeCode;
                    Program.Instance.Save();
                }
                catch (Exception e)
                {
                    GLog.Error("SetClientLanguage failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        #endregion

        #region ICoreServiceContract: garage

        /// <summary>
        /// Reads only what earlier retrievals cached; each garage update is cast to
        /// CoreGarageUpdateDto, so an update of another kind would fail the call with a fault.
        /// </summary>
        public List<CoreGarageUpdateDto> GetGarageContent()
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    // Only the cache is read; BeginRetrievingGarageContentFromServer fills it.
                    var result = CoreUpdateManager.Instance.GetGarageContent(CacheBehavior.CacheOnly)
                        .Select(x => (CoreGarageUpdateDto)x.ToDto()).ToList();
                    scope.Log("Returning {0} garage updates.", result.Count);
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetGarageContent failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void BeginRetrievingGarageContentFromServer()
        {
            using (new GLogScope())
            {
                try
                {
                    LogClientName();
                    // The retrieval runs on a pool thread; its outcome reaches every client through
                    // OnGarageContentRetrievalFinished and can be polled with
                    // GetGarageContentRetrievalStatus.
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            // The scope is named after the operation so log lines from the pool
                            // thread can be traced back to the call that queued them.
                            using (new GLogScope("CoreWcfService.BeginRetrievingGarageContentFromServer.BackgroundThread"))
                            {
                                CoreException error;
                                try
                                {
                                    // CacheOrServer lets the manager go to the server. The
                                    // returned content is dropped here, because clients read it
                                    // afterwards with GetGarageContent once the event arrives.
                                    CoreUpdateManager.Instance.GetGarageContent(CacheBehavior.CacheOrServer);
                                    // Errors the manager recorded in its retrieval status are read
                                    // here; only the first is sent, and FirstOrDefault gives null
                                    // when there were none, which clients read as success.
                                    error = CoreUpdateManager.Instance.GetGarageContentRetrievalStatus().Errors.FirstOrDefault();
                                }
                                catch (Exception e)
                                {
                                    GLog.Warning("Failed to retrieve garage content.");
                                    GLog.Warning(e);
                                    // A thrown CoreException is passed on as it is; any other
                                    // exception is wrapped, so the event always carries a
                                    // CoreException.
                                    error = e as CoreException ?? new CoreException(e);
                                }

                                // Sent after the try and catch, so clients hear about the
                                // retrieval whether it succeeded or failed.
                                OnGarageContentRetrievalFinished(error);
                            }
                        });
                }
                catch (Exception e)
                {
                    // This catch only covers queuing the work; failures on the pool thread never
                    // reach it and travel through the event instead.
                    GLog.Error("BeginRetrievingGarageContentFromServer failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public CoreUpdateRetrievalStatus GetGarageContentRetrievalStatus()
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    var result = CoreUpdateManager.Instance.GetGarageContentRetrievalStatus();
                    // Only IsRetrieving is logged; the whole status, errors included, goes back to
                    // the client.
                    scope.Log(result.IsRetrieving, "isRetrieving");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetGarageContentRetrievalStatus failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        #endregion

        #region ICoreServiceContract: devices

        public void BeginRefreshingAttachedDevices(bool includeIgnored)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(includeIgnored, "includeIgnored");
                    // The outcome reaches the clients through OnAttachedDevicesRefreshFinished.
                    CoreDeviceManager.Instance.BeginRefreshingAttachedDevices(includeIgnored);
                }
                catch (Exception e)
                {
                    GLog.Error("BeginRefreshingAttachedDevices failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public CoreAttachedDevicesRefreshStatus GetAttachedDevicesRefreshStatus()
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    // Lets a client check on a refresh it started earlier, or one whose finish
                    // event it missed.
                    var result = CoreDeviceManager.Instance.GetAttachedDevicesRefreshStatus();
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetAttachedDevicesRefreshStatus failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public CoreDeviceDto GetDevice(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // The stored device is copied into a plain DTO, as the device events do.
                    return new CoreDeviceDto(CoreDeviceManager.Instance.GetDevice(unitId));
                }
                catch (Exception e)
                {
                    GLog.Error("GetDevice failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void IgnoreDevice(long unitId, bool permanent)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(permanent, "permanent");
                    // The device manager keeps every ignored device in its saved ignore list, so
                    // an ignore is always permanent there.
                    CoreDeviceManager.Instance.IgnoreDevice(unitId);
                }
                catch (Exception e)
                {
                    GLog.Error("IgnoreDevice failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void AcceptNewDevice(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // The manager's answer, the accepted device or null, is not returned by this
                    // void operation; BeginAcceptDevice gives it to the client.
                    CoreDeviceManager.Instance.AcceptNewDevice(unitId);
                }
                catch (Exception e)
                {
                    GLog.Error("AcceptNewDevice failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        /// <summary>
        /// Units are accepted one by one in list order. If one throws, those before it stay
        /// accepted, the rest are not tried, and the client gets a single fault; a null list fails
        /// at the loop and comes back as a fault too.
        /// </summary>
        public void AcceptNewDevices(List<long> unitIds)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitIds, "unitIds");
                    foreach (long unitId in unitIds)
                    {
                        CoreDeviceManager.Instance.AcceptNewDevice(unitId);
                    }
                }
                catch (Exception e)
                {
                    GLog.Error("AcceptNewDevices failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        /// <summary>
        /// Begin half of an AsyncPattern pair with no try: BeginTask runs the work on a pool
        /// thread, so its errors are stored in the task and raised when EndAcceptDevice is called
        /// with the IAsyncResult returned here.
        /// </summary>
        public IAsyncResult BeginAcceptDevice(long unitID, AsyncCallback callback, object state)
        {
            using (var scope = new GLogScope())
            {
                LogClientName();
                scope.Log(unitID, "unitID");
                // Null when the unit is not a new device or could not be authenticated.
                return BeginTask(() => Task.FromResult(CoreDeviceManager.Instance.AcceptNewDevice(unitID)), callback, state);
            }
        }

        public CoreDeviceDto EndAcceptDevice(IAsyncResult result)
        {
            // The operation name labels the logged result and any error message.
            return EndTask<CoreDeviceDto>("AcceptDevice", result);
        }

        /// <summary>
        /// All units are accepted on one pool thread in list order; e.g. for units 1, 2 and 3 where
        /// 2 is not a new device, the list holds the devices for 1 and 3. An exception from any
        /// unit fails the whole call at EndAcceptDevices.
        /// </summary>
        public IAsyncResult BeginAcceptDevices(List<long> unitIDs, AsyncCallback callback, object state)
        {
            using (var scope = new GLogScope())
            {
                LogClientName();
                scope.Log(unitIDs, "unitIDs");
                // Units that are not new devices, or fail to authenticate, are left out.
                return BeginTask(
                    () => Task.FromResult(unitIDs.Select(x => CoreDeviceManager.Instance.AcceptNewDevice(x)).Where(x => x != null).ToList()),
                    callback,
                    state);
            }
        }

        public List<CoreDeviceDto> EndAcceptDevices(IAsyncResult result)
        {
            return EndTask<List<CoreDeviceDto>>("AcceptDevices", result);
        }

        public IAsyncResult BeginAuthenticateDevice(long unitID, string clientName, AsyncCallback callback, object state)
        {
            using (var scope = new GLogScope())
            {
                LogClientName();
                scope.Log(unitID, "unitID");
                scope.Log(clientName, "clientName");
                // AuthenticateDeviceAsync already returns a task, and Task.Run unwraps it, so the
                // IAsyncResult completes when the authentication itself finishes, not when it
                // starts.
                return BeginTask(() => CoreDeviceManager.Instance.AuthenticateDeviceAsync(unitID, clientName), callback, state);
            }
        }

        public bool EndAuthenticateDevice(IAsyncResult result)
        {
            return EndTask<bool>("AuthenticateDevice", result);
        }

        public IAsyncResult BeginFactoryResetDevice(long unitID, AsyncCallback callback, object state)
        {
            using (var scope = new GLogScope())
            {
                LogClientName();
                scope.Log(unitID, "unitID");
                // Same shape as authentication: the reset task is unwrapped, and
                // EndFactoryResetDevice returns its bool.
                return BeginTask(() => CoreDeviceManager.Instance.FactoryResetDeviceAsync(unitID), callback, state);
            }
        }

        public bool EndFactoryResetDevice(IAsyncResult result)
        {
            return EndTask<bool>("FactoryResetDevice", result);
        }

        /// <summary>
        /// This setter and those after it hand one value straight to the device manager, which owns
        /// storing it; the service adds only logging and fault wrapping, so a change of rules
        /// belongs in the manager.
        /// </summary>
        public void SetDeviceFriendlyName(long unitId, string friendlyName)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(friendlyName, "friendlyName");
                    CoreDeviceManager.Instance.SetDeviceFriendlyName(unitId, friendlyName);
                }
                catch (Exception e)
                {
                    GLog.Error("SetDeviceFriendlyName failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void SetDeviceLanguagePacks(long unitId, List<string> locales)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // The whole locale list is passed on; the manager decides whether it replaces
                    // or adds to what the device has.
                    scope.Log(locales, "locales");
                    CoreDeviceManager.Instance.SetDeviceLanguagePacks(unitId, locales);
                }
                catch (Exception e)
                {
                    GLog.Error("SetDeviceLanguagePacks failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void SetDeviceRejectedMaps(long unitId, List<string> rejectedMaps)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(rejectedMaps, "rejectedMaps");
                    CoreDeviceManager.Instance.SetDeviceRejectedMaps(unitId, rejectedMaps);
                }
                catch (Exception e)
                {
                    GLog.Error("SetDeviceRejectedMaps failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void SetDeviceIsUpdateAutoStartEnabled(long unitId, bool isUpdateAutoStartEnabled)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(isUpdateAutoStartEnabled, "isUpdateAutoStartEnabled");
                    CoreDeviceManager.Instance.SetDeviceIsUpdateAutoStartEnabled(unitId, isUpdateAutoStartEnabled);
                }
                catch (Exception e)
                {
                    GLog.Error("SetDeviceIsUpdateAutoStartEnabled failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void SetDeviceCanSendUsageData(long unitId, bool canSendUsageData)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(canSendUsageData, "canSendUsageData");
                    CoreDeviceManager.Instance.SetDeviceCanSendUsageData(unitId, canSendUsageData);
                }
                catch (Exception e)
                {
                    GLog.Error("SetDeviceCanSendUsageData failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void SetDeviceShouldAlwaysBackup(long unitId, bool shouldAlwaysBackup)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(shouldAlwaysBackup, "shouldAlwaysBackup");
                    CoreDeviceManager.Instance.SetDeviceShouldAlwaysBackup(unitId, shouldAlwaysBackup);
                }
                catch (Exception e)
                {
                    GLog.Error("SetDeviceShouldAlwaysBackup failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void SetDeviceHasSeenActivityTrackerError(long unitId, bool hasSeenActivityTrackerError)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(hasSeenActivityTrackerError, "hasSeenActivityTrackerError");
                    CoreDeviceManager.Instance.SetDeviceHasSeenActivityTrackerError(unitId, hasSeenActivityTrackerError);
                }
                catch (Exception e)
                {
                    GLog.Error("SetDeviceHasSeenActivityTrackerError failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void SetDeviceHistoricalTransferRate(long unitId, double transferRate)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(transferRate, "transferRate");
                    CoreDeviceManager.Instance.SetDeviceHistoricalTransferRate(unitId, transferRate);
                }
                catch (Exception e)
                {
                    GLog.Error("SetDeviceHistoricalTransferRate failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        /// <summary>
        /// One operation serves every sync flag: setting chooses the flag and value is what it is
        /// set to.
        /// </summary>
        public void SetDeviceSyncSetting(long unitId, CoreSyncSetting setting, bool value)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(setting, "setting");
                    scope.Log(value, "value");
                    CoreDeviceManager.Instance.SetDeviceSyncSetting(unitId, setting, value);
                }
                catch (Exception e)
                {
                    GLog.Error("SetDeviceSyncSetting failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public List<CoreDeviceDto> GetAllDevices(bool includeUnsupported = false)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(includeUnsupported, "includeUnsupported");
                    // Each device becomes a new CoreDeviceDto, so the client gets a snapshot and
                    // not the manager's objects; includeUnsupported is passed on unchanged.
                    var result = CoreDeviceManager.Instance.GetAllDevices(includeUnsupported).Select(x => new CoreDeviceDto(x)).ToList();
                    scope.Log("Returning {0} devices.", result.Count);
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetAllDevices failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public List<CoreDeviceDto> GetNewDevices()
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    // Devices the manager reports as new, copied into DTOs; these are the units
                    // AcceptNewDevice and IgnoreDevice act on.
                    var result = CoreDeviceManager.Instance.GetNewDevices().Select(x => new CoreDeviceDto(x)).ToList();
                    scope.Log("Returning {0} new devices.", result.Count);
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetNewDevices failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public IAsyncResult BeginGetNewAntDevice(List<CoreDeviceDto> blacklist, AsyncCallback callback, object state)
        {
            using (var scope = new GLogScope())
            {
                LogClientName();
                // Only the count is logged, not the devices themselves.
                scope.Log(blacklist == null ? 0 : blacklist.Count, "blacklist count");
                // The search waits for a new ANT device; null when it is cancelled by a newer
                // search.
                return BeginTask(
                    () => Task.FromResult(CoreDeviceManager.Instance.GetNewAntDevice((blacklist ?? new List<CoreDeviceDto>()).Select(x => new CoreDevice(x).ToDeviceIdentifier()).ToList())),
                    callback,
                    state);
            }
        }

        /// <summary>
        /// Returns the device the search found, or null as noted in BeginGetNewAntDevice.
        /// </summary>
        public CoreDeviceDto EndGetNewAntDevice(IAsyncResult result)
        {
            return EndTask<CoreDeviceDto>("GetNewAntDevice", result);
        }

        public void ForgetDevice(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // Passed straight to the device manager, which owns what forgetting removes.
                    CoreDeviceManager.Instance.ForgetDevice(unitId);
                }
                catch (Exception e)
                {
                    GLog.Error("ForgetDevice failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public DateTime GetLastSoftwareCheckTime(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // Reads a timestamp the device manager keeps on the stored device; nothing is
                    // refreshed, so the value is whatever was last recorded. The two operations
                    // below work the same way for maps and sync.
                    var result = CoreDeviceManager.Instance.GetDevice(unitId).LastSoftwareUpdateCheckTime;
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetLastSoftwareCheckTime failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public DateTime GetLastMapCheckTime(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    var result = CoreDeviceManager.Instance.GetDevice(unitId).LastMapUpdateCheckTime;
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetLastMapCheckTime failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public DateTime GetLastSyncTime(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    var result = CoreDeviceManager.Instance.GetDevice(unitId).LastSyncTime;
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetLastSyncTime failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void RegisterContactForDevice(long unitId, string emailAddress, bool didOptIn)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // The email address is passed on but not logged; only the unit and the opt-in
                    // flag appear in the log.
                    scope.Log(didOptIn, "didOptIn");
                    // Runs on a pool thread; the new registration state reaches the clients
                    // through OnDevicesUpdated.
                    CoreDeviceManager.Instance.RegisterContactForDevice(unitId, emailAddress, didOptIn);
                }
                catch (Exception e)
                {
                    GLog.Error("RegisterContactForDevice failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void PostponeDeviceRegistration(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // Passed straight to the device manager; the registration state it changes is
                    // read back through the device.
                    CoreDeviceManager.Instance.PostponeDeviceRegistration(unitId);
                }
                catch (Exception e)
                {
                    GLog.Error("PostponeDeviceRegistration failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        /// <summary>
        /// Neither the FIT data nor the pass key is logged; the manager builds the device from
        /// these arguments.
        /// </summary>
        public CoreDeviceDto MigrateAntDevice(long unitId, DeviceMountPoint.StorageType storageType, byte[] fitData, byte[] passKey, string friendlyName, CoreDeviceRegistrationState registrationState)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(storageType, "storageType");
                    scope.Log(friendlyName, "friendlyName");
                    scope.Log(registrationState, "registrationState");
                    // The pass key is not logged. Null for a storage type that cannot be migrated.
                    CoreDevice device = CoreDeviceManager.Instance.MigrateAntDevice(unitId, storageType, fitData, passKey, friendlyName, registrationState);
                    // Null is passed through so the client can tell an unsupported storage type,
                    // which comes back as null, from a failure, which comes back as a fault.
                    return device == null ? null : new CoreDeviceDto(device);
                }
                catch (Exception e)
                {
                    GLog.Error("MigrateAntDevice failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public CoreDeviceDto MigrateXmlDevice(long unitId, string deviceXml, string friendlyName, CoreDeviceRegistrationState registrationState)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(friendlyName, "friendlyName");
                    scope.Log(registrationState, "registrationState");
                    // The device XML is handed to the manager unparsed and is not logged.
                    return new CoreDeviceDto(CoreDeviceManager.Instance.MigrateXmlDevice(unitId, deviceXml, friendlyName, registrationState));
                }
                catch (Exception e)
                {
                    GLog.Error("MigrateXmlDevice failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        [Obsolete("Method has been moved to MigrateXmlDevice")]
        public CoreDeviceDto MigrateDeviceInfo(long unitId, string deviceXml, string friendlyName, CoreDeviceRegistrationState registrationState)
        {
            // Kept on the wire for older clients; it does the same as MigrateXmlDevice.
            return MigrateXmlDevice(unitId, deviceXml, friendlyName, registrationState);
        }

        public void BeginRetrievingDeviceDetailsFromServer(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // The details arrive through OnDevicesUpdated; GetDeviceDetailRetrievalStatus
                    // tells whether the retrieval is still running.
                    CoreDeviceManager.Instance.UpdateDeviceDetailsAsync(unitId);
                }
                catch (Exception e)
                {
                    GLog.Error("BeginRetrievingDeviceDetailsFromServer failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public CoreDeviceDetailRetrievalStatus GetDeviceDetailRetrievalStatus(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // Returned as the manager gives it, without logging the status.
                    return CoreDeviceManager.Instance.GetDeviceDetailRetrievalStatus(unitId);
                }
                catch (Exception e)
                {
                    GLog.Error("GetDeviceDetailRetrievalStatus failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public IAsyncResult BeginGetSerialNumberAsync(long unitId, AsyncCallback callback, object state)
        {
            using (var scope = new GLogScope())
            {
                LogClientName();
                scope.Log(unitId, "unitId");
                // A serial number already fetched with the device details is used as it is;
                // otherwise the server is asked for it.
                return BeginTask(
                    () =>
                    {
                        CoreDevice device;
                        // The && stops before device is read when TryGetDevice found nothing, so
                        // an unknown unit and an empty serial number both fall through to the
                        // remote service.
                        bool known = CoreDeviceManager.Instance.TryGetDevice(unitId, out device) && !string.IsNullOrEmpty(device.SerialNumber);
                        // The remote call runs synchronously inside the Task.Run lambda on a pool
                        // thread; its answer is only returned, not saved on the device here.
                        return Task.FromResult(known ? device.SerialNumber : CoreRemoteService.Instance.GetDeviceSerialNumber(unitId));
                    },
                    callback,
                    state);
            }
        }

        public string EndGetSerialNumberAsync(IAsyncResult result)
        {
            return EndTask<string>("GetSerialNumberAsync", result);
        }

        public void DisablePing()
        {
            using (new GLogScope())
            {
                try
                {
                    LogClientName();
                    // Passed straight to the device manager; there is no matching operation in
                    // this part to turn pinging back on.
                    CoreDeviceManager.Instance.DisablePing();
                }
                catch (Exception e)
                {
                    GLog.Error("DisablePing failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public bool IsAntStickConnected(bool forceRefresh)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(forceRefresh, "forceRefresh");
                    // The detection library owns the ANT stick; a forced refresh asks the stick
                    // again before its status is read.
                    if (forceRefresh)
                    {
                        DeviceManager.Instance.UpdateAntStickStatus();
                    }

                    AntStickStatus status = DeviceManager.Instance.AntStickStatus;
                    scope.Log(status, "status");
                    // Only ConnectedAvailable counts as connected; every other status gives false,
                    // though the exact status is logged above.
                    return status == AntStickStatus.ConnectedAvailable;
                }
                catch (Exception e)
                {
                    GLog.Error("IsAntStickConnected failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        #endregion

        #region ICoreServiceContract: update discovery

        public List<CoreDeviceUpdateDto> GetDeviceUpdates(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // Only cached updates are returned; BeginRetrievingDeviceUpdatesFromServer and
                    // BeginRetrievingAppsUpdatesFromServer fill the caches.
                    CoreDevice device = CoreDeviceManager.Instance.GetDevice(unitId);
                    // Cached device updates are cast to ICoreInternalUpdate for ToDto and then to
                    // CoreDeviceUpdateDto; an update of any other kind would fail the call.
                    var result = CoreUpdateManager.Instance.GetDeviceUpdates(device, CacheBehavior.CacheOnly, true)
                        .Cast<ICoreInternalUpdate>().Select(x => (CoreDeviceUpdateDto)x.ToDto()).ToList();
                    // App updates are appended after the device updates, so device updates always
                    // come first in the list.
                    result.AddRange(CoreAppsManager.Instance.GetAppsUpdates(unitId));
                    scope.Log("Returning {0} device updates.", result.Count);
                    return result;
                }
                catch (CoreWebException wex)
                {
                    GLog.Error("GetDeviceUpdates failed.");
                    GLog.Error(wex);
                    throw new FaultException<CoreWebException>(wex);
                }
                catch (Exception e)
                {
                    GLog.Error("GetDeviceUpdates failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void BeginRetrievingDeviceUpdatesFromServer(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // The device is resolved here on the calling thread and the background work
                    // uses that object; a failing lookup comes back to the caller as a fault and
                    // nothing is queued.
                    CoreDevice device = CoreDeviceManager.Instance.GetDevice(unitId);

                    // Software and map updates are fetched on a pool thread when their check
                    // interval has passed; the retrieval errors reach every client through
                    // OnDeviceUpdateRetrievalFinished.
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            using (new GLogScope("CoreWcfService.BeginRetrievingDeviceUpdatesFromServer.BackgroundThread"))
                            {
                                try
                                {
                                    // CacheOrServer lets the manager go to the server; the
                                    // returned updates are dropped, since clients read them with
                                    // GetDeviceUpdates after the event.
                                    CoreUpdateManager.Instance.GetDeviceUpdates(device, CacheBehavior.CacheOrServer, true);
                                }
                                catch (Exception e)
                                {
                                    // The errors are also kept in the retrieval status read below.
                                    GLog.Warning("Failed to retrieve device updates.");
                                    GLog.Warning(e);
                                }

                                var status = CoreUpdateManager.Instance.GetDeviceUpdateRetrievalStatus(unitId);
                                // Read after the attempt whether or not it threw; an empty list
                                // tells clients the retrieval succeeded.
                                OnDeviceUpdateRetrievalFinished(unitId, status.Errors.ToList());
                            }
                        });
                }
                catch (Exception e)
                {
                    GLog.Error("BeginRetrievingDeviceUpdatesFromServer failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public CoreUpdateRetrievalStatus GetDeviceUpdateRetrievalStatus(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    var result = CoreUpdateManager.Instance.GetDeviceUpdateRetrievalStatus(unitId);
                    // Only IsRetrieving is logged; the errors go back to the client inside the
                    // status.
                    scope.Log(result.IsRetrieving, "isRetrieving");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetDeviceUpdateRetrievalStatus failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        #endregion

        #region ICoreServiceContract: update lifecycle

        public List<CoreUpdateDto> GetAllKnownUpdates()
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    // No narrowing cast here, so the list can hold every kind of update the
                    // manager knows, across all devices.
                    var result = CoreUpdateManager.Instance.GetAllKnownUpdates().Cast<ICoreInternalUpdate>().Select(x => x.ToDto()).ToList();
                    scope.Log("Returning {0} updates.", result.Count);
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetAllKnownUpdates failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public CoreUpdateDto GetUpdate(string updateKey)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKey, "updateKey");
                    // The manager builds this DTO itself; the readers below instead go through
                    // GetInternalUpdate, which checks the key with GAssert.
                    return CoreUpdateManager.Instance.GetUpdateDto(updateKey);
                }
                catch (Exception e)
                {
                    GLog.Error("GetUpdate failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public CoreUpdateStatusDto GetUpdateStatus(string updateKey)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKey, "updateKey");
                    // GetInternalUpdate checks the key before Status is read, and the status
                    // object is returned as the update holds it.
                    var result = GetInternalUpdate(updateKey).Status;
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetUpdateStatus failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public CoreUpdateOptionsDto GetUpdateOptions(string updateKey)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKey, "updateKey");
                    var result = GetInternalUpdate(updateKey).Options;
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("GetUpdateOptions failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public CoreUpdateDetailsDto GetUpdateDetails(string updateKey)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKey, "updateKey");
                    // Status, options and the update DTO come back together from
                    // GetUpdateDetailsDto.
                    return GetUpdateDetailsDto(updateKey);
                }
                catch (Exception e)
                {
                    GLog.Error("GetUpdateDetails failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public List<CoreUpdateDetailsDto> GetAllUpdateDetails(List<string> updateKeys)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKeys, "updateKeys");
                    // Details come back in the order of updateKeys. One unknown key fails the
                    // whole batch, since its missing update cannot produce a DTO, so the client
                    // gets a fault rather than a gap.
                    return updateKeys.Select(GetUpdateDetailsDto).ToList();
                }
                catch (Exception e)
                {
                    GLog.Error("GetAllUpdateDetails failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void StartUpdate(string updateKey, CoreUpdateOptionsDto options)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKey, "updateKey");
                    scope.Log(options, "options");
                    // The stages run on a task; progress reaches the clients through
                    // OnUpdateStatusChanged and OnDownloadProgress.
                    CoreUpdateManager.Instance.StartUpdate(updateKey, options);
                }
                catch (Exception e)
                {
                    GLog.Error("StartUpdate failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public bool StopUpdate(string updateKey)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKey, "updateKey");
                    // StopUpdate, CancelUpdate and DeleteUpdate all return the manager's bool
                    // unchanged, so a false answer is not a fault; only a thrown exception becomes
                    // one.
                    bool result = CoreUpdateManager.Instance.StopUpdate(updateKey);
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("StopUpdate failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public bool CancelUpdate(string updateKey)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKey, "updateKey");
                    bool result = CoreUpdateManager.Instance.CancelUpdate(updateKey);
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("CancelUpdate failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public bool DeleteUpdate(string updateKey)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKey, "updateKey");
                    bool result = CoreUpdateManager.Instance.DeleteUpdate(updateKey);
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("DeleteUpdate failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public List<CoreUnlockDto> ActivateMapUpdate(string updateKey, string partNumber = null)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKey, "updateKey");
                    scope.Log(partNumber, "partNumber");
                    // partNumber is null when the client leaves it out; the unlocks are returned
                    // as the manager built them, and web errors keep their CoreWebException type
                    // as in GetApplicationUpdate.
                    var result = CoreUpdateManager.Instance.ActivateMapUpdate(updateKey, partNumber);
                    scope.Log(result, "result");
                    return result;
                }
                catch (CoreWebException wex)
                {
                    GLog.Error("ActivateMapUpdate failed.");
                    GLog.Error(wex);
                    throw new FaultException<CoreWebException>(wex);
                }
                catch (Exception e)
                {
                    GLog.Error("ActivateMapUpdate failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void CompleteMapUpdate(string updateKey)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(updateKey, "updateKey");
                    // A finished map install is recorded like any device update: the device then
                    // lists the new map and the update is marked as a reinstall.
                    GAssert.IsTrue(() => CoreUpdateManager.Instance.GetUpdate(updateKey) is CoreMapUpdateDto, "No map update exists for key: {0}", updateKey);
                    CoreUpdateManager.Instance.CompleteDeviceUpdate(updateKey);
                }
                catch (Exception e)
                {
                    GLog.Error("CompleteMapUpdate failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        #endregion

        #region ICoreServiceContract: app store

        /// <summary>
        /// The value RetrieveAppsUpdates returns is not used; the finish action turns a null error
        /// into an empty list and one error into a one-item list, the shape
        /// OnDeviceUpdateRetrievalFinished carries for device updates.
        /// </summary>
        public void BeginRetrievingAppsUpdatesFromServer(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // The app updates join the device updates: GetDeviceUpdates lists them once
                    // OnDeviceUpdateRetrievalFinished has been sent.
                    RunInBackground("BeginRetrievingAppsUpdatesFromServer", () => CoreAppsManager.Instance.RetrieveAppsUpdates(unitId),
                        (result, error) => OnDeviceUpdateRetrievalFinished(unitId, error == null ? new List<CoreException>() : new List<CoreException> { error }));
                }
                catch (Exception e)
                {
                    GLog.Error("BeginRetrievingAppsUpdatesFromServer failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void BeginRetrievingDownloadedAppsFromServer(long unitId, AppType appType)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(appType, "appType");
                    // The downloaded apps go back only through the event; result is null when the
                    // retrieval threw, and error is set beside it.
                    RunInBackground("BeginRetrievingDownloadedAppsFromServer", () => CoreAppsManager.Instance.GetDownloadedApps(unitId, appType),
                        (result, error) => OnDownloadedAppsRetrievalFinished(unitId, result, error));
                }
                catch (Exception e)
                {
                    GLog.Error("BeginRetrievingDownloadedAppsFromServer failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void BeginRetrievingAppsIconsFromServer(List<string> appIds)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(appIds, "appIds");
                    // appIds is captured by the closure and sent back with the icons, so clients
                    // can match the answer to their request.
                    RunInBackground("BeginRetrievingAppsIconsFromServer", () => CoreAppsManager.Instance.GetAppsIcons(appIds),
                        (result, error) => OnAppsIconsRetrievalFinished(appIds, result, error));
                }
                catch (Exception e)
                {
                    GLog.Error("BeginRetrievingAppsIconsFromServer failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void BeginInstallApps(InstallAppsRequest installAppsRequest)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(installAppsRequest, "installAppsRequest");
                    // The whole request is sent back with the event; the result is null when
                    // InstallApps threw.
                    RunInBackground("BeginInstallApps", () => CoreAppsManager.Instance.InstallApps(installAppsRequest),
                        (result, error) => OnInstallAppsFinished(installAppsRequest, result, error));
                }
                catch (Exception e)
                {
                    GLog.Error("BeginInstallApps failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public AppsResponse GetInstalledApps(GetInstalledAppsRequest request)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(request.Device.UnitId, "unitId");
                    // Runs on the WCF call thread. Only the unit id of the request's device is
                    // used; a missing request or device throws at the log line and comes back as a
                    // CoreException fault.
                    return CoreAppsManager.Instance.GetInstalledApps(request.Device.UnitId);
                }
                catch (Exception e)
                {
                    GLog.Error("GetInstalledApps failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public AppsResponse UpdateInstalledApps(UpdateInstalledAppsRequest request)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(request.Device.UnitId, "unitId");
                    // The whole request goes to the manager, which uses more of it than the unit
                    // id that is logged.
                    return CoreAppsManager.Instance.UpdateInstalledApps(request);
                }
                catch (Exception e)
                {
                    GLog.Error("UpdateInstalledApps failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public void GetAppsAutoUpdateFromServer(long unitId)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    // Returns nothing to the caller; the setting arrives through
                    // OnAppsAutoUpdateRetrievalFinished, with result false when the retrieval
                    // threw, since that is default(bool).
                    RunInBackground("GetAppsAutoUpdateFromServer", () => CoreAppsManager.Instance.GetAppsAutoUpdate(unitId),
                        (result, error) => OnAppsAutoUpdateRetrievalFinished(unitId, result, error));
                }
                catch (Exception e)
                {
                    GLog.Error("GetAppsAutoUpdateFromServer failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        public bool SetAppsAutoUpdate(long unitId, bool autoUpdate)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(autoUpdate, "autoUpdate");
                    // Setting the value runs on the call thread and returns the manager's answer
                    // directly.
                    bool result = CoreAppsManager.Instance.SetAppsAutoUpdate(unitId, autoUpdate);
                    scope.Log(result, "result");
                    return result;
                }
                catch (Exception e)
                {
                    GLog.Error("SetAppsAutoUpdate failed.");
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        #endregion

        #region App store events

        internal void OnInstallAppsFinished(InstallAppsRequest request, List<InstallAppsResponse> result, CoreException error)
        {
            using (var scope = new GLogScope(GLogLevel.Info))
            {
                // error?.Message logs null on success instead of throwing; the result itself is
                // not logged.
                scope.Log(error?.Message, "error");
                // The same arguments go to every registered client through ForEachClient, which
                // the three event methods below also use.
                ForEachClient("OnInstallAppsFinished", client =>
                {
                    GLog.Debug("Sending \"OnInstallAppsFinished\" event to client {0}.", GetClientName(client));
                    client.OnInstallAppsFinished(request, result, error);
                });
            }
        }

        internal void OnDownloadedAppsRetrievalFinished(long unitId, List<AppItem> result, CoreException error)
        {
            using (var scope = new GLogScope(GLogLevel.Info))
            {
                scope.Log(unitId, "unitId");
                // Only the unit and error message are logged, not the app list.
                scope.Log(error?.Message, "error");
                ForEachClient("OnDownloadedAppsRetrievalFinished", client =>
                {
                    GLog.Debug("Sending \"OnDownloadedAppsRetrievalFinished\" event to client {0}.", GetClientName(client));
                    client.OnDownloadedAppsRetrievalFinished(unitId, result, error);
                });
            }
        }

        internal void OnAppsAutoUpdateRetrievalFinished(long unitId, bool result, CoreException error)
        {
            using (var scope = new GLogScope(GLogLevel.Info))
            {
                scope.Log(unitId, "unitId");
                // The bool result is sent but not logged, so the log shows only whether an error
                // came back.
                scope.Log(error?.Message, "error");
                ForEachClient("OnAppsAutoUpdateRetrievalFinished", client =>
                {
                    GLog.Debug("Sending \"OnAppsAutoUpdateRetrievalFinished\" event to client {0}.", GetClientName(client));
                    client.OnAppsAutoUpdateRetrievalFinished(unitId, result, error);
                });
            }
        }

        internal void OnAppsIconsRetrievalFinished(List<string> appIds, List<AppIcon> result, CoreException error)
        {
            using (var scope = new GLogScope(GLogLevel.Info))
            {
                // The requested ids and icons are sent but not logged.
                scope.Log(error?.Message, "error");
                ForEachClient("OnAppsIconsRetrievalFinished", client =>
                {
                    GLog.Debug("Sending \"OnAppsIconsRetrievalFinished\" event to client {0}.", GetClientName(client));
                    client.OnAppsIconsRetrievalFinished(appIds, result, error);
                });
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs work on a pool thread and always hands its result, or the error that stopped it,
        /// to the finished action, so the client waiting for the callback is never left hanging.
        /// </summary>
        private static void RunInBackground<TResult>(string operation, Func<TResult> work, Action<TResult, CoreException> finished)
        {
            ThreadPool.QueueUserWorkItem(
                delegate
                {
                    using (new GLogScope("CoreWcfService." + operation + ".BackgroundThread"))
                    {
                        // This is what finished receives when work throws: null for a list or
                        // object, false for a bool.
                        TResult result = default(TResult);
                        CoreException error = null;
                        try
                        {
                            result = work();
                        }
                        catch (Exception e)
                        {
                            GLog.Warning("{0} failed.", operation);
                            GLog.Warning(e);
                            // A thrown CoreException keeps its type; anything else is wrapped, so
                            // finished always receives a CoreException or null.
                            error = e as CoreException ?? new CoreException(e);
                        }

                        // Called outside the try, so an exception thrown by finished itself is not
                        // caught here and leaves the work item.
                        finished(result, error);
                    }
                });
        }

        /// <summary>
        /// Starts an AsyncPattern operation: the work runs on a pool thread, the returned task
        /// carries the WCF state, and the callback is called once the task has finished.
        /// </summary>
        private static IAsyncResult BeginTask<TResult>(Func<Task<TResult>> work, AsyncCallback callback, object state)
        {
            // TaskWithState gives the task the state WCF passed in, so the returned IAsyncResult
            // carries that state for the End call.
            Task<TResult> task = TaskWithState(Task.Run(work), state);
            if (callback != null)
            {
                // The callback receives the task itself as its IAsyncResult. ExecuteSynchronously
                // runs it on the thread that completed the task, and CancellationToken.None means
                // it is never skipped; with no callback, the caller is left to wait on the result
                // itself.
                task.ContinueWith(t => callback(t), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            return task;
        }

        /// <summary>
        /// Ends an AsyncPattern operation. A fault raised by the work is passed on; any other error
        /// becomes a FaultException&lt;CoreException&gt;, as in the other operations.
        /// </summary>
        private static TResult EndTask<TResult>(string operation, IAsyncResult result)
        {
            using (var scope = new GLogScope())
            {
                try
                {
                    // The cast needs the IAsyncResult to be the Task<TResult> BeginTask returned,
                    // so each End method must use its Begin's result type.
                    // GetAwaiter().GetResult() blocks until the task ends and rethrows the work's
                    // own exception, not an AggregateException, so the catches below see its real
                    // type.
                    TResult value = ((Task<TResult>)result).GetAwaiter().GetResult();
                    scope.Log(value, operation);
                    return value;
                }
                catch (FaultException)
                {
                    // A fault raised by the work is rethrown as it is, so its detail type reaches
                    // the client unchanged.
                    throw;
                }
                catch (Exception e)
                {
                    GLog.Error("{0} failed.", operation);
                    GLog.Error(e);
                    throw new FaultException<CoreException>(new CoreException(e));
                }
            }
        }

        private static ICoreInternalUpdate GetInternalUpdate(string updateKey)
        {
            // The as cast gives null both for an unknown key and for an update that does not
            // implement ICoreInternalUpdate, and the assert message names only the key.
            var update = CoreUpdateManager.Instance.GetUpdate(updateKey) as ICoreInternalUpdate;
            GAssert.IsNotNull(() => update, "No update exists for key: {0}", updateKey);
            return update;
        }

        private static CoreUpdateDetailsDto GetUpdateDetailsDto(string updateKey)
        {
            var update = GetInternalUpdate(updateKey);
            // Bundles the update's DTO with its Status and Options as they are when read.
            return new CoreUpdateDetailsDto { Update = update.ToDto(), Status = update.Status, Options = update.Options };
        }

        #endregion

        #region Mono: clients and fault replies

        /// <summary>
        /// Tells registered clients apart by their session. Under Mono every call hands out a new
        /// callback object, and such an object does not even equal itself, while the session id
        /// stays the same for the whole session.
        /// </summary>
        private sealed class ClientComparer : IEqualityComparer<ICoreServiceCallbackContract>
        {
            /// <summary>
            /// One shared instance serves every lookup; the comparer holds no state.
            /// </summary>
            internal static readonly ClientComparer Instance = new ClientComparer();

            public bool Equals(ICoreServiceCallbackContract x, ICoreServiceCallbackContract y)
            {
                // Checked first so a reference match needs no channel access, and two nulls count
                // as equal.
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                string session = SessionOf(x);
                // A null session is never equal, so two clients whose sessions cannot be read
                // differ unless they are the same object; e.g. two proxies with session "s1" are
                // equal, two disposed proxies are not.
                return session != null && session == SessionOf(y);
            }

            public int GetHashCode(ICoreServiceCallbackContract client)
            {
                // Clients without a readable session all hash like the empty string; Equals still
                // tells them apart, so they only share a bucket, and equal clients always hash
                // alike because they share a session id.
                return (SessionOf(client) ?? string.Empty).GetHashCode();
            }

            private static string SessionOf(ICoreServiceCallbackContract client)
            {
                try
                {
                    // The cast relies on the callback object also being an IContextChannel; a
                    // disposed channel throws on SessionId and is treated as having no session.
                    return client == null ? null : ((IContextChannel)client).SessionId;
                }
                catch (ObjectDisposedException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Under Mono a duplex client matches a reply to its call by the reply action only, so a
        /// fault sent with any other action leaves the call waiting. This handler sends every fault
        /// with the action of the reply the client waits for (request action + "Response").
        /// </summary>
        private sealed class FaultReplyBehavior : IServiceBehavior, IErrorHandler
        {
            /// <summary>
            /// Nothing is added to the bindings; the behavior acts only when dispatchers are built.
            /// </summary>
            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                // Adds this handler to every channel dispatcher of the host, so faults from every
                // endpoint get the reply action; this runs while the host opens, so the behavior
                // must be added before then.
                foreach (ChannelDispatcherBase dispatcher in serviceHostBase.ChannelDispatchers)
                {
                    ((ChannelDispatcher)dispatcher).ErrorHandlers.Add(this);
                }
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }

            public bool HandleError(Exception error)
            {
                // False tells WCF the error is not handled, so its default handling still applies;
                // this handler only changes the fault message.
                return false;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                OperationContext context = OperationContext.Current;
                // Without incoming headers there is no action to answer, so the fault WCF built is
                // left unchanged.
                if (context == null || context.IncomingMessageHeaders == null)
                {
                    return;
                }

                // An exception that is no fault becomes the receiver fault that WCF would send.
                FaultException faultException = error as FaultException ?? new FaultException(
                    new FaultReason(error.Message),
                    FaultCode.CreateReceiverFaultCode("InternalServiceFault", "http://schemas.microsoft.com/net/2005/12/windowscommunicationfoundation/dispatcher"));
                // The fault is sent with the request's action plus "Response"; e.g. a request
                // action ending in GetDevice gets a fault ending in GetDeviceResponse, which the
                // waiting Mono client accepts. A FaultException<T> keeps its detail, because
                // CreateMessageFault writes it into the message.
                fault = Message.CreateMessage(version, faultException.CreateMessageFault(), context.IncomingMessageHeaders.Action + "Response");
            }
        }

        #endregion
    }
}
