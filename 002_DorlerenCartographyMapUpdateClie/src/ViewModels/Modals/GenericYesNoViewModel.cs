/*
 * Backs a reusable yes/no dialog that shows a question supplied by the caller. The dialog closes
 * through the modal service with true for Yes and false for No.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    /// <summary>
    /// Inquiry is set only in the constructor, so this class raises no change notifications.
    /// </summary>
    public class GenericYesNoViewModel
    {
        private readonly IModalService m_modalService;

        public string Inquiry { get; private set; }

        public RelayCommand YesPressedCommand { get; private set; }
        public RelayCommand NoPressedCommand { get; private set; }

        public GenericYesNoViewModel(IModalService modalService, string inquiry)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            // A null, empty or whitespace-only question is rejected, so the dialog never shows a
            // blank prompt.
            GAssert.IsNotNullOrWhiteSpace(() => inquiry, "inquiry");

            m_modalService = modalService;

            Inquiry = inquiry;

            YesPressedCommand = new RelayCommand(YesPressed);
            NoPressedCommand = new RelayCommand(NoPressed);
        }

        void YesPressed()
        {
            m_modalService.GoBackward(true);
        }

        void NoPressed()
        {
            m_modalService.GoBackward(false);
        }
    }
}
