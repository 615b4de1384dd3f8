/*
 * Backs a help dialog whose only command closes it through the modal service, passing false as the
 * result.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class SyncDeviceHelpViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Private Members

        private readonly IModalService m_modalService;

        #endregion

        #region Public Properties

        public RelayCommand CloseCommand { get; private set; }

        #endregion

        #region Constructor

        public SyncDeviceHelpViewModel(IModalService modalService)
        {
            // Throws at construction on a null service rather than later when Close runs.
            if (modalService == null)
                throw new ArgumentNullException("modalService");

            m_modalService = modalService;
            CloseCommand = new RelayCommand(Close);
        }

        #endregion

        #region Private Methods

        private void Close()
        {
            // False is the same result the other help dialogs use for a plain close.
            m_modalService.GoBackward(false);
        }

        #endregion
    }
}
