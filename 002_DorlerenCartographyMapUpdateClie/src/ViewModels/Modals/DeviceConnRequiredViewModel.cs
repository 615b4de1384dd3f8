/*
 * Keeps a dialog open until a known device attaches or the user cancels. Both routes share
 * CloseModal, which detaches from the device repository and hands false to the modal service's
 * GoBackward on the UI thread.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class DeviceConnRequiredViewModel : NotifyOnUIThreadViewModelBase
    {
        public RelayCommand CancelButtonPressedCommand { get; private set; }

        public DeviceConnRequiredViewModel(IModalService modalService, IDeviceRepository deviceRepo)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;
            m_deviceRepo = deviceRepo;
            // The handler is subscribed in the constructor and removed only in CloseModal, so the
            // repository holds a reference to this instance until the dialog closes.
            m_deviceRepo.DeviceAttached += OnDeviceAttached;
            CancelButtonPressedCommand = new RelayCommand(CancelButtonPressed);
        }

        private void OnDeviceAttached(object sender, KnownDeviceEventArgs e)
        {
            CloseModal();
        }

        private void CancelButtonPressed()
        {
            CloseModal();
        }

        private void CloseModal()
        {
            // Unsubscribing first means a device that attaches after Cancel no longer triggers a
            // second close.
            m_deviceRepo.DeviceAttached -= OnDeviceAttached;
            DispatcherHelper.CheckBeginInvokeOnUI(() => m_modalService.GoBackward(false));
        }

        private readonly IModalService m_modalService;

        private readonly IDeviceRepository m_deviceRepo;
    }
}
