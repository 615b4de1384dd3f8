/*
 * Backs a dialog with a close command and a link command that opens a help web page. The page is
 * opened with the default handler first and with Internet Explorer if that throws; failures are
 * logged, never rethrown. Closing always passes true to the modal service.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.NewDevice
{
    public class EnablePairingViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Private Members

        private readonly IModalService m_modalService;

        #endregion

        #region Public Properties

        public RelayCommand ClosePressedCommand { get; private set; }
        public RelayCommand LinkCommand { get; private set; }

        #endregion

        #region Constructor

        public EnablePairingViewModel(IModalService modalService)
        {
            // Null is rejected at once so later commands can rely on the service.
            if (modalService == null)
                throw new ArgumentNullException("modalService");

            m_modalService = modalService;
            ClosePressedCommand = new RelayCommand(Close);
            LinkCommand = new RelayCommand(LinkClicked);
        }

        #endregion

        #region Private Methods

        private void LinkClicked()
        {
            GLog.Info("Going to Dorleren Ant Pairing Help website.");

            string url = "https://help.vendor.example/support/searchSupport/case.faces?caseId=%7B600f3dd0-3e6a-11dd-d7af-000000000000%7D";

            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                GLog.Error("Error opening url: {0}", url);
                GLog.Error(e);

                try
                {
                    // Only reached when the first launch threw; errors here are logged and
                    // swallowed, so the dialog stays open.
                    Process.Start("iexplore.exe", url);
                }
                catch (Exception ie)
                {
                    GLog.Error("Error opening url using Internet Explorer");
                    GLog.Error(ie);
                }
            }
        }

        private void Close()
        {
            // Passes true, so the caller sees the same result whether or not the link was used.
            m_modalService.GoBackward(true);
        }

        #endregion
    }
}
