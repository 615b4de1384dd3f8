using System;
using System.Collections.Generic;
using System.ServiceModel;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Sync;
using Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreService
{
    /// <summary>
    /// Service provided to host CoreDotNet functions through WCF.
    /// </summary>
    public sealed partial class CoreWcfService : ICoreServiceContract
    {
        #region ICoreServiceContract

        /// <summary>
        ///   Starts the process to retrieve a social profile from the server.
        /// </summary>
        /// <param name="unitId">Unit ID of the device for which to retrieve the social profile.</param>
        public void BeginRetrievingSocialProfileFromServer(long unitId)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");

                    // The device is looked up once here and handed to the delegate, so the request
                    // works on the device object as it was when the call arrived.
                    CoreDevice device = CoreDeviceManager.Instance.GetDevice(unitId);
                    var requestDelegate = new GetSocialProfileDelegate(device);
                    var serverRequest = new CoreServerRequest<CoreSocialProfileDto>(requestDelegate);
                    // Handlers are attached before the request starts so a request that completes
                    // or fails at once still reports through them.
                    serverRequest.RequestComplete += OnSocialProfileRetrievalComplete;
                    serverRequest.RequestFailed += OnSocialProfileRetrievalFailed;

                    // Ignore results, callback events will be used to report results.
                    serverRequest.PerformAsyncRequest();
                }
                catch (Exception ex)
                {
                    GLog.Error("BeginRetrievingSocialProfileFromServer failed.");
                    GLog.Error(ex);

                    // Every failure is logged and then rethrown as a typed fault, so the client
                    // gets a CoreException detail instead of a generic WCF fault. The exception
                    // that only reports the async request's launch is caught here; later failures
                    // arrive through the RequestFailed handler.
                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Gets the sync statuses for the requested device ID.
        /// </summary>
        /// <param name="unitId">The device unit ID.</param>
        /// <returns>A list of CoreSyncStatusDto.</returns>
        public List<CoreSyncStatusDto> GetSyncStatusesForDevice(long unitId)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");

                    // The list comes straight from the sync manager; this method adds only logging
                    // and fault wrapping.
                    return CoreSyncManager.Instance.GetSyncStatusesForDevice(unitId);
                }
                catch (Exception ex)
                {
                    GLog.Error("GetSyncStatusesForDevice failed.");
                    GLog.Error(ex);

                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Gets the sync status for the provided device ID and sync type.
        /// </summary>
        /// <param name="unitId">The device unit ID.</param>
        /// <param name="type">The sync type.</param>
        /// <returns>A CoreSyncStatusDto.</returns>
        public CoreSyncStatusDto GetSyncStatus(long unitId, CoreSyncType type)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(type, "type");

                    // The third argument is passed as null, so the status is looked up by unit ID
                    // and sync type alone.
                    return CoreSyncManager.Instance.GetSyncStatus(unitId, type, null);
                }
                catch (Exception ex)
                {
                    GLog.Error("GetSyncStatus failed.");
                    GLog.Error(ex);

                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Starts syncing with the device specified by the provided unit ID.
        /// </summary>
        /// <param name="unitId">The device unit ID (as a hexadecimal number).</param>
        /// <param name="userInitiated">Flag indicating that sync was started by the user.</param>
        /// <param name="updateFirmware">Flag indicating whether to update device firmware.</param>
        /// <returns>True if the sync started sucessfully.</returns>
        /// <exception cref="FaultException{CoreException}">
        /// WCF error resulting from WCF/network problem or from CoreService error.
        /// </exception>
        public bool StartSync(long unitId, bool userInitiated, bool updateFirmware)
        {
            // Unlike the other operations, this one neither logs the client name nor the unit ID,
            // so a failed StartSync leaves only the error lines in the log.
            using (new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    return CoreDeviceManager.Instance.StartSync(unitId, userInitiated, updateFirmware);
                }
                catch (Exception ex)
                {
                    GLog.Error("StartSync failed.");
                    GLog.Error(ex);

                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Get the connect account associated with the provided unit ID.
        /// </summary>
        /// <param name="unitId">The device unit ID.</param>
        /// <returns>The connect account.</returns>
        public CoreConnectAccountDto GetConnectAccount(long unitId)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");

                    // Construct a delegate that will be called by CoreServerRequest.PerformRequest
                    var requestDelegate = new GetConnectAccountDelegate(unitId);
                    var request = new CoreServerRequest<CoreConnectAccountDto>(requestDelegate);

                    // PerformRequest blocks until the server answers, so the WCF caller waits for
                    // the account or for a fault.
                    return request.PerformRequest();
                }
                catch (Exception ex)
                {
                    GLog.Error("GetConnectAccount failed.");
                    GLog.Error(ex);

                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Sending wellness data to connect
        /// </summary>
        /// <param name="unitId">The device unit ID.</param>
        /// <param name="wellnessData">data to send to connect.</param>
        /// <returns>True if successful.</returns>
        public bool SendWellnessDataToConnect(long unitId, CoreWellnessDataDto wellnessData)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(wellnessData, "wellnessData");

                    // Construct a delegate that will be called by CoreServerRequest.PerformRequest
                    var requestDelegate = new SendWellnessDataDelegate(unitId, wellnessData);
                    var request = new CoreServerRequest<bool>(requestDelegate);

                    return request.PerformRequest();
                }
                catch (Exception ex)
                {
                    GLog.Error("SendWellnessDataToConnect failed.");
                    GLog.Error(ex);

                    // Only this operation calls KeepAlive(false) on failure, which releases device
                    // IO when sending wellness data fails. Any change to how device IO is held
                    // must keep this path in step.
                    CoreDeviceIO.Instance.KeepAlive(false);
                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Sending timezone to connect
        /// </summary>
        /// <param name="unitId">The device unit ID.</param>
        public void SendTimezoneToConnect(long unitId)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");

                    // Construct a delegate that will be called by CoreServerRequest.PerformRequest
                    var requestDelegate = new SetTimezoneOnConnectDelegate(unitId);
                    // The bool result is never read, because the request below runs without
                    // waiting.
                    var request = new CoreServerRequest<bool>(requestDelegate);
                    // For this function, we do not wish to wait for a return response
                    // and we know device IO is already closed.
                    // Fire and forget
                    request.PerformAsyncRequest();
                }
                catch (Exception ex)
                {
                    GLog.Error("SendTimezoneToConnect failed.");
                    GLog.Error(ex);

                    // Do not call Close on DeviceIO. WhenSendTimezoneToConnect is called by
                    // external services so they manage of the state of DeviceIO connection
                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Getting wellness data from connect
        /// </summary>
        /// <param name="unitId">The device unit ID.</param>
        /// <returns>wellness data if successful, null if failure.</returns>
        public CoreWellnessDataDto GetWellnessDataFromConnect(long unitId)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");

                    // Construct a delegate that will be called by CoreServerRequest.PerformRequest
                    var requestDelegate = new GetWellnessDataDelegate(unitId);
                    var request = new CoreServerRequest<CoreWellnessDataDto>(requestDelegate);
                    // The request's result is returned as is, so whatever PerformRequest yields on
                    // failure reaches the caller unchanged unless it throws.
                    return request.PerformRequest();
                }
                catch (Exception ex)
                {
                    GLog.Error("GetWellnessDataFromConnect failed.");
                    GLog.Error(ex);
                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }


        /// <summary>
        ///   Get an authenticated version of the given URL so that the user
        ///   will be automatically logged into connect.
        /// </summary>
        /// <param name="unitId">The device unit ID.</param>
        /// <returns>The authenticated URL for the given URL.</returns>
        public string GetAuthenticatedConnectUrl(long unitId)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");

                    // Construct a delegate that will be called by CoreServerRequest.PerformRequest
                    var requestDelegate = new GetWebTokenDelegate(unitId);
                    var request = new CoreServerRequest<WebTokenResponse>(requestDelegate);
                    // PerformRequest must return a response object, because WebToken is read from
                    // it with no null check. A null response ends up as a fault.
                    string webToken = request.PerformRequest().WebToken;
                    // The token is appended without encoding. With a token of "abc" the result is
                    // the Connect base URL joined with "dashboard?web_token=abc".
                    return GUrl.SafeCombine(CoreOverride.ConnectBaseUrl, "dashboard?web_token=" + webToken);
                }
                catch (Exception ex)
                {
                    GLog.Error("GetAuthenticatedConnectUrl failed.");
                    GLog.Error(ex);

                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Set or unset the server recognized retired status for the provided device.
        /// </summary>
        /// <param name="isRetired">Whether the unit should be set retired or unretired.</param>
        /// <param name="unitId">The device unit ID.</param>
        /// <returns>True if successful, else false.</returns>
        public bool SetDeviceRetiredStatusOnConnect(bool isRetired, long unitId)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(isRetired, "isRetired");
                    scope.Log(unitId, "unitId");

                    CoreOAuthDto oauth;
                    // Without a stored OAuth token the device is flagged as needing OAuth before
                    // the exception is thrown. The flag is therefore set even though the caller
                    // only sees a fault.
                    if (!OAuthUtilities.RetrieveOAuth(unitId, out oauth))
                    {
                        // This flag stays set after the fault, so the device keeps asking for
                        // reauthorization until a new token is stored.
                        CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, true);
                        // If we do not have an OAuth token for the device, devices cannot be fetched from connect
                        throw new CoreException("No OAuth token stored for device", "device oauth");
                    }

                    // Construct a delegate that will be called by CoreServerRequest.PerformRequest
                    var requestDelegate = new SetDeviceRetiredStatusDelegate(isRetired, unitId, oauth);
                    var request = new CoreServerRequest<bool>(requestDelegate);
                    // Here the server's bool answer is the return value, so false means the server
                    // did not accept the change, not that the call failed.
                    return request.PerformRequest();
                }
                catch (Exception ex)
                {
                    GLog.Error("SetDeviceRetiredStatusOnConnect failed.");
                    GLog.Error(ex);

                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Sets whether or not the device has been setup with a Wifi network on Connect
        /// </summary>
        /// <param name="unitId">The device unit ID.</param>
        /// <param name="isWifiSetup">The wifi setup status of the device to save.</param>
        /// <returns>Whether the server recognized the wifi setup status of the device.</returns>
        public bool SetDeviceWifiStatusOnConnect(long unitId, bool isWifiSetup)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(isWifiSetup, "isWifiSetup");
                    scope.Log(unitId, "unitId");

                    CoreOAuthDto oauth;
                    if (!OAuthUtilities.RetrieveOAuth(unitId, out oauth))
                    {
                        CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, true);
                        // If we do not have an OAuth token for the device, devices cannot be fetched from connect
                        throw new CoreException("No OAuth token stored for device", "device oauth");
                    }

                    // Construct a delegate that will be called by CoreServerRequest.PerformRequest
                    var requestDelegate = new SetDeviceWifiStatusDelegate(unitId, oauth, isWifiSetup);
                    var request = new CoreServerRequest<bool>(requestDelegate);
                    // As with the retired status, the server's answer is passed through, and a
                    // missing token has already been turned into a fault above.
                    return request.PerformRequest();
                }
                catch (Exception ex)
                {
                    GLog.Error("SetDeviceWifiStatusOnConnect failed.");
                    GLog.Error(ex);

                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Deletes device from connect
        /// </summary>
        /// <param name="unitId">The device unit ID.</param>
        /// <returns>True if successful.</returns>
        public bool DeleteDeviceFromConnect(long unitId)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");

                    CoreOAuthDto oauth;
                    if (!OAuthUtilities.RetrieveOAuth(unitId, out oauth))
                    {
                        CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, true);
                        // If we do not have an OAuth token for the device, devices cannot be deleted from connect
                        throw new CoreException("No OAuth token stored for device", "device oauth");
                    }

                    // Construct a delegate that will be called by CoreServerRequest.PerformRequest
                    var requestDelegate = new DeleteDeviceFromConnectDelegate(unitId, oauth);
                    var request = new CoreServerRequest<bool>(requestDelegate);

                    // A false return means the server refused the delete; a missing token or a
                    // transport error becomes a fault instead.
                    return request.PerformRequest();
                }
                catch (Exception ex)
                {
                    GLog.Error("DeleteDeviceFromConnect failed.");
                    GLog.Error(ex);

                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        /// <summary>
        ///   Sets the language for the device on connect
        /// </summary>
        /// <param name="unitId">The device unit ID.</param>
        /// <param name="language">The language of the device.</param>
        /// <returns>Whether the server recognized the language was saved.</returns>
        public bool SetDeviceLanguageOnConnect(long unitId, CoreConstants.ConnectDeviceLanguage language)
        {
            using (var scope = new GLogScope(GLogLevel.Medium))
            {
                try
                {
                    LogClientName();
                    scope.Log(unitId, "unitId");
                    scope.Log(language, "language");

                    CoreOAuthDto oauth;
                    if (!OAuthUtilities.RetrieveOAuth(unitId, out oauth))
                    {
                        CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, true);
                        // If we do not have an OAuth token for the device, devices cannot be fetched from connect
                        throw new CoreException("No OAuth token stored for device", "device oauth");
                    }

                    var requestDelegate = new SetDeviceLanguageOnConnectDelegate(unitId, oauth, language);
                    // The byte result is ignored. Success here means only that PerformRequest did
                    // not throw, which is why true is returned at once after it.
                    var request = new CoreServerRequest<byte>(requestDelegate);

                    request.PerformRequest();
                    // True is fixed, unlike the other Set operations, which pass on the server's
                    // answer.
                    return true;
                }
                catch (Exception ex)
                {
                    GLog.Error("SetDeviceLanguageOnConnect failed.");
                    GLog.Error(ex);

                    throw new FaultException<CoreException>(new CoreException(ex));
                }
            }
        }

        #endregion
    }
}
