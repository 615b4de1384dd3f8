/*
 * Sets the splash screen's status message from core-service availability and device changes. The
 * constructor subscribes to API status changes and picks the initial message. OnActivate adds the
 * current-device handler, and Cleanup removes both handlers before the base cleanup. Refresh asks
 * the core service to rescan attached devices, and ShowHowToConnectTips opens a help message box
 * through the modal service.
 */
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.renu.Views;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class SplashViewModel : ScreenViewModel
    {
        private readonly IDeviceRepository m_deviceRepo;
        private readonly IModalService m_modalService;

        private string m_message;

        public RelayCommand RefreshCommand { get; private set; }
        public RelayCommand ShowHowToConnectTipsCommand { get; private set; }

        /// <summary>
        /// Computed from the repository on each read, so OnCurrentDeviceChanged has to raise it for
        /// bindings to see device changes.
        /// </summary>
        public bool AreAnyDevicesAttached
        {
            get { return m_deviceRepo.AllDevices.Any(); }
        }

        public string Message
        {
            get { return m_message; }
            set
            {
                m_message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public SplashViewModel(IDeviceRepository deviceRepo, IModalService modalService)
        {
            GAssert.ArgumentIsNotNull(() => deviceRepo);
            GAssert.ArgumentIsNotNull(() => modalService);

            m_deviceRepo = deviceRepo;
            m_modalService = modalService;

            CoreService.Instance.ApiStatusChanged += InstanceOnApiStatusChanged;
            // An unavailable service takes precedence. Otherwise the text depends on whether the
            // repository already lists a device.
            if (CoreService.Instance.ApiStatus != CoreApiStatus.Available)
            {
                Message = Resources.CoreServiceStopped;
            }
            else
            {
                Message = AreAnyDevicesAttached ? Resources.LoadingDeviceInfo : Resources.AttachDevice;
            }
            ShowHowToConnectTipsCommand = new RelayCommand(ShowHowToConnectTips);
            RefreshCommand = new RelayCommand(Refresh);
        }

        /// <summary>
        /// Core failures are only logged and the message is left as it is. If a device switch
        /// follows, OnCurrentDeviceChanged updates it.
        /// </summary>
        private void Refresh()
        {
            try
            {
                CoreService.Instance.BeginRefreshingAttachedDevices(false);
            }
            catch (CoreServiceCallFailedException)
            {
                GLog.Error("Failed to refresh: CoreService call failed");
            }
            catch (CoreServiceUnavailableException)
            {
                GLog.Error("Failed to refresh: CoreService is unavailable");
            }
        }
 
        public void ShowHowToConnectTips()
        {
            var caption = Resources.Help;
            var body = Resources.HelpHowToDetectDevice;

            m_modalService.NavigateTo<bool>(new MessageBoxView(MessageBoxView.Buttons.OK, caption, body, m_modalService), null);
        }

        protected override void OnInitialize()
        {
        }

        /// <summary>
        /// Device-switch handling starts on activation, not in the constructor, and Cleanup removes
        /// it.
        /// </summary>
        protected override void OnActivate()
        {
            m_deviceRepo.CurrentDeviceSwitched += OnCurrentDeviceChanged;
        }

        public override void Cleanup()
        {
            CoreService.Instance.ApiStatusChanged -= InstanceOnApiStatusChanged;
            m_deviceRepo.CurrentDeviceSwitched -= OnCurrentDeviceChanged;
            base.Cleanup();
        }

        /// <summary>
        /// When the service becomes available, the message resets to the attach prompt without
        /// checking for attached devices, unlike the constructor.
        /// </summary>
        private void InstanceOnApiStatusChanged(CoreApiStatus status)
        {
            if (status != CoreApiStatus.Available)
            {
                Message = Resources.CoreServiceStopped;
            }
            else
            {
                Message = Resources.AttachDevice;
            }
        }

        /// <summary>
        /// With no current device the attach prompt comes back, and a device on Dorleren-mode USB
        /// storage gets its own support message. Any other device leaves the message unchanged.
        /// </summary>
        private void OnCurrentDeviceChanged(object sender, KnownDeviceEventArgs knownDeviceEventArgs)
        {
            if (m_deviceRepo.CurrentDevice == null)
            {
                Message = Resources.AttachDevice;
            }
            else if (m_deviceRepo.CurrentDevice.DeviceStorageType == Device.DataTypes.DeviceMountPoint.StorageType.DorlerenModeUsb)
            {
                //This device is a Dorleren Mode device
                Message = Resources.DorlerenModeSupport;
            }

            RaisePropertyChanged(() => AreAnyDevicesAttached);
        }
    }
}
