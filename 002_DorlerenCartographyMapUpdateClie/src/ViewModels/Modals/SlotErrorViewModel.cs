/*
 * Backs an error dialog showing a device model and a maximum app count, both fixed at
 * construction; its only command closes the dialog through the modal service without a result.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class SlotErrorViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Private Members

        private readonly IModalService m_modalService;
        private string m_deviceModel;
        private int m_maxAppsNr;

        #endregion

        #region Public Properties

        /// <summary>
        /// Read-only with no change notification, since the value is set only in the constructor;
        /// deviceModel is stored as given, null included.
        /// </summary>
        public string DeviceModel
        {
            get { return m_deviceModel; }
        }

        public int MaxAppNr
        {
            get { return m_maxAppsNr; }
        }

        public RelayCommand OkButtonPressedCommand { get; private set; }

        #endregion

        #region Constructor

        public SlotErrorViewModel(IModalService modalService, string deviceModel, int maxAppsNr)
        {
            GAssert.ArgumentIsNotNull(() => modalService);
            m_modalService = modalService;
            OkButtonPressedCommand = new RelayCommand(OkButtonPressed);
            m_deviceModel = deviceModel;
            m_maxAppsNr = maxAppsNr;
        }

        #endregion

        #region Private Methods

        private void OkButtonPressed()
        {
            // Unlike the other dialogs here, no result value is passed back.
            m_modalService.GoBackward();
        }

        #endregion
    }
}
