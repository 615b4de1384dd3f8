/*
 * Backs the modal shown when an application update is required. Its single command, despite its
 * name, only navigates the modal service backward.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class RequiredAppUpdateViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly IModalService m_modalService;

        public RequiredAppUpdateViewModel(IModalService modalService)
        {
            GLog.Info("Required app update window loaded");
            // The argument check runs before the service is stored and the command is created.
            GAssert.ArgumentIsNotNull(
                () => modalService, "modalService");
            m_modalService = modalService;
            CloseApplicationCommand = new RelayCommand(CloseApplication);
        }

        public RelayCommand CloseApplicationCommand { get; private set; }

        /// <summary>
        /// Only steps the modal service back; nothing here shuts the application down.
        /// </summary>
        public void CloseApplication()
        {
            m_modalService.GoBackward();
        }
    }
}
