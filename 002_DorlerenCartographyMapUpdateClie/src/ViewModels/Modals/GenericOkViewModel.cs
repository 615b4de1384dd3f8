/*
 * Backs a simple modal that shows an optional title, up to two message lines and a single button;
 * pressing the button closes the modal by navigating backward with a result of true.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class GenericOkViewModel
    {
        #region Fields

        private readonly IModalService m_modalService;

        #endregion Fields

        #region Properties

        public string Title { get; private set; }

        public string ButtonText { get; private set; }

        public string Message1 { get; private set; }

        public string Message2 { get; private set; }

        public RelayCommand OkPressedCommand { get; private set; }

        /// <summary>
        /// Lets the view hide the title when it is null, empty or only whitespace; the two message
        /// flags below use the same test on their own text.
        /// </summary>
        public bool ShowTitle
        {
            get { return !string.IsNullOrWhiteSpace(Title); }
        }

        public bool ShowMessage1
        {
            get { return !string.IsNullOrWhiteSpace(Message1); }
        }

        public bool ShowMessage2
        {
            get { return !string.IsNullOrWhiteSpace(Message2); }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// message2 defaults to an empty string, so callers that pass only one message get
        /// ShowMessage2 false.
        /// </summary>
        public GenericOkViewModel(IModalService modalService, string title, string buttonText, string message1, string message2 = "")
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;
            Title = title;
            ButtonText = buttonText;
            Message1 = message1;
            Message2 = message2;

            OkPressedCommand = new RelayCommand(OkPressed);
        }

        #endregion Constructors

        #region Methods

        private void OkPressed()
        {
            // The value true is handed back to the modal service as this modal's result.
            m_modalService.GoBackward(true);
        }

        #endregion Methods
    }
}
