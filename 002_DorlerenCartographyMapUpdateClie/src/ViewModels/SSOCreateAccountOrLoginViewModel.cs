using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;

using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Asks whether the user wants a new account or to sign in to an existing one before the
    /// device is linked. The answer goes back as an SSOCreateAccountOrLoginResult.
    /// </summary>
    public class SSOCreateAccountOrLoginViewModel
    {
        private readonly IModalService m_modalService;
        private readonly IClientDeviceInfo m_device;

        /// <summary>
        /// The device being added, for its name in the prompt.
        /// </summary>
        public IClientDeviceInfo Device
        {
            get { return m_device; }
        }

        public RelayCommand CreateAccountCommand { get; private set; }
        public RelayCommand LoginCommand { get; private set; }
        public RelayCommand ExitCommand { get; private set; }

        public SSOCreateAccountOrLoginViewModel(IModalService modalService, IClientDeviceInfo device)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;
            m_device = device;

            CreateAccountCommand = new RelayCommand(CreateAccount);
            LoginCommand = new RelayCommand(Login);
            ExitCommand = new RelayCommand(Exit);
        }

        private void CreateAccount()
        {
            m_modalService.GoBackward(SSOCreateAccountOrLoginResult.Create);
        }

        private void Login()
        {
            m_modalService.GoBackward(SSOCreateAccountOrLoginResult.Login);
        }

        private void Exit()
        {
            m_modalService.GoBackward(SSOCreateAccountOrLoginResult.Cancel);
        }
    }
}
