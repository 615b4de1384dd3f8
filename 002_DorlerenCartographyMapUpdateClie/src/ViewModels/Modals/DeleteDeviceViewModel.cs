/*
 * Backs a confirmation modal for removing a device. It collects whether to also delete backups and
 * what to do with the device record. The option properties raise change notifications so the bound
 * view stays in sync. Yes packs their current values into a DeleteDeviceResult, and No returns a
 * fixed decline result; both hand the result to the modal service, which closes the dialog.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class DeleteDeviceViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly IModalService m_modalService;

        public RelayCommand YesPressedCommand { get; private set; }
        public RelayCommand NoPressedCommand { get; private set; }

        private bool m_shouldDeleteBackups;
        public bool ShouldDeleteBackups
        {
            get { return m_shouldDeleteBackups; }
            set
            {
                m_shouldDeleteBackups = value;
                RaisePropertyChanged(() => ShouldDeleteBackups);
            }
        }

        /// <summary>
        /// Set once in the constructor; neither command reads it.
        /// </summary>
        public bool IsConnectDevice { get; private set; }

        private bool m_shouldKeepDevice;
        public bool ShouldKeepDevice
        {
            get { return m_shouldKeepDevice; }
            set
            {
                m_shouldKeepDevice = value;
                RaisePropertyChanged(() => ShouldKeepDevice);
            }
        }

        private bool m_shouldRetireDevice;
        public bool ShouldRetireDevice
        {
            get { return m_shouldRetireDevice; }
            set
            {
                m_shouldRetireDevice = value;
                RaisePropertyChanged(() => ShouldRetireDevice);
            }
        }

        private bool m_shouldRemoveDevice;
        public bool ShouldRemoveDevice
        {
            get { return m_shouldRemoveDevice; }
            set
            {
                m_shouldRemoveDevice = value;
                RaisePropertyChanged(() => ShouldRemoveDevice);
            }
        }

        public DeleteDeviceViewModel(IModalService modalService, bool isConnectDevice)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;

            YesPressedCommand = new RelayCommand(YesPressed);
            NoPressedCommand = new RelayCommand(NoPressed);

            // The defaults delete backups and remove the device unless the user changes the
            // options before pressing Yes.
            ShouldDeleteBackups = true;
            ShouldRemoveDevice = true;

            IsConnectDevice = isConnectDevice;
        }

        void YesPressed()
        {
            // ShouldDeleteBackups takes the field's value at the moment Yes is pressed.
            var value = new DeleteDeviceResult {ShouldDeleteDevice = true, ShouldDeleteBackups = m_shouldDeleteBackups};
            // The options are resolved by priority rather than by exclusivity: Retire wins over
            // Remove, and Keep applies only when neither is set. For example, with the defaults
            // plus Retire checked, both flags are true and the result is Retire.
            if (ShouldRetireDevice)
            {
                value.ConnectDeleteOption = ConnectDeleteOptions.Retire;
            }
            else if (ShouldRemoveDevice)
            {
                value.ConnectDeleteOption = ConnectDeleteOptions.Delete;
            }
            else
            {
                value.ConnectDeleteOption = ConnectDeleteOptions.Keep;
            }
            m_modalService.GoBackward(value);
        }

        void NoPressed()
        {
            // Declining never deletes anything, whatever the current option values are.
            var value = new DeleteDeviceResult { ShouldDeleteDevice = false, ShouldDeleteBackups = false, ConnectDeleteOption = ConnectDeleteOptions.Keep};
            m_modalService.GoBackward(value);
        }
    }
}
