/*
 * View model for one newly detected device: it decides whether the device can be added and then
 * drives the add flow through a chain of modal dialogs. SetupDevice sets the compatibility state
 * and may start a server lookup of device details, whose results come back through the
 * DevicesUpdated handler. AddDeviceCommand starts AddDevice, which handles ANT pairing for some
 * devices, then CompleteAddDevice picks a login, link-or-skip, or register path. Every path that
 * adds the device goes through AcceptDevice. DisableButtons is the shared in-progress flag: cancel
 * and failure paths set it back to false, while successful paths leave it set. Cleanup must be
 * called to detach the service and connectivity handlers added in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
// Client.Core has a DispatcherHelper of its own; this code keeps MVVM Light's.
using DispatcherHelper = GalaSoft.MvvmLight.Threading.DispatcherHelper;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.renu.Sync;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.NewDevice
{
    /// <summary>
    /// Implements ICleanup because the constructor subscribes to events on CoreService.Instance and
    /// GInternet, which outlive this item. Without Cleanup, those subscriptions would keep this
    /// instance reachable and still reacting to service and connectivity events.
    /// </summary>
    public class NewDeviceItemViewModel : NotifyOnUIThreadViewModelBase, ICleanup
    {
        private string m_notCompatibleLink;
        private bool m_Compatible;
        private bool m_isUnsupportedDorlerenMode;
        private bool m_isGettingDeviceDetails;
        private bool m_disableButtons;
        /// <summary>
        /// Comes from the constructor's added argument and is only written through the DeviceAdded
        /// property.
        /// </summary>
        private bool m_deviceAdded;
        private readonly CoreService m_service;
        private readonly IDeviceRepository m_deviceRepo;
        private readonly IUpdateRepository m_updateRepo;
        private readonly IModalService m_modalService;
        private readonly IDeviceIO m_deviceIO;
        /// <summary>
        /// Kept in a field so that the first-sync dialog the UI-thread lambda in ShowFirstSync
        /// navigates to is the same instance that was created just before.
        /// </summary>
        private FirstSyncViewModel m_firstSyncVM;

        public RelayCommand AddDeviceCommand { get; private set; }

        public IClientDeviceInfo Device { get; private set; }

        public string NotCompatibleLink
        {
            get { return m_notCompatibleLink; }
            set
            {
                m_notCompatibleLink = value;
                RaisePropertyChanged(() => NotCompatibleLink);
            }
        }

        public bool Compatible
        {
            get { return m_Compatible; }
            set
            {
                m_Compatible = value;
                RaisePropertyChanged(() => Compatible);
            }
        }

        public bool IsUnsupportedDorlerenMode
        {
            get { return m_isUnsupportedDorlerenMode; }
            set
            {
                m_isUnsupportedDorlerenMode = value;
                RaisePropertyChanged(() => IsUnsupportedDorlerenMode);
            }
        }

        /// <summary>
        /// Written by SetupDevice and ServiceOnDevicesUpdated. CompatibilityMessage has no setter,
        /// so code that writes this field must raise PropertyChanged for CompatibilityMessage by
        /// hand, as ServiceOnDevicesUpdated does.
        /// </summary>
        private string m_customCompatibilityMessage;

        /// <summary>
        /// Gets the compatibility message to display.
        /// </summary>
        public string CompatibilityMessage
        {
            get
            {
                // Null, empty or whitespace-only text falls back to the generic resource. For
                // example, "   " shows Resources.DeviceNotCompatible, while a server message is
                // shown as is.
                if (string.IsNullOrWhiteSpace(m_customCompatibilityMessage))
                {
                    return Resources.DeviceNotCompatible;
                }

                return m_customCompatibilityMessage;
            }
        }

        public bool IsGettingDeviceDetails
        {
            get { return m_isGettingDeviceDetails; }
            set
            {
                m_isGettingDeviceDetails = value;
                RaisePropertyChanged(() => IsGettingDeviceDetails);
            }
        }

        public bool DisableButtons
        {
            get { return m_disableButtons; }
            set
            {
                m_disableButtons = value;
                RaisePropertyChanged(() => DisableButtons);
                // The command's CanExecute predicate is !DisableButtons, so bound buttons only
                // re-query it when this notification is raised.
                AddDeviceCommand.RaiseCanExecuteChanged();
            }
        }

        public bool DeviceAdded
        {
            get { return m_deviceAdded; }
            set
            {
                m_deviceAdded = value;
                RaisePropertyChanged(() => DeviceAdded);
            }
        }

        /// <summary>
        /// Gets a value indicating whether internet is connected
        /// </summary>
        public bool InternetConnected
        {
            // Read live on each get. Change notifications for it are raised from
            // InternetConnectionChanged.
            get { return GInternet.IsConnected; }
        }

        /// <summary>
        /// All five dependencies are asserted non-null before anything is stored. The service is
        /// taken from the CoreService singleton rather than injected.
        /// </summary>
        public NewDeviceItemViewModel(
            IClientDeviceInfo device,
            IDeviceRepository deviceRepo,
            IUpdateRepository updateRepo,
            bool added,
            IModalService modalService,
            IDeviceIO io)
        {
            GAssert.ArgumentIsNotNull(() => device, "device");
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => io, "io");

            Device = device;
            m_deviceRepo = deviceRepo;
            m_updateRepo = updateRepo;
            m_modalService = modalService;
            m_service = CoreService.Instance;
            m_deviceIO = io;

            DeviceAdded = added;

            // keepTargetAlive makes MVVM Light hold the action and the predicate strongly rather
            // than through weak references, so the predicate closure is not collected while the
            // command exists.
            AddDeviceCommand = new RelayCommand(AddDevice, () => !DisableButtons, keepTargetAlive: true);

            // Both subscriptions are undone in Cleanup. These handlers run on whatever thread
            // raises the events.
            m_service.DevicesUpdated += ServiceOnDevicesUpdated;
            GInternet.IsConnectedChanged += InternetConnectionChanged;

            // Assume device is compatible until we find out otherwise
            Compatible = true;
        }

        #region ICleanup

        /// <summary>
        /// Detaches the two constructor subscriptions. The social-profile handler is not detached
        /// here because it removes itself when it runs.
        /// </summary>
        public override void Cleanup()
        {
            m_service.DevicesUpdated -= ServiceOnDevicesUpdated;
            GInternet.IsConnectedChanged -= InternetConnectionChanged;

            base.Cleanup();
        }

        #endregion

        /// <summary>
        /// Setup method.
        /// </summary>
        /// <returns>True if we are to proceed adding it, false if not.</returns>
        public bool SetupDevice()
        {
            try
            {
                // Asks the service whether a detail lookup for this unit is already running, so
                // that a repeated call does not start a second one.
                IsGettingDeviceDetails = m_service.GetDeviceDetailRetrievalStatus(Device.UnitID).IsRetrieving;
                if (!IsGettingDeviceDetails)
                {
                    // Not already retrieving, this is a new device, start it up.
                    if (string.IsNullOrEmpty(Device.SerialNumber) || string.IsNullOrEmpty(Device.GraphicPath))
                    {
                        // The flag is set before the request starts so the UI shows progress at
                        // once. A lookup is started only when the serial number or graphic path is
                        // missing. Its outcome arrives later through ServiceOnDevicesUpdated.
                        IsGettingDeviceDetails = true;
                        m_service.BeginRetrievingDeviceDetailsFromServer(Device.UnitID);
                    }
                }

                // The checks run in order: blocked market segments first, then a missing mount
                // point, then internal-flash storage. For example, an internal-flash device in the
                // Wellness segment gets the one-time download instructions and
                // IsUnsupportedDorlerenMode, while the same device in Meca stays compatible. Only
                // the constructor sets Compatible to true, so a false result persists across later
                // calls.
                if (Device.MarketSegment == CoreMarketSegment.Cachink ||
                    Device.MarketSegment == CoreMarketSegment.Unknown ||
                    Device.MarketSegment == CoreMarketSegment.Training)
                {
                    Compatible = false;
                }
                else if (Device.MountPoint == null)
                {
                    GLog.Error("Error getting details for device {0}; mount point is null", Device.UnitID);
                    Compatible = false;
                }
                else
                {

                    if (Device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.internalFlash &&
                        Device.MarketSegment != CoreMarketSegment.Meca)
                    {
                        m_customCompatibilityMessage = Resources.DownloadOnetimeInstructions;
                        IsUnsupportedDorlerenMode = true;
                        Compatible = false;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as one from a device removed mid-check, returns false so the
                // caller does not proceed. Otherwise the method returns true even when Compatible
                // is false, so the result means "no error", not "compatible".
                GLog.Error("Error getting details for device {0}; device removed?", Device.UnitID);
                GLog.Error(ex);
                return false;
            }

            return true;
        }

        private void ServiceOnDevicesUpdated(
            List<CoreDeviceDto> devicesJustUpdated,
            List<CoreDeviceDetailRetrievalStatus> statuses)
        {
            // CheckBeginInvokeOnUI runs the lambda inline when already on the UI thread and queues
            // it there otherwise, because the service may raise this event from a worker thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Only statuses for this unit matter. If several match, the last one decides
                // IsGettingDeviceDetails.
                var myRetrievingFlags = from status in statuses
                                        where status.UnitId == Device.UnitID
                                        select status;

                foreach (var status in myRetrievingFlags)
                {
                    IsGettingDeviceDetails = status.IsRetrieving;
                    if (status.Error != null)
                    {
                        var webException = status.Error as CoreWebException;
                        if (webException != null)
                        {
                            // A web error with status 555 carries a server-supplied message that
                            // is shown verbatim. Any other status, and any non-web error, shows
                            // the generic download error. In each case the message property is
                            // raised explicitly because it has no setter.
                            if (webException.HttpStatusCode == 555)
                            {
                                Compatible = false;
                                m_customCompatibilityMessage = webException.CustomServerMessage;
                                RaisePropertyChanged(() => CompatibilityMessage);
                            }
                            else
                            {
                                Compatible = false;
                                m_customCompatibilityMessage = Resources.ErrorDownloadGeneric;
                                RaisePropertyChanged(() => CompatibilityMessage);
                            }
                        }
                        else
                        {
                            Compatible = false;
                            m_customCompatibilityMessage = Resources.ErrorDownloadGeneric;
                            RaisePropertyChanged(() => CompatibilityMessage);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// This method is the command handler. The DisableButtons check guards against re-entry
        /// when a second invocation gets past the CanExecute predicate.
        /// </summary>
        private async void AddDevice()
        {
            if (DisableButtons)
            {
                return;
            }

            DisableButtons = true;

            // ANT devices have to be paired before they can be added.
            var isAntDevice = Device.MountPoint != null &&
                              (Device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeAnt ||
                               Device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS);
            if (!isAntDevice)
            {
                CompleteAddDevice();
                return;
            }

            // When pairing is off, the enable-pairing dialog comes first and then pairing follows.
            // Otherwise pairing starts directly.
            if (Device.PairingStatus == PairingStatus.PairingOff)
            {
                // we need to enable ANT pairing before connecting
                var vm = new EnablePairingViewModel(m_modalService);
                m_modalService.NavigateTo<bool>(vm, OnPairingEnabled);
            }
            else
            {
                StartPairing();
            }
        }

        private void StartPairing()
        {
            var vm = new PairAntDeviceViewModel(m_modalService, Device, CoreService.Instance);
            // A cancelled pairing re-enables the buttons. A successful one continues with the
            // account and registration choice.
            m_modalService.NavigateTo<bool>(vm, isOk =>
            {
                if (isOk)
                {
                    CompleteAddDevice();
                }
                else
                {
                    DisableButtons = false;
                }
            });
        }
        
        /// <summary>
        /// This method chooses the path. Connect-supported Meca and Wellness devices need a login
        /// unless MustLogon says otherwise. Other Connect-supported devices get a link-or-skip
        /// choice. Devices not supported by Connect are accepted and registered directly. For
        /// example, a Meca device whose login config reads "0" goes to AcceptNoRegister.
        /// </summary>
        private void CompleteAddDevice()
        {
            if (Device.IsSupportedByConnect)
            {
                if (Device.MarketSegment == CoreMarketSegment.Meca ||
                    Device.MarketSegment == CoreMarketSegment.Wellness ||
                    Device.MarketSegment == CoreMarketSegment.WellnessSpectra)
                {
                    if (MustLogon())
                    {
                        ShowCreateAccountOrLoginModal();
                    }
                    else
                    {
                        AcceptNoRegister();
                    }
                }
                else
                {
                    m_modalService.NavigateTo<SSOLinkAccountOrSkipResult>(new SSOLinkAccountOrSkipViewModel(m_modalService, Device), (result) =>
                    {
                        if (result == SSOLinkAccountOrSkipResult.Link)
                        {
                            ShowCreateAccountOrLoginModal();
                        }
                        else if (result == SSOLinkAccountOrSkipResult.Skip)
                        {
                            AcceptAndRegister();
                        }
                        else
                        {
                            DisableButtons = false;
                        }
                    });
                }
            }
            else
            {
                AcceptAndRegister();
            }
        }

        /// <summary>
        /// isOk is not examined, so the pairing dialog follows whatever the enable-pairing dialog
        /// returned. The pairing dialog's own cancel is what resets DisableButtons.
        /// </summary>
        void OnPairingEnabled(bool isOk)
        {
            StartPairing();
        }

        private void ShowCreateAccountOrLoginModal()
        {
            m_modalService.NavigateTo<SSOCreateAccountOrLoginResult>(new SSOCreateAccountOrLoginViewModel(m_modalService, Device), (result) =>
            {
                if (result == SSOCreateAccountOrLoginResult.Cancel)
                {
                    DisableButtons = false;
                    return;
                }

                // Create opens the account-creation widget. Login opens the login widget built
                // with a false argument.
                string webUrl = (result == SSOCreateAccountOrLoginResult.Create)
                    ? ExpressConstants.SSOCreateAccountWidgetUrl
                    : ExpressConstants.SSOLoginWidgetUrl(false);

                SSOWidgetViewModel ssoVM =
                    new SSOWidgetViewModel(m_deviceRepo, m_modalService, Device, webUrl, true);

                m_modalService.NavigateTo<SSOLoginResult>(ssoVM, async (loginResult) =>
                {
                    if (!loginResult.WasSuccessful)
                    {
                        DisableButtons = false;
                        return;
                    }

                    // Device is replaced by the device returned by the login. Every following
                    // step, including AcceptDevice, uses this replacement.
                    Device = loginResult.Device;

                    // Only the three listed exception types are caught. Each is logged, and
                    // account stays null, which leads to AcceptDeviceFailed below.
                    CoreConnectAccountDto account = null;
                    try
                    {
                        account = CoreService.Instance.GetConnectAccount(Device.UnitID);
                    }
                    catch (CoreServiceUnavailableException ex)
                    {
                        GLog.Warning("Unable to get connect account info");
                        GLog.Warning(ex);
                    }
                    catch (CoreServiceCallFailedException ex)
                    {
                        GLog.Warning("Unable to get connect account info");
                        GLog.Warning(ex);
                    }
                    catch (CoreException ex)
                    {
                        GLog.Warning("Unable to get connect account info");
                        GLog.Warning(ex);
                    }

                    // A missing account or a blank email is treated as a failed accept, and the
                    // device is not added.
                    if (account == null || string.IsNullOrWhiteSpace(account.Email))
                    {
                        AcceptDeviceFailed();
                        return;
                    }

                    // Wellness devices defer the accept to DisplayWellness, which asks for
                    // completion first.
                    if (Device.MarketSegment == CoreMarketSegment.Wellness ||
                        Device.MarketSegment == CoreMarketSegment.WellnessSpectra)
                    {
                        DisplayWellness(loginResult);
                        return;
                    }

                    // Other segments accept the device now, then request the social profile and
                    // offer wireless setup using the login's OAuth credentials.
                    var success = await AcceptDevice();
                    if (success)
                    {
                        GetSocialProfile();
                        DisplayWireless(loginResult.WifiOAuth);
                    }
                    else
                    {
                        AcceptDeviceFailed();
                    }
                });
            });
        }

        private void GetSocialProfile()
        {
            // The handler is subscribed before the request starts so that a completion raised
            // during the call is not missed. The handler unsubscribes itself.
            CoreService.Instance.SocialProfileRetrievalFinished += OnSocialProfileRetrievalFinished;
            CoreService.Instance.BeginRetrievingSocialProfileFromServer(Device.UnitID);
        }

        /// <summary>
        /// This method accepts and then opens registration, except for Wellness3 devices. On
        /// success DisableButtons stays true, because AcceptDevice has already switched to the main
        /// screen.
        /// </summary>
        private async void AcceptAndRegister()
        {
            var success = await AcceptDevice();
            if (success && Device != null)
            {
                if (Device.MarketSegment != CoreMarketSegment.Wellness3)
                {
                    m_modalService.NavigateTo(new RegisterDeviceViewModel(Device, m_modalService));
                }
            }
            else
            {
                AcceptDeviceFailed();
            }
        }

        /// <summary>
        /// Accepts without any registration step. Only failure, or a null Device, shows the error
        /// dialog.
        /// </summary>
        private async void AcceptNoRegister()
        {
            var success = await AcceptDevice();
            if (!success || Device == null)
            {
                AcceptDeviceFailed();
            }
        }

        private void DisplayWireless(CoreWifiOAuthConsumerDto credentials)
        {
            // Reads the repository's current device rather than Device. The method does nothing
            // unless that device supports Wi-Fi and the credentials are valid.
            if (!m_deviceRepo.CurrentDevice.IsWifiDevice() || !credentials.IsValid())
            {
                return;
            }

            // A connected device goes to the Wi-Fi manager. A disconnected one gets an error
            // dialog that points the user to Wi-Fi management.
            if (m_deviceRepo.CurrentDevice.IsConnected)
            {
                var wifiManagerVm = new WifiManagerViewModel(m_modalService, m_deviceRepo, m_deviceIO, credentials, true);
                m_modalService.NavigateTo(wifiManagerVm);
            }
            else
            {
                // If we can not connect, inform user and point to wifi management screen
                var vm = new WifiErrorViewModel(m_modalService, Resources.WifiNetworks, Resources.WifiNoDeviceBody);
                m_modalService.NavigateTo(vm);
            }
        }

        private void DisplayWellness(SSOLoginResult result)
        {
            var vm = new WellnessInfoViewModel(m_modalService, Device);
            // A completed info dialog accepts the device, starts the social-profile request in the
            // same way as GetSocialProfile, and then shows first sync. A cancelled dialog only
            // re-enables the buttons.
            m_modalService.NavigateTo<bool>(vm, async isComplete =>
            {
                if (isComplete)
                {
                    var success = await AcceptDevice();
                    if (success)
                    {
                        CoreService.Instance.SocialProfileRetrievalFinished += OnSocialProfileRetrievalFinished;
                        CoreService.Instance.BeginRetrievingSocialProfileFromServer(Device.UnitID);
                        if (Device.MarketSegment == CoreMarketSegment.Wellness ||
                            Device.MarketSegment == CoreMarketSegment.WellnessSpectra)
                        {
                            ShowFirstSync();
                        }
                    }
                    else
                    {
                        AcceptDeviceFailed();
                    }
                }
                else
                {
                    DisableButtons = false;
                }
            });
        }

        private void ShowFirstSync()
        {
            // If there are no sync statuses, or any status is not NA, the first-sync dialog runs
            // and its result feeds the help dialog. Otherwise the help dialog opens directly. For
            // example, two NA statuses where one has an error code give a success value of false.
            var state = m_service.GetSyncStatusesForDevice(Device.UnitID);
            if (!state.Any() || state.Any(x => x.State != CoreSyncState.NA))
            {
                m_firstSyncVM = new FirstSyncViewModel(m_modalService, m_updateRepo, Device, m_service);
                // The try only catches exceptions thrown while CheckBeginInvokeOnUI runs the
                // lambda inline on the UI thread. Queued work fails outside this block.
                try
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        m_modalService.NavigateTo<bool>(m_firstSyncVM, success =>
                        {
                            var help = new NewDeviceHelpViewModel(
                               m_modalService,
                               Device.UnitID,
                               success);

                            try
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    m_modalService.NavigateTo(help);
                                });
                            }
                            catch (Exception ex)
                            {
                                GLog.Error("Exception navigating to NewDeviceHelpViewModel {0}", ex);
                            }
                        });
                    });
                }
                catch (Exception ex)
                {
                    GLog.Error("Exception navigating to FirstSyncViewModel {0}", ex);
                }

            }
            else
            {
                var success = state.All(x => x.ErrorCode == CoreSyncErrorCode.None);
                var help = new NewDeviceHelpViewModel(m_modalService, Device.UnitID, success);

                try
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => { m_modalService.NavigateTo(help); });
                }
                catch (Exception ex)
                {
                    GLog.Error("Exception navigating to NewDeviceHelpViewModel {0}", ex);
                }
            }
        }

        private async Task<bool> AcceptDevice()
        {
            try
            {
                // A null device from the service is a failure. So is any exception, which is
                // logged and turned into false.
                var coreDevice = await CoreService.Instance.AcceptDeviceAsync(Device.UnitID);
                if (coreDevice == null)
                {
                    GLog.Warning("Failed to add device {0}", Device.UnitID);
                    return false;
                }

                // The accepted device is added to the repository and the app switches to the main
                // screen before the caller's follow-up dialogs open.
                m_deviceRepo.AddDevice(new ClientDevice(coreDevice));
                ChangeScreenMessage.Send(ScreenType.Main);
            }
            catch (Exception ex)
            {
                GLog.Error("Failed to add device in CoreService");
                GLog.Error(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows a generic server error and re-enables the buttons so the user can try again.
        /// </summary>
        private void AcceptDeviceFailed()
        {
            var vm = new GenericOkViewModel(
                m_modalService,
                Resources.WeSorry,
                Resources.CloseButtonText,
                Resources.ErrorGenericServer,
                "");

            m_modalService.NavigateTo(vm);
            DisableButtons = false;
        }

        private void OnSocialProfileRetrievalFinished(long unitId, CoreSocialProfileDto result, CoreException error)
        {
            // The handler unsubscribes on its first callback, whatever unitId that callback
            // carries. Errors are only logged.
            CoreService.Instance.SocialProfileRetrievalFinished -= OnSocialProfileRetrievalFinished;
            if (error != null)
            {
                GLog.Warning("Failed to retrieve social profile for device: {0}", unitId);
                GLog.Warning(error);
            }
        }

        private void InternetConnectionChanged(bool isConnected)
        {
            if (isConnected)
            {
                // On reconnect, SetupDevice runs again so a detail lookup can restart. Its return
                // value is ignored here.
                SetupDevice();
            }

            // Raised on every change, because the property reads GInternet live and has no backing
            // field.
            RaisePropertyChanged(() => InternetConnected);
        }

        private bool MustLogon()
        {
            try
            {
                // A missing file, or any read error, falls back to true, so login is required by
                // default. Otherwise only trailing whitespace is trimmed. For example, "0\r\n"
                // becomes "0", which means no login, while " 0" or "1" mean login is required.
                if (File.Exists(Client.Core.Constants.LoginConfig))
                {
                    bool logon = File.ReadAllText(Client.Core.Constants.LoginConfig).TrimEnd() != "0";
                    return logon;
                }
            }
            catch (Exception ex)
            {
                GLog.Warning("Unable to get logon setting.");
                GLog.Warning(ex);
            }

            return true;
        }
    }
}
