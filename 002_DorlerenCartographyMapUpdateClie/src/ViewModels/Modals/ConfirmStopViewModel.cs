/*
 * Backs a yes/no confirmation in which the confirm command passes true and the cancel command
 * passes false to the modal service's GoBackward, which is the only way the choice leaves the view
 * model.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class ConfirmStopViewModel : NotifyOnUIThreadViewModelBase
    {
        public RelayCommand ConfirmPressedCommand { get; private set; }
        public RelayCommand CancelPressedCommand { get; private set; }

        public ConfirmStopViewModel(IModalService modalService)
        {
            // A null service fails here, before the commands exist, so neither handler can run
            // without one.
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;

            ConfirmPressedCommand = new RelayCommand(ConfirmPressed);
            CancelPressedCommand = new RelayCommand(CancelPressed);
        }

        private void ConfirmPressed()
        {
            m_modalService.GoBackward(true);
        }

        private void CancelPressed()
        {
            m_modalService.GoBackward(false);
        }

        private readonly IModalService m_modalService;
    }
}
