/*
 * Backs a message dialog that shows the device model passed in at construction and offers a single
 * OK command, which calls the modal service's GoBackward with no result value.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class NoSpaceDeviceViewModel : NotifyOnUIThreadViewModelBase
    {
        public string DeviceModel { get { return m_deviceModel; } }

        public RelayCommand OkButtonPressedCommand { get; private set; }


        public NoSpaceDeviceViewModel(IModalService modalService, string deviceModel)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;

            OkButtonPressedCommand = new RelayCommand(OkButtonPressed);

            // Only the service is validated, so deviceModel is stored as given, without a null
            // check, and exposed read-only through DeviceModel.
            m_deviceModel = deviceModel;
        }

        private void OkButtonPressed()
        {
            m_modalService.GoBackward();
        }

        private readonly IModalService m_modalService;

        private string m_deviceModel;
    }
}
