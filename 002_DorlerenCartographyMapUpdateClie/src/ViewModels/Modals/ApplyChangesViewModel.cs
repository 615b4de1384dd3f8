/*
 * Backs a three-way dialog whose result is an ApplyChangesOptions value rather than a boolean.
 * Each button command builds its option and passes it to the modal service's GoBackward, so the
 * opener can tell Apply, DontApply and Cancel apart.
 */
using System.Diagnostics.CodeAnalysis;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class ApplyChangesViewModel : NotifyOnUIThreadViewModelBase
    {
        public RelayCommand ApplyButtonPressedCommand { get; private set; }

        public RelayCommand DontApplyButtonPressedCommand { get; private set; }

        public RelayCommand CancelButtonPressedCommand { get; private set; }

        public ApplyChangesViewModel(IModalService modalService)
        {
            // The service is checked for null before anything else, because every handler depends
            // on it.
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;

            ApplyButtonPressedCommand = new RelayCommand(ApplyButtonPressed);
            DontApplyButtonPressedCommand = new RelayCommand(DontApplyButtonPressed);
            CancelButtonPressedCommand = new RelayCommand(CancelButtonPressed);
        }

        /// <summary>
        /// The Apply, DontApply and Cancel handlers differ only in the option value, and each calls
        /// GoBackward once, so adding a fourth outcome means adding a new option, handler and
        /// command together.
        /// </summary>
        private void ApplyButtonPressed()
        {
            ApplyChangesOptions action = ApplyChangesOptions.Apply;
            
            m_modalService.GoBackward(action);
        }

        private void DontApplyButtonPressed()
        {
            ApplyChangesOptions action = ApplyChangesOptions.DontApply;
            
            m_modalService.GoBackward(action);
        }

        private void CancelButtonPressed()
        {
            ApplyChangesOptions action = ApplyChangesOptions.Cancel;
            
            m_modalService.GoBackward(action);
        }

        private readonly IModalService m_modalService;
    }
}
