/*
 * Backs a help dialog with three commands: close, retry and open a support web page. Close and
 * retry both dismiss the dialog through the injected modal service, passing false or true so the
 * caller can tell them apart. The web page is opened with the system's default handler and, if
 * that throws, with Internet Explorer; any failure is only logged, never rethrown. Whether the
 * retry option is shown is fixed at construction.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System;
using System.Diagnostics;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class AntHelpViewModel
    {
        #region Private Members

        /// <summary>
        /// Set once in the constructor and used by both close and retry to end the dialog.
        /// </summary>
        private IModalService m_modalService;

        #endregion

        #region Public Properties

        public RelayCommand ClosePressedCommand { get; private set; }

        public RelayCommand SearchManualsCommand { get; private set; }

        public RelayCommand RetryCommand { get; private set; }

        /// <summary>
        /// The private setter is only called in the constructor, so the value never changes after
        /// construction.
        /// </summary>
        public bool IsRetryVisible { get; private set; }

        #endregion

        #region Constructor

        public AntHelpViewModel(IModalService modalService, bool isRetryVisble)
        {
            GAssert.ArgumentIsNotNull(() => modalService);
            m_modalService = modalService;
            IsRetryVisible = isRetryVisble;
            ClosePressedCommand = new RelayCommand(Close);
            SearchManualsCommand = new RelayCommand(SearchManuals);
            RetryCommand = new RelayCommand(OnRetry);
        }

        #endregion

        #region Private Methods

        private void Close()
        {
            m_modalService.GoBackward(false);
        }

        private void OnRetry()
        {
            m_modalService.GoBackward(true);
        }

        private void SearchManuals()
        {
            GLog.Info("Going to Dorleren ANT Pairing FAQ website.");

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
                    // This fallback only runs if the first launch threw; errors here are logged
                    // and swallowed, so the dialog stays open.
                    Process.Start("iexplore.exe", url);
                }
                catch (Exception ie)
                {
                    GLog.Error("Error opening url using Internet Explorer");
                    GLog.Error(ie);
                }
            }
        }

        #endregion
    }
}
