/*
 * Yes/no confirmation modal: each command hands a bool back through the modal service's
 * GoBackward, true for yes and false for no.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class WellnessExitConfirmationViewModel
    {
        private readonly IModalService m_modalService;
        public RelayCommand YesCommand { get; private set; }
        public RelayCommand NoCommand { get; private set; }


        public WellnessExitConfirmationViewModel(IModalService modalService)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;

            YesCommand = new RelayCommand(YesPressed);
            NoCommand = new RelayCommand(NoPressed);
        }

        /// <summary>
        /// The choice is not stored here; it reaches the caller only through the modal service.
        /// </summary>
        private void YesPressed()
        {
            m_modalService.GoBackward(true);
        }

        private void NoPressed()
        {
            m_modalService.GoBackward(false);
        }

    }
}
