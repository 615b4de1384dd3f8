using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Shown when the tracker being linked belongs to another account: the user either takes it
    /// over (its data on the other account stays there, the tracker starts afresh on this one) or
    /// leaves it. The answer goes back as a bool, true to take it over.
    /// </summary>
    public class WellnessFactoryResetViewModel
    {
        private readonly IModalService m_modalService;

        public IClientDeviceInfo Device { get; private set; }

        public RelayCommand ContinueCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public WellnessFactoryResetViewModel(IModalService modalService, IClientDeviceInfo device)
        {
            GLog.Info("Wellness factory reset loaded");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => device, "device");

            m_modalService = modalService;
            Device = device;

            ContinueCommand = new RelayCommand(Continue);
            CancelCommand = new RelayCommand(Cancel);
        }

        private void Continue()
        {
            GLog.Info("Taking over device {0} from another account", Device.UnitID);
            m_modalService.GoBackward(true);
        }

        private void Cancel()
        {
            m_modalService.GoBackward(false);
        }
    }
}
