using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Views.Modals;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// The help opened over the content area, closed back to the screen underneath.
    /// </summary>
    public class TourViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly ContentGridModal m_contentGridModal;

        public TourViewModel(ContentGridModal contentGridModal)
        {
            GLog.Info("Tour loaded");
            GAssert.ArgumentIsNotNull(() => contentGridModal, "contentGridModal");

            m_contentGridModal = contentGridModal;
            CloseCommand = new RelayCommand(Close);
        }

        public RelayCommand CloseCommand { get; private set; }

        /// <summary>
        /// Going back runs the main window's callback, which marks help as closed.
        /// </summary>
        private void Close()
        {
            m_contentGridModal.GoBackward();
        }
    }
}
