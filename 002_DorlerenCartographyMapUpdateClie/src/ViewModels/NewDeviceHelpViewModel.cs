/*
 * Backs a dialog that either sends the user on to a web page for a device unit or closes. Continue
 * asks the CoreService singleton for an authenticated connect URL for the unit, falls back to
 * CoreOverride.ConnectBaseUrl when that is blank or one of three core exceptions is thrown, opens
 * the URL with the default handler and closes with true. Close closes with false.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class NewDeviceHelpViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Private Members

        private readonly IModalService m_modalService;

        /// <summary>
        /// Unit identifier sent to the service to build the connect URL.
        /// </summary>
        private readonly long m_unitId;

        private readonly CoreService m_service;

        private bool m_setupSuccess;

        #endregion

        #region Public Properties

        public bool SetupSuccess
        {
            get { return m_setupSuccess; }
            set
            {
                m_setupSuccess = value;
                RaisePropertyChanged(() => SetupSuccess);
            }
        }

        public RelayCommand ContinueCommand { get; private set; }
        public RelayCommand CloseCommand { get; private set; }

        #endregion

        #region Constructor

        public NewDeviceHelpViewModel(IModalService modalService, long unitId, bool setupSuccess)
        {
            if (modalService == null)
                throw new ArgumentNullException("modalService");

            m_modalService = modalService;
            m_unitId = unitId;
            SetupSuccess = setupSuccess;
            // The singleton is captured once here and reused by every Continue call.
            m_service = CoreService.Instance;
            ContinueCommand = new RelayCommand(Continue);
            CloseCommand = new RelayCommand(Close);
        }

        #endregion

        #region Private Methods

        private void Continue()
        {
            string connectUrl = string.Empty;
            try
            {
                connectUrl = m_service.GetAuthenticatedConnectUrl(m_unitId);
                // A null, empty or whitespace-only result is treated like a failure and replaced
                // by the base URL.
                if (string.IsNullOrWhiteSpace(connectUrl))
                    connectUrl = CoreOverride.ConnectBaseUrl;
            }
            catch (CoreServiceUnavailableException cue)
            {
                // Each of the three catches logs a warning and uses the base URL; other exception
                // types are not caught and leave Continue before the dialog closes.
                connectUrl = CoreOverride.ConnectBaseUrl;
                GLog.Warning(cue);
            }
            catch (CoreServiceCallFailedException cfe)
            {
                connectUrl = CoreOverride.ConnectBaseUrl;
                GLog.Warning(cfe);
            }
            catch (CoreException ce)
            {
                connectUrl = CoreOverride.ConnectBaseUrl;
                GLog.Warning(ce);
            }

            try
            {
                Process.Start(connectUrl);
            }
            catch (Exception e)
            {
                GLog.Error("NewDeviceHelpViewModel: Failed to launch link");
                GLog.Error(e);
            }
            // Runs even when the launch failed, since that error is caught above.
            m_modalService.GoBackward(true);
        }

        private void Close()
        {
            m_modalService.GoBackward(false);
        }

        #endregion
    }
}
