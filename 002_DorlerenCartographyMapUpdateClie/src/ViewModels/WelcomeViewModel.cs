using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// The first screen, shown on the first run and whenever no device is known: it waits for a
    /// device through the splash screen, offers to add one, and once a device is current lets the
    /// user go on to the updates screen.
    /// </summary>
    public class WelcomeViewModel : ScreenViewModel
    {
        private readonly IDeviceRepository m_deviceRepo;

        public WelcomeViewModel(SplashViewModel splashVM, IDeviceRepository deviceRepo)
        {
            GLog.Info("Welcome loaded");
            GAssert.ArgumentIsNotNull(() => splashVM, "splashVM");
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");

            SplashVM = splashVM;
            m_deviceRepo = deviceRepo;

            AddDeviceCommand = new RelayCommand(AddDevice);
            ContinueCommand = new RelayCommand(Continue, () => HasCurrentDevice, keepTargetAlive: true);
        }

        public SplashViewModel SplashVM { get; private set; }

        public bool HasCurrentDevice
        {
            get { return m_deviceRepo.CurrentDevice != null; }
        }

        public RelayCommand AddDeviceCommand { get; private set; }

        public RelayCommand ContinueCommand { get; private set; }

        protected override void OnActivate()
        {
            m_deviceRepo.CurrentDeviceSwitched += DeviceRepoOnCurrentDeviceSwitched;
            SplashVM.Activate();
            RaisePropertyChanged(() => HasCurrentDevice);
        }

        public override void Cleanup()
        {
            m_deviceRepo.CurrentDeviceSwitched -= DeviceRepoOnCurrentDeviceSwitched;
            SplashVM.Deactivate();
            base.Cleanup();
        }

        private void AddDevice()
        {
            ChangeScreenMessage.Send(ScreenType.AddDevice);
        }

        /// <summary>
        /// The main window answers by showing the navigation screen on its updates tab.
        /// </summary>
        private void Continue()
        {
            ChangeScreenMessage.Send(ScreenType.MainUpdate);
        }

        private void DeviceRepoOnCurrentDeviceSwitched(object sender, KnownDeviceEventArgs e)
        {
            RaisePropertyChanged(() => HasCurrentDevice);
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() => ContinueCommand.RaiseCanExecuteChanged());
        }
    }
}
