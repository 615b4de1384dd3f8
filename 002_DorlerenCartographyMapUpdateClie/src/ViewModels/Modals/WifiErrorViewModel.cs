/*
 * Backs an error modal with a header, body text and a single OK action that closes it by
 * navigating backward without a result. WifiEditViewModel opens it with resource strings and
 * passes an empty body for an invalid SSID.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class WifiErrorViewModel
    {
        #region Fields

        private readonly IModalService m_modalService;

        #endregion Fields

        #region Properties

        public string Header { get; private set; }

        public string Body { get; private set; }

        public RelayCommand OkCommand { get; private set; }

        #endregion Properties

        #region Constructors

        public WifiErrorViewModel(IModalService modalService, string header, string body)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;
            Header = header;
            Body = body;

            OkCommand = new RelayCommand(Ok);
        }

        #endregion Constructors

        #region Methods

        private void Ok()
        {
            m_modalService.GoBackward();
        }

        #endregion Methods
    }
}
