/*
 * Drives the main window of a device-update client. At construction it fills in path settings and
 * asks the core service for proxy settings, an application update, notifications and newly seen
 * devices. If the network is blocked it tries the system proxy before it picks the welcome or
 * navigation screen. Afterwards it reacts to core service and device repository events, choosing
 * the content screen again through UpdateContentViewModel and sending new, ANT and unsupported
 * devices to modal dialogs. The new-device event subscription is switched through a locked flag,
 * and the connect-device and new-device dialogs are guarded by locks on their view models and
 * their IsShowing flags. The current device's operation queue is watched to derive the taskbar
 * progress state and percentage, and Cleanup detaches the handlers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
// Client.Core has a DispatcherHelper of its own; this code keeps MVVM Light's.
using DispatcherHelper = GalaSoft.MvvmLight.Threading.DispatcherHelper;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.NewDevice;
using Dorleren.Cartography.MapUpdate.Client.renu.Views;
using Dorleren.Cartography.MapUpdate.Client.renu.Views.Modals;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Messages;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Ties the main window's bindings to the core service and the repositories. Several paths
    /// marshal modal navigation to the UI thread through DispatcherHelper because some entry
    /// points, such as the startup ANT search, run on a pool thread.
    /// </summary>
    public class MainWindowViewModel : NotifyOnUIThreadViewModelBase
    {
        /// <summary>
        /// Holds the navigation and welcome screens added in the constructor; ActivateItem switches
        /// between them, and ContentViewModel is set to match each time.
        /// </summary>
        private readonly Conductor m_conducter = new Conductor();
        /// <summary>
        /// Guards m_hasNewDeviceEventRegistered, so register and unregister calls from different
        /// threads cannot both add or both remove the DevicesAttachedV2 handler.
        /// </summary>
        private readonly object m_newDeviceEventResitrationLock = new object();
        private readonly CoreService m_service;
        /// <summary>
        /// Unit ids already reported as unsupported, so the same device does not open the
        /// not-supported dialog twice; OnAddDevice clears the set so ids can be reported again.
        /// </summary>
        private readonly HashSet<long> m_unsupportedDevicesAttached = new HashSet<long>();
        private readonly NavigationViewModel m_navVM;
        private readonly WelcomeViewModel m_welcomeVM;
        private readonly SettingsViewModel m_settingsVM;
        /// <summary>
        /// Stays null when the override suppresses update checks or when an earlier startup call
        /// throws; Instance_UpdateStatusChanged compares update keys against it.
        /// </summary>
        private readonly CoreApplicationUpdateDto m_appUpdate;
        private readonly IModalService m_modalService;
        private readonly ContentGridModal m_contentGridModal;
        private readonly NewDeviceViewModel m_newDeviceVM;
        private readonly ConnectNewDeviceViewModel m_connectDeviceVM;
        private readonly NetworkBlockedViewModel m_networkBlockedVM;


        /// <summary>
        /// Latest non-empty list from the service, shown by DisplayNotifications; null until
        /// UpdateNotifications receives one.
        /// </summary>
        private List<CoreNotificationDto> m_notifications;
        private bool m_hasNewDeviceEventRegistered;

        /// <summary>
        /// m_isHelpOpen and m_isSettingsOpen keep the help tour and the settings page mutually
        /// exclusive in the content grid; each is cleared by its page's close callback or when the
        /// other page is opened.
        /// </summary>
        private bool m_isHelpOpen;
        private bool m_isSettingsOpen;
        private IOperationQueueProgress m_currentQueueProgress;
        private ScreenViewModel m_contentViewModel;
        private WindowState m_currentWindowState;
        private bool m_hasNewNotification;
        private double m_globalPercentComplete;

        public IDeviceRepository DeviceRepository { get; private set; }

        public IOperationQueueRepository OperationQueueRepository { get; private set; }

        /// <summary>
        /// Swapping the queue moves the PropertyChanged handler from the old queue to the new one,
        /// so only the current device's queue drives GlobalProgressState and GlobalPercentComplete.
        /// </summary>
        public IOperationQueueProgress CurrentQueueProgress
        {
            get { return m_currentQueueProgress; }
            private set
            {
                if (m_currentQueueProgress != null)
                {
                    // Stop monitoring changes to the old queue
                    m_currentQueueProgress.PropertyChanged -= CurrentQueueProgressOnPropertyChanged;
                }

                m_currentQueueProgress = value;

                if (m_currentQueueProgress != null)
                {
                    // Monitor changes to the queue
                    m_currentQueueProgress.PropertyChanged += CurrentQueueProgressOnPropertyChanged;
                }

                RaisePropertyChanged(() => CurrentQueueProgress);
            }
        }

        public ScreenViewModel ContentViewModel
        {
            get { return m_contentViewModel; }
            set
            {
                // Returning early for the same instance avoids a redundant change notification
                // when UpdateContentViewModel and ChangeScreenRequested both set the navigation
                // screen.
                if (value == m_contentViewModel)
                {
                    return;
                }

                m_contentViewModel = value;
                RaisePropertyChanged(() => ContentViewModel);
            }
        }

        public WindowState CurrentWindowState
        {
            get { return m_currentWindowState; }
            set
            {
                // Maximized is never stored. Whenever the old or the new value is Maximized, the
                // state becomes Normal and the change is announced, even if it was already Normal.
                // Other values are stored only when they differ. Each stored change also tells the
                // tray whether balloon tips apply.
                if (m_currentWindowState == WindowState.Maximized || value == WindowState.Maximized)
                {
                    m_currentWindowState = WindowState.Normal;
                    RaisePropertyChanged(() => CurrentWindowState);
                    ToggleTrayBallonTips();
                }
                else
                {
                    if (m_currentWindowState != value)
                    {
                        m_currentWindowState = value;
                        RaisePropertyChanged(() => CurrentWindowState);
                        ToggleTrayBallonTips();
                    }
                }
            }
        }

        public bool HasNewNotification
        {
            get { return m_hasNewNotification; }
            set
            {
                // Set without an equality check, so assigning true again still notifies bindings.
                m_hasNewNotification = value;
                RaisePropertyChanged(() => HasNewNotification);
            }
        }

        public RelayCommand MinimizeWindowCommand { get; private set; }

        public RelayCommand DisplayNotificationsCommand { get; private set; }

        public RelayCommand DisplayHelpCommand { get; private set; }

        public RelayCommand DisplaySettingsCommand { get; private set; }

        public double GlobalPercentComplete
        {
            get { return m_globalPercentComplete; }
            set
            {
                m_globalPercentComplete = value;
                RaisePropertyChanged(() => GlobalPercentComplete);
            }
        }

        /// <summary>
        /// Derived from the current queue on each read. It is None with no queue or an idle one,
        /// Error once the queue has failed, Paused while any barrier waits for the user, the
        /// network or the device, and Normal otherwise. Failure is checked before barriers, so a
        /// failed queue that is also waiting reports Error.
        /// </summary>
        public TaskbarItemProgressState GlobalProgressState
        {
            get
            {
                if (m_currentQueueProgress == null || !m_currentQueueProgress.IsRunning)
                {
                    return TaskbarItemProgressState.None;
                }

                if (m_currentQueueProgress.HasFailed)
                {
                    // In the Error and Paused cases the getter also sets GlobalPercentComplete to
                    // 100, which notifies its bindings as a side effect of reading the state.
                    GlobalPercentComplete = 100.0;
                    return TaskbarItemProgressState.Error;
                }

                OperationBarrier barriers = m_currentQueueProgress.AllOperationBarriers;
                // HasFlag is used because AllOperationBarriers combines flags; any one of the
                // three flags is enough for Paused.
                if (barriers.HasFlag(OperationBarrier.WaitingForUserInput) ||
                    barriers.HasFlag(OperationBarrier.WaitingForUserInputOrBadNetwork) ||
                    barriers.HasFlag(OperationBarrier.WaitingForDevice))
                {
                    GlobalPercentComplete = 100.0;
                    return TaskbarItemProgressState.Paused;
                }


                return TaskbarItemProgressState.Normal;
            }
        }

        public bool IsWindowsEightOrNewer
        {
            get
            {
                // 6.2 is the Windows NT version number of Windows 8 and 9200 its release build;
                // the Win32NT check rules out other platforms before the versions are compared.
                var version8 = new Version(6, 2, 9200, 0);
                return Environment.OSVersion.Platform == PlatformID.Win32NT &&
                       Environment.OSVersion.Version >= version8;
            }
        }

        public string DebugTitle
        {
            // Always empty in this view model.
            get { return string.Empty;}

        }
        /// <summary>
        /// The steps run in a fixed order: path defaults, argument checks, event subscriptions, the
        /// startup service calls inside one try block, network recovery, notifications, a required
        /// update, and finally the choice of screen and the current queue.
        /// </summary>
        public MainWindowViewModel(IDeviceRepository deviceRepo, IOperationQueueRepository opQueueRepo,
                                   NavigationViewModel navVM, WelcomeViewModel welcomeVM, ConnectNewDeviceViewModel connectVM, SettingsViewModel settingsVM,
                                   NewDeviceViewModel newDeviceVM, IModalService modalService, ContentGridModal contentGridModal, NetworkBlockedViewModel networkBlockedVM)
        {
            // Runs before the argument checks, so the path defaults are saved whatever the checks
            // then do.
            SetApplicationSettings();
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => opQueueRepo, "opQueueRepo");
            GAssert.ArgumentIsNotNull(() => navVM, "navVM");
            GAssert.ArgumentIsNotNull(() => welcomeVM, "welcomeVM");
            GAssert.ArgumentIsNotNull(() => connectVM, "connectVM");
            GAssert.ArgumentIsNotNull(() => settingsVM, "settingsVM");
            GAssert.ArgumentIsNotNull(() => newDeviceVM, "newDeviceVM");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => contentGridModal, "contentGridModal");
            GAssert.ArgumentIsNotNull(() => networkBlockedVM, "networkBlockedVM");

            DeviceRepository = deviceRepo;
            OperationQueueRepository = opQueueRepo;

            m_navVM = navVM;
            m_welcomeVM = welcomeVM;
            // Both screens join the conductor here, and UpdateContentViewModel later activates one
            // of them.
            m_conducter.AddItems(navVM, welcomeVM);

            m_settingsVM = settingsVM;
            m_contentGridModal = contentGridModal;

            m_newDeviceVM = newDeviceVM;
            m_connectDeviceVM = connectVM;

            m_modalService = modalService;
            m_networkBlockedVM = networkBlockedVM;

            // The service is the shared singleton; the handlers attached below are removed again
            // in Cleanup.
            m_service = CoreService.Instance;
            m_service.ApiStatusChanged += ServiceOnApiStatusChanged;
            m_service.UnsupportedDevicesAttached += Service_UnsupportedDevicesAttached;

            DeviceRepository.DeviceAttached += DeviceRepo_DeviceAttached;
            DeviceRepository.DeviceForgotten += DeviceRepo_DeviceForgotten;
            DeviceRepository.CurrentDeviceSwitched += DeviceRepository_CurrentDeviceSwitched;

            DisplayHelpCommand = new RelayCommand(DisplayHelp);
            DisplayNotificationsCommand = new RelayCommand(DisplayNotifications);
            MinimizeWindowCommand = new RelayCommand(MinimizeWindow);
            DisplaySettingsCommand = new RelayCommand(DisplaySettings);

            // Other view models request screen changes through this message, and
            // ChangeScreenRequested handles them.
            ChangeScreenMessage.Register(this, ChangeScreenRequested);

            bool isNetworkBlocked = false;
            bool isProxyError = false;
            // Make the service stop any queued operations.
            // This is needed for the case when our app shuts down / crashes
            // and the service is still busy with some op.
            // In this case, the next time our app comes up, we want
            // service not to be busy with any op, and must immediately
            // Get the notifications and the update.
            List<CoreNotificationDto> notifications = null;
            try
            {
                // Applies the service's saved proxy to WebRequest.DefaultWebProxy without writing
                // it back, because the settings were just read from the service.
                SetDefaultProxy(m_service.GetProxySettings(), false);
                m_service.StopActiveUpdates();
                m_service.SetDownloadMode(CoreDownloadMode.Foreground);

                if (CoreOverride.SuppressAppUpdate)
                {
                    GLog.Info("Application update checks are disabled by override file.");
                }
                else
                {
                    // CacheOrServer lets a cached answer stand in for a server call.
                    m_appUpdate = m_service.GetApplicationUpdate(GEnvironment.GetApplicationVersion(), "express-windows",
                                                                 CacheBehavior.CacheOrServer);
                }

                notifications = m_service.GetNotifications();
                bool hasAntDevice = false; //is there a ant device connected
                // Each known device with a valid social profile gets a background profile refresh;
                // the same loop notes whether any device is an ANT device for the checks below.
                foreach (IClientDevice device in DeviceRepository.AllDevices)
                {
                    if (device.SocialProfile.IsValid)
                    {
                        m_service.BeginRetrievingSocialProfileFromServer(device.UnitID);
                    }
                    if(device.IsAntDevice)
                    {
                        hasAntDevice = true;
                    }
                }
                bool isAntStickConnected = m_service.IsAntStickConnected(true);
                List<CoreDeviceDto> newDevices = m_service.GetNewDevices();
                // At most one of three startup actions runs. The new-device dialog opens when the
                // service reports new devices outside the first run. Otherwise a background ANT
                // search starts when devices are known, none of them is ANT, a stick is connected
                // and no search has run yet. Otherwise a warning appears when an ANT device is
                // known and a process named ANT Agent is running. On the first run, new devices
                // reported here do not open the dialog.
                if (newDevices.Any() && !Settings.Default.IsFirstRun)
                {
                    OnNewDevices(newDevices);
                }
                else if (DeviceRepository.AllDevices.Any() && //are there any devices in database
                    !hasAntDevice && //is there no ant device
                    isAntStickConnected != false && //is there ant stick connected
                    Settings.Default.IsFirstAntSearch) //search hasn't been run
                {
                    // Runs on a pool thread so the constructor does not wait for the service's
                    // search.
                    Task.Factory.StartNew(() => SearchForAntDevice());
                }
                else if (DeviceRepository.AllDevices.Any(x => x.IsAntDevice) &&
                    Process.GetProcessesByName("ANT Agent").Any()) //is there an Ant device and is ANT agent running
                {
                    GenericOkViewModel antAgentWarning = new GenericOkViewModel(m_modalService, Resources.Warning, Resources.OkButton, Resources.AntAgentDetected, String.Empty);
                    m_modalService.NavigateTo(antAgentWarning);
                }

            }
            catch (Exception ex)
            {
                // Recovery only applies when the failure is a CoreWebException whose inner error
                // is a SocketException, which the code treats as a blocked remote socket. A
                // proxy-authentication status (407) sets isProxyError instead, and anything else
                // is only logged, leaving both flags false.
                var webexception = ex as CoreWebException;
                if (webexception != null && webexception.InnerException != null && webexception.InnerException.Type == typeof(SocketException).Name)
                {
                    GLog.Error("Error performing startup checks. The remote socket has been blocked.");
                    GLog.Error(webexception);
                    var proxySettings = m_service.GetProxySettings();
                    // A fallback is tried only when proxy choice was left to the system or to
                    // auto-detection; an explicit proxy setting marks the network as blocked
                    // straight away.
                    if (proxySettings.UseSystemSettings || proxySettings.AutoDetect)
                    {
                        GLog.Info("Attempting to use default IE proxy settings.");
                        // With UseSystemSettings off and AutoDetect on, SetDefaultProxy builds an
                        // explicit WebProxy and attaches the default network credentials.
                        proxySettings.UseSystemSettings = false;
                        proxySettings.AutoDetect = true;

                        var proxy = WebRequest.GetSystemWebProxy();
                        var mySite = new Uri(CoreOverride.OmtBaseUrl);
                        // GetProxy returns the destination itself when the system proxy bypasses
                        // it, so a matching host means no proxy and Url keeps its earlier value.
                        // Otherwise only the proxy's host and port are kept.
                        var proxyServer = proxy.GetProxy(mySite);
                        if (mySite.Host != proxyServer.Host) //If byPass we get OmtUrl back
                        {
                            proxySettings.Url = proxyServer.Host;
                            proxySettings.Port = proxyServer.Port;
                        }
                        // This time the settings are also sent to the service, and notifications
                        // are fetched again to test them.
                        SetDefaultProxy(proxySettings, true);
                        //try again silently with new settings
                        try
                        {
                            notifications = m_service.GetNotifications();
                        }
                        catch (Exception ex2)
                        {
                            GLog.Error("Default proxy settings failed to work.");
                            var newWebException = ex2 as CoreWebException;
                            // A failed retry sets at most one flag: a socket error means blocked
                            // and status 407 means a proxy problem. Any other failure leaves both
                            // flags false, and startup continues without notifications.
                            if (newWebException != null && newWebException.InnerException != null)
                            {
                                if (newWebException.InnerException.Type == typeof(SocketException).Name)
                                {
                                    isNetworkBlocked = true;
                                }
                                else if (newWebException.HttpStatusCode == (int)HttpStatusCode.ProxyAuthenticationRequired)
                                {
                                    isProxyError = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        isNetworkBlocked = true;
                    }
                }
                else if (webexception != null && webexception.InnerException != null && (webexception.HttpStatusCode == (int)HttpStatusCode.ProxyAuthenticationRequired))
                {
                    isProxyError = true;
                }
                else
                {
                    GLog.Warning("Error performing startup checks. Could not communicate with core service");
                    GLog.Warning(ex);
                }
            }



            //update notifications once
            if (isNetworkBlocked || isProxyError)
            {
                // The dialog receives isProxyError through IsProxyValid, telling it which of the
                // two failures occurred.
                m_networkBlockedVM.IsProxyValid = isProxyError;
                NetworkBlockedView networkBlockedView = new NetworkBlockedView(m_networkBlockedVM);
                // ShowDialog blocks until the dialog closes. A null or false result shuts the
                // application down and skips the rest of the constructor, while a true result
                // opens the settings page.
                bool settingsValid = networkBlockedView.ShowDialog() ?? false;
                if (!settingsValid)
                {
                    Application.Current.Shutdown();
                    return;
                }
                DisplaySettingsCommand.Execute(null);
            }
            // Null when every fetch failed; an empty list is ignored inside UpdateNotifications.
            if (notifications != null)
            {
                UpdateNotifications(notifications);
            }

            // Start update immediately and prevent the user from canceling it.
            if (m_appUpdate != null && m_appUpdate.IsRequiredUpdate)
            {
                // Subscribed before the update starts so no status change of it is missed; the
                // handler ignores other updates by comparing keys.
                m_service.UpdateStatusChanged += Instance_UpdateStatusChanged;

                var updateOpts = new CoreUpdateOptionsDto {Priority = CoreUpdatePriority.Required};
                m_service.StartUpdate(m_appUpdate.Key, new CoreUpdateOptionsDto(updateOpts));
            }

            UpdateContentViewModel();
            // With an empty sequence OnNewDevices takes its lock and returns without showing
            // anything.
            OnNewDevices(Enumerable.Empty<CoreDeviceDto>());

            // Attaches the current device's queue so taskbar progress is live from the start; a
            // device without a queue leaves CurrentQueueProgress null.
            if (DeviceRepository.CurrentDevice != null)
            {
                IOperationQueue operationQueue = OperationQueueRepository.GetOperationQueue(DeviceRepository.CurrentDevice.UnitID);
                if (operationQueue != null)
                {
                    CurrentQueueProgress = operationQueue.QueueProgress;
                }
            }
        }

        /// <summary>
        /// Cleanup moves the service back to background downloads after this view model's handlers are
        /// detached.
        /// </summary>
        public override void Cleanup()
        {
            GlobalBannerMessage.Unregister(this);

            m_service.ApiStatusChanged -= ServiceOnApiStatusChanged;
            m_service.UnsupportedDevicesAttached -= Service_UnsupportedDevicesAttached;
            // Removes the new-device handler directly rather than through
            // UnRegisterForNewDeviceEvents; with a standard event, removing a handler that is not
            // attached does nothing.
            m_service.DevicesAttachedV2 -= OnNewDeviceAttached;
            DeviceRepository.DeviceAttached -= DeviceRepo_DeviceAttached;
            DeviceRepository.DeviceForgotten -= DeviceRepo_DeviceForgotten;
            DeviceRepository.CurrentDeviceSwitched -= DeviceRepository_CurrentDeviceSwitched;
            CoreService.Instance.SetDownloadMode(CoreDownloadMode.Background);
            base.Cleanup();
        }

        /// <summary>
        /// Fills in path settings that are empty or whitespace and saves after each one, so later
        /// code can read them as set. DownloadPath falls back to DefaultDownloadPath and then to
        /// the service's data directory. If the service call throws, the error is logged and that
        /// setting stays empty until the next start.
        /// </summary>
        private void SetApplicationSettings()
        {
            //If its never been set, set it.
            if (String.IsNullOrWhiteSpace(Settings.Default.BackupPath))
            {
                Settings.Default.BackupPath = Client.Core.Constants.BackupPath;
                Settings.Default.Save();
            }
            //If its never been set, set it.
            if (String.IsNullOrWhiteSpace(Settings.Default.DefaultDownloadPath))
            {
                try
                {
                    Settings.Default.DefaultDownloadPath = CoreService.Instance.GetDataDirectory();
                    Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    GLog.Error("Failed to set default download path property");
                    GLog.Error(ex);
                }
            }
            if (String.IsNullOrWhiteSpace(Settings.Default.DownloadPath))
            {
                try
                {
                    if (!String.IsNullOrWhiteSpace(Settings.Default.DefaultDownloadPath))
                    {
                        Settings.Default.DownloadPath = Settings.Default.DefaultDownloadPath;
                    }
                    else
                    {
                        Settings.Default.DownloadPath = CoreService.Instance.GetDataDirectory();
                    }
                    Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    GLog.Error("Failed to set download path property");
                    GLog.Error(ex);
                }
            }
        }

        /// <summary>
        /// Chooses the welcome screen when there is no current device or on the first run, and
        /// clears the first-run flag on the way. For example, a first run with a known device shows
        /// welcome, and the next DeviceAttached event shows navigation. Only the navigation branch
        /// listens for new devices, and registering again does nothing.
        /// </summary>
        private void UpdateContentViewModel()
        {
            if (DeviceRepository.CurrentDevice == null || Settings.Default.IsFirstRun)
            {
                //if its the first run, stop listening for new devices event as we will only go back to wait for device page
                if (Settings.Default.IsFirstRun)
                {
                    UnRegisterForNewDeviceEvents();
                }
                Settings.Default.IsFirstRun = false;
                Settings.Default.Save();
                m_conducter.ActivateItem(m_welcomeVM);
                ContentViewModel = m_welcomeVM;
            }
            else
            {
                RegisterForNewDeviceEvents();
                m_conducter.ActivateItem(m_navVM);
                ContentViewModel = m_navVM;
            }
        }

        /// <summary>
        /// AddDevice only opens the connect dialog and keeps the current screen. Any other screen
        /// always ends on the navigation view, even when UpdateContentViewModel just picked
        /// welcome, and the switch below then selects the page.
        /// </summary>
        private void ChangeScreenRequested(ChangeScreenMessage message)
        {
            ScreenType screenType = message.Screen;

            if (screenType == ScreenType.AddDevice)
            {
                OnAddDevice();
                return;
            }

            UpdateContentViewModel();

            ContentViewModel = m_navVM;
            m_conducter.ActivateItem(m_navVM);

            // Parse any provided arguments
            Dictionary<string, object> args = message.Arguments;

            //this switch statement checks args before each use, so a screen change without arguments does not crash.
            #region Screen arguments
            switch (message.Screen)
            {
                case ScreenType.DeviceInfo:
                    // The pod argument must be a boxed int, because any other type throws
                    // InvalidCastException; a missing argument selects pod value 0.
                    var deviceInfoPod = (DeviceInfoPod) (args != null && args.ContainsKey("pod") ? (int) args["pod"] : 0);
                    m_navVM.DeviceSelected(deviceInfoPod);
                    break;
                case ScreenType.Free:
                    m_navVM.ExtrasSelected();
                    break;
                case ScreenType.MainUpdate:
                    // PodsToExpand is read as a boxed int as well and cast to UpdatePodType,
                    // defaulting to 0.
                    var expandPod = (UpdatePodType) (args != null && args.ContainsKey("PodsToExpand") ? (int) args["PodsToExpand"] : 0);
                    m_navVM.UpdatesSelected(expandPod);
                    break;
                case ScreenType.AppsManage:
                    // AppManage is unboxed straight to AppType, without the int step used above; a
                    // missing argument means AppType.Unknown.
                    var appType = (args != null && args.ContainsKey("AppManage")) ? (AppType) args["AppManage"] : AppType.Unknown;
                    m_navVM.AppsManageSelected(appType);
                    break;
                case ScreenType.About:
                    // About opens the help tour over the navigation screen.
                    DisplayHelp();
                    break;
            }
            #endregion
            
        }

        /// <summary>
        ///     Updates the notifications for this view
        /// </summary>
        /// <param name="notifications"></param>
        private void UpdateNotifications(List<CoreNotificationDto> notifications)
        {
            // A null or empty list keeps the earlier notifications and leaves the flag unchanged.
            // A Critical notification opens the list right away.
            if (notifications != null && notifications.Count > 0)
            {
                // The new list replaces the earlier one rather than being merged with it.
                m_notifications = notifications;
                HasNewNotification = true;
                if (notifications.Any(x => x.Level == CoreNotificationLevel.Critical))
                {
                    DisplayNotifications();
                }
            }
        }

        /// <summary>
        /// Makes the remove / connect device modal visible
        /// </summary>
        private void OnAddDevice()
        {
            // Locks on the view model and checks IsShowing so two quick requests cannot open the
            // dialog twice. IsShowing is set inside the lock, before the modal is queued to the UI
            // thread.
            lock (m_connectDeviceVM)
            {
                //If already showing, don't do anything.
                if (m_connectDeviceVM.IsShowing) return;

                new Action(() =>
                    {
                        // Forgets reported unsupported ids and stops new-device events while the
                        // connect dialog is open. The close callback turns the events back on and
                        // hands the found devices to OnNewDevices.
                        m_unsupportedDevicesAttached.Clear();
                        UnRegisterForNewDeviceEvents();
                        m_connectDeviceVM.IsShowing = true;
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => m_modalService.NavigateTo(m_connectDeviceVM, delegate(IEnumerable<CoreDeviceDto> devicesFound)
                        {                        
                            RegisterForNewDeviceEvents();
                            OnNewDevices(devicesFound);

                        }));
                    })();
            }
        }

        /// <summary>
        ///     Informs the user of any new devices connected
        /// </summary>
        private void OnNewDevices(IEnumerable<CoreDeviceDto> devices)
        {
            // Devices are shown only when the new-device dialog is not already showing and
            // settings are closed; otherwise this batch is dropped, not queued. The lock keeps the
            // ANT search and the event handlers from filling the dialog at the same time.
            lock (m_newDeviceVM)
            {
                if (devices.Any())
                {
                    if (m_newDeviceVM.IsShowing == false && m_isSettingsOpen == false)
                    {
                        m_newDeviceVM.SetDiscoveredDevices(devices);

                        DispatcherHelper.CheckBeginInvokeOnUI(() => m_modalService.NavigateTo(m_newDeviceVM));
                    }
                }
            }
        }
        /// <summary>
        /// When a device is found and the new-device dialog is free, the first-search flag is
        /// cleared so later starts skip the search. If the dialog is busy, the flag stays set and
        /// the search runs again at the next start.
        /// </summary>
        async private void SearchForAntDevice()
        {
            var antDevice = await m_service.GetNewAntDeviceAsync(new List<CoreDeviceDto>());

            if(antDevice != null)
            {
                lock(m_newDeviceVM)
                {
                    if(m_newDeviceVM.IsShowing == false)
                    {
                        Settings.Default.IsFirstAntSearch = false;
                        Settings.Default.Save();
                        m_newDeviceVM.SetDiscoveredDevices(new List<CoreDeviceDto>{antDevice});
                        DispatcherHelper.CheckBeginInvokeOnUI(() => m_modalService.NavigateTo(m_newDeviceVM));
                    }
                }
            }
        }

        /// <summary>
        /// Register for new device events
        /// </summary>
        private void RegisterForNewDeviceEvents()
        {
            // The flag makes registration idempotent; without it every call would add another
            // handler, and each attach event would run OnNewDeviceAttached that many times.
            lock (m_newDeviceEventResitrationLock)
            {
                if(!m_hasNewDeviceEventRegistered)
                {
                    m_hasNewDeviceEventRegistered = true;
                    m_service.DevicesAttachedV2 += OnNewDeviceAttached;
                }
            }
        }

        /// <summary>
        /// unregister for new device events
        /// </summary>
        private void UnRegisterForNewDeviceEvents()
        {
			// Removes the handler only while the flag says it is attached, and clears the flag
			// inside the same lock.
			lock (m_newDeviceEventResitrationLock)
			{
                if(m_hasNewDeviceEventRegistered)
                {
				    m_hasNewDeviceEventRegistered = false;
                    m_service.DevicesAttachedV2 -= OnNewDeviceAttached;
                }
			}
        }

        /// <summary>
        /// If there are any sync providers, start the sync operation for each device with one
        /// </summary>
        public void SyncConnectedDevices()
        {
            // Only mounted devices with a valid social profile are synced, and each sync is marked
            // as not started by the user.
            var devices = DeviceRepository.AllDevices.Where(x => x.MountPoint != null && x.SocialProfile.IsValid);
            // Start a sync operation for each device
            foreach (IClientDevice device in devices)
            {
                this.StartSyncForDevice(device.UnitID, false);
            }
        }

        /// <summary>
        /// The three service exception types are logged and swallowed, so one device's failure does
        /// not stop SyncConnectedDevices from moving on; other exceptions still reach the caller.
        /// </summary>
        public void StartSyncForDevice(long unitId, bool isUserInitiated)
        {
            try
            {
                CoreService.Instance.StartSync(unitId, isUserInitiated, false);
            }
            catch (CoreException ex)
            {
                GLog.Warning("Unable to start sync for unit id: {0}", unitId);
                GLog.Warning(ex);
            }
            catch (CoreServiceCallFailedException pipeFail)
            {
                GLog.Warning("Unable to start sync for unit id: {0}", unitId);
                GLog.Warning(pipeFail);
            }
            catch (CoreServiceUnavailableException notReady)
            {
                GLog.Warning("Unable to start sync for unit id: {0}", unitId);
                GLog.Warning(notReady);
            }
        }

        /// <summary>
        /// Tells core whether balloon tips should be enabled or not based on current window state
        /// </summary>
        private void ToggleTrayBallonTips()
        {
            // Balloon tips are enabled only while the window is minimized; any other state
            // disables them.
            var message = new CoreTrayEnableBalloonMessage(m_currentWindowState == WindowState.Minimized);
            try
            {
                // A failure to reach the service is only logged, and the window state has already
                // changed by then.
                CoreService.Instance.BroadcastMessage(message);
            }
            catch (CoreServiceUnavailableException notReady)
            {
                GLog.Warning("Unable to send TrayEnableBalloon message");
                GLog.Warning(notReady);
            }
            catch (CoreServiceCallFailedException pipeFail)
            {
                GLog.Warning("Unable to send TrayEnableBalloon message");
                GLog.Warning(pipeFail);
            }
        }


        /// <summary>
        /// Sets the process-wide WebRequest.DefaultWebProxy from service settings. With
        /// UseSystemSettings it returns at once, leaving the current proxy and the service
        /// untouched. An empty Url gives a WebProxy with no address. With a Url, AutoDetect takes
        /// precedence and attaches the current user's default network credentials; otherwise a
        /// username, if present, is paired with the stored password.
        /// </summary>
        private void SetDefaultProxy(CoreProxySettingsDto proxySettings, bool shouldUpdateService)
        {
            if (proxySettings.UseSystemSettings)
                return;

            WebProxy proxy;
            if(String.IsNullOrEmpty(proxySettings.Url))
            {
                proxy = new WebProxy();
            }
            else
            {
                proxy = new WebProxy(proxySettings.Url, proxySettings.Port);
                if (proxySettings.AutoDetect)
                {
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                else if (!String.IsNullOrEmpty(proxySettings.Username))
                {
                    proxy.Credentials = new NetworkCredential(proxySettings.Username, proxySettings.Password);
                }
            }
            
            WebRequest.DefaultWebProxy = proxy;
            if (shouldUpdateService)
            {

                // Written back only on request, because at startup the settings were just read
                // from the service.
                m_service.SetProxySettings(proxySettings);
            }
        }

        #region UI Commands

        private void MinimizeWindow()
        {
            CurrentWindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Closes the settings page first if it is open, then opens the tour once; the close
        /// callback clears m_isHelpOpen so the tour can open again.
        /// </summary>
        private void DisplayHelp()
        {
            if (m_isSettingsOpen)
            {
                m_contentGridModal.GoBackward();
                m_isSettingsOpen = false;
            }
            if (!m_isHelpOpen)
            {
                m_isHelpOpen = true;
                m_contentGridModal.NavigateTo(new TourViewModel(m_contentGridModal), delegate
                    {
                        m_isHelpOpen = false;
                    });
            }
        }


        private void DisplayNotifications()
        {
            // Queued to the UI thread, and it shows m_notifications as they are when the queued
            // call runs.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                m_modalService.NavigateTo<bool>(new MessageBoxView(MessageBoxView.Buttons.OK, m_notifications, m_modalService), null)
            );
        }

        /// <summary>
        /// Mirrors DisplayHelp: the tour is closed first, then settings opens once.
        /// </summary>
        private void DisplaySettings()
        {
            if (m_isHelpOpen)
            {
                m_contentGridModal.GoBackward();
                m_isHelpOpen = false;
            }
            if (!m_isSettingsOpen)
            {
                m_isSettingsOpen = true;
                // The schedule is read again on each opening.
                m_settingsVM.ScheduleVM.Activate();
                // The close callback clears the flag and deactivates the schedule, pairing with
                // the Activate above.
                m_contentGridModal.NavigateTo(m_settingsVM, delegate { m_isSettingsOpen = false; m_settingsVM.ScheduleVM.Deactivate(); });
            }
        }
        #endregion

        /// <summary>
        /// Handles status changes of the required application update and ignores updates with
        /// another key. m_appUpdate is non-null here because the handler is attached only after the
        /// update was fetched.
        /// </summary>
        private void Instance_UpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status)
        {
            if (update.Key != m_appUpdate.Key)
            {
                return;
            }

            if (status.Stage == CoreUpdateStage.Complete)
            {
                // App update is required, so disable the UI and prompt the user to restart.
                DispatcherHelper.CheckBeginInvokeOnUI(() => m_modalService.NavigateTo(
                    new RequiredAppUpdateViewModel(m_modalService),
                    () => 
                    {
                        // Runs when the restart modal closes: the downloaded update is launched
                        // and the application shuts down.
                        Utilities.RunApplicationUpdate(update as CoreApplicationUpdateDto);
                        Application.Current.Shutdown();
                    }));

            }
            else if (status.Stage == CoreUpdateStage.Failed)
            {
                // A failed download is only logged.
                GLog.Warning("Required update failed to download.");
            }
        }

        /// <summary>
        /// Chooses the screen again, then follows the new current device's queue; with no current
        /// device the previous queue stays attached. GlobalProgressState is raised because it is
        /// computed on read, not stored.
        /// </summary>
        private void DeviceRepository_CurrentDeviceSwitched(object sender, KnownDeviceEventArgs e)
        {
            UpdateContentViewModel();

            if (DeviceRepository.CurrentDevice != null)
            {
                IOperationQueue operationQueue = OperationQueueRepository.GetOperationQueue(DeviceRepository.CurrentDevice.UnitID);
                CurrentQueueProgress = operationQueue != null ? operationQueue.QueueProgress : null;
            }

            RaisePropertyChanged(() => GlobalProgressState);
        }


        /// <summary>
        /// Attaching or forgetting a known device can change which screen applies, so the screen is
        /// chosen again.
        /// </summary>
        private void DeviceRepo_DeviceAttached(object sender, KnownDeviceEventArgs e)
        {
            UpdateContentViewModel();
        }

        private void DeviceRepo_DeviceForgotten(object sender, KnownDeviceEventArgs e)
        {
            UpdateContentViewModel();
        }

        /// <summary>
        /// Chooses the screen again, then offers the newly attached devices through OnNewDevices.
        /// </summary>
        private void OnNewDeviceAttached(IEnumerable<CoreDeviceDto> knownDevices, IEnumerable<CoreDeviceDto> newDevices)
        {
            UpdateContentViewModel();
            OnNewDevices(newDevices);
        }

        /// <summary>
        /// The property names are matched as strings, so they must stay in step with the queue
        /// progress properties. Percent updates are forwarded only while the state is Normal, since
        /// Error and Paused hold the value at 100. For example, PercentComplete 45 gives
        /// GlobalPercentComplete 0.45.
        /// </summary>
        private void CurrentQueueProgressOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasFailed":
                case "IsRunning":
                case "AllOperationBarriers":
                    RaisePropertyChanged(() => GlobalProgressState);
                    break;
                case "PercentComplete":
                    if (GlobalProgressState == TaskbarItemProgressState.Normal)
                    {
                        GlobalPercentComplete = m_currentQueueProgress.PercentComplete / 100.0;
                    }
                    break;
            }
        }

        /// <summary>
        /// When the service becomes available, the device list is fetched again and replaces the
        /// repository's devices. Only an unavailable-service exception is caught, and if either
        /// call fails the repository is left as it was.
        /// </summary>
        private void ServiceOnApiStatusChanged(CoreApiStatus status)
        {
            if (status == CoreApiStatus.Available)
            {
                List<CoreDeviceDto> allDevices = null;
                List<CoreDeviceDto> newDevices = null;

                try
                {
                    allDevices = CoreService.Instance.GetAllDevices(false /*ignoreAuth*/);
                    newDevices = CoreService.Instance.GetNewDevices();
                }
                catch (CoreServiceUnavailableException notReady)
                {
                    GLog.Warning("Still unable to get devices from core service");
                    GLog.Warning(notReady);
                }

                if (allDevices != null && newDevices != null)
                {
                    // Select is lazy, so the ClientDevice objects are created when SetDevices
                    // enumerates them.
                    IEnumerable<ClientDevice> repoDeviceData = allDevices.Select(x => new ClientDevice(x));
                    IEnumerable<ClientDevice> newDeviceData = newDevices.Select(x => new ClientDevice(x));

                    bool hasNewDevices = newDeviceData.Any();
                    DeviceRepository.SetDevices(repoDeviceData);
                }
            }
        }

        private void Service_UnsupportedDevicesAttached(List<CoreDeviceDto> devicesJustAttached)
        {
            // Any exception here is reported through CoreEventReporter and swallowed, so it does
            // not leave the event handler.
            try
            {
                GLog.Debug("Unsupported devices have been attached.");
                List<long> unknownDeviceIds = new List<long>();
                foreach (CoreDeviceDto attachedDevice in devicesJustAttached)
                {
                    // Only ids not seen before are collected, and a batch made only of repeats is
                    // logged and ignored.
                    if (!this.m_unsupportedDevicesAttached.Contains(attachedDevice.UnitId))
                    {
                        this.m_unsupportedDevicesAttached.Add(attachedDevice.UnitId);
                        unknownDeviceIds.Add(attachedDevice.UnitId);
                    }
                }

                if (unknownDeviceIds.Count == 0)
                {
                    GLog.Info("We have already notified the user about this unsupported device.");
                }
                else
                {
                    GLog.Debug("Unsupported devices: Making sure an MTP device isn't restarting.");

                    // This is kind of strange to open up the queues, loop thru them, yada yada.  But
                    // we don't really have a better way to check IClientDevice.IsReadyAsMtp
                    // at this point in time.
                    IOperationQueueRepository opQueueRepo = OperationQueueRepository;
                    // A null AllDevices counts as empty. ToList takes a snapshot, so the UI
                    // callback below checks the same devices.
                    IList<IClientDevice> devices = DeviceRepository.AllDevices == null ? new List<IClientDevice>() : DeviceRepository.AllDevices.ToList();
                    foreach (IClientDevice knownDevice in devices)
                    {
                        IOperationQueue opQueue = opQueueRepo.GetOperationQueue(knownDevice.UnitID);
                        if (opQueue != null)
                        {
                            IDeviceOpProgress opProg = opQueue.CurrentOperation;
                            // A known device restarting in a Restart operation can show up as
                            // unsupported for a moment, so detection stops here. Those ids are
                            // already recorded and will not be reported again.
                            if (opProg != null &&
                                opProg.Type == DeviceOpType.Restart)
                            {
                                GLog.Info("Ignoring unsupported device detection while devices are restarting.");
                                return;
                            }
                        }
                    }

                    GLog.Debug("Unsupported devices: At least one device needs to be shown.");
                    // On the UI thread the dialog opens only if some new id does not belong to a
                    // known device. For example, if ids 5 and 9 arrive and device 5 is known, id 9
                    // triggers the dialog; if both were known, nothing is shown.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        IEnumerable<long> unitIds = devices.Select(x => x.UnitID);
                        if (unknownDeviceIds.Any(x => !unitIds.Contains(x)))
                        {
                            m_modalService.NavigateTo(new DeviceNotSupportedViewModel(m_modalService));
                        }
                    });
                }
            }
            catch(Exception ex)
            {
                CoreEventReporter.LogErrorEvent(ex.GetType().Name, ex);
            }
        }
    }
}
