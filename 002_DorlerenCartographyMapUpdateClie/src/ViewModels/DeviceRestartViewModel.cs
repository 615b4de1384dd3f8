/*
 * Shows a restart-required modal that closes when the user continues or when the repository
 * reports the same unit attaching again. The device is read once from the repository at
 * construction. Each DeviceAttached event is compared with it by UnitID, and on a match Continue
 * is run on the UI thread. Continue also removes the event handler, so later attachments no longer
 * reach this instance. The scan command asks the core service for a fresh device list after a
 * short delay.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels {
    public class DeviceRestartViewModel : NotifyOnUIThreadViewModelBase {
        private bool m_disableButtons;
        private readonly IModalService m_modalService;
        private readonly IDeviceRepository m_deviceRepo;
        private readonly IClientDevice m_device;

        public bool DisableButtons {
            get {
                return m_disableButtons;
            }
            set {
                m_disableButtons = value;
                RaisePropertyChanged(() => DisableButtons);
                ContinueCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand ContinueCommand {
            get;
            private set;
        }

        public RelayCommand ScanForDeviceCommand {
            get;
            private set;
        }

        public DeviceRestartViewModel(IModalService modalService, IDeviceRepository deviceRepo) {
            GLog.Info("Device restart required window loaded");

            GAssert.ArgumentIsNotNull(() => modalService);
            GAssert.ArgumentIsNotNull(() => deviceRepo);
            
            m_modalService = modalService;
            m_deviceRepo = deviceRepo;
            // If this is null, no attach event can ever close the modal automatically.
            m_device =m_deviceRepo.CurrentDevice;

            // This subscription is removed only in Continue.
            m_deviceRepo.DeviceAttached += DeviceRepo_DeviceAttached;

            ContinueCommand = new RelayCommand(Continue, () => !DisableButtons, keepTargetAlive: true);
            // No CanExecute is given, so scanning stays available even while DisableButtons is
            // true.
            ScanForDeviceCommand = new RelayCommand(ScanForDevice);
        }

        public void Continue() {
            DisableButtons = true;
            m_deviceRepo.DeviceAttached -= DeviceRepo_DeviceAttached;
            m_modalService.GoBackward();
        }

        void DeviceRepo_DeviceAttached(object sender, KnownDeviceEventArgs e) {
            IClientDevice attachedDevice = e.Device;
            // For example, if the remembered UnitID is 123, an attach of unit 456 is ignored, and
            // an attach of unit 123 closes the modal.
            if (m_device != null && attachedDevice != null && attachedDevice.UnitID == m_device.UnitID) {
                // The event may arrive off the UI thread. CheckBeginInvokeOnUI runs Continue
                // directly when already on the UI thread and queues it otherwise.
                DispatcherHelper.CheckBeginInvokeOnUI(Continue);
            }
        }

        private void ScanForDevice() {

            // The two-second wait and the service call run on a pool thread, so the command
            // returns at once and the UI is not blocked.
            System.Threading.ThreadPool.QueueUserWorkItem((s) =>
            {
                System.Threading.Thread.Sleep(2 * 1000);

                try {

                    // Both caught failure types are only logged, leaving the modal open for
                    // another scan or Continue.
                    CoreService.Instance.BeginRefreshingAttachedDevices(false);

                } catch (CoreServiceCallFailedException) {

                    GLog.Error("Failed to refresh: CoreService call failed");

                } catch (CoreServiceUnavailableException) {

                    GLog.Error("Failed to refresh: CoreService is unavailable");
                }
            });
        }
    }
}
