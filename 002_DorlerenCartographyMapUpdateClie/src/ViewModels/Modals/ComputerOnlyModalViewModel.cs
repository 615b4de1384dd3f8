/*
 * Backs a modal with two ways out and a help link: OK closes it with true, Go Back closes it with
 * false, and the link opens a web page without closing the modal. The constructor wires the three
 * commands the view binds to. Each close goes through the shared modal service, which passes the
 * result back to whoever opened the modal.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using System;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    class ComputerOnlyModalViewModel : NotifyOnUIThreadViewModelBase
    {
        /// <summary>
        /// The injected service that closes this modal and carries its boolean result back to the
        /// caller.
        /// </summary>
        private readonly IModalService m_modalService;

        public RelayCommand OkButtonPressedCommand { get; private set; }

        public RelayCommand GoBackButtonPressedCommand { get; private set; }

        public RelayCommand BaseCampLinkPressedCommand { get; private set; }

        public ComputerOnlyModalViewModel(IModalService modalService)
        {
            // Fails at construction if no service is given, since both closing commands depend on
            // it.
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;

            OkButtonPressedCommand = new RelayCommand(OkButtonPressed);
            GoBackButtonPressedCommand = new RelayCommand(GoBackPressed);
            BaseCampLinkPressedCommand = new RelayCommand(BaseCampLinkPressed);

            GLog.Info("ComputerOnlyModal loaded");
        }

        private void OkButtonPressed()
        {
            GLog.Info("ComputerOnlyModal closed - return value: true");

            m_modalService.GoBackward(true);
        }

        private void GoBackPressed()
        {
            GLog.Info("ComputerOnlyModal closed - return value: false");

            m_modalService.GoBackward(false);
        }

        private void BaseCampLinkPressed()
        {
            // A failed launch is logged and swallowed, so the modal stays open and the user can
            // still press OK or Go Back.
            try
            {
                System.Diagnostics.Process.Start("http://www.mapvendor.example/en-US/shop/downloads/basecamp");
            }
            catch (Exception e)
            {
                GLog.Error("Error opening BaseCamp info link");
                GLog.Error(e);
            }
        }
    }
}
