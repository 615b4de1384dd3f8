using System.Windows;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views.Modals
{
    /// <summary>
    /// The dialog shown at start when the network or the proxy blocks the program. Its result is
    /// true when the user chose to change the proxy settings.
    /// </summary>
    public partial class NetworkBlockedView : Window
    {
        private readonly NetworkBlockedViewModel m_viewModel;

        public NetworkBlockedView(NetworkBlockedViewModel viewModel)
        {
            GAssert.ArgumentIsNotNull(() => viewModel, "viewModel");

            InitializeComponent();

            m_viewModel = viewModel;
            DataContext = viewModel;
            m_viewModel.RequestClose += ViewModelOnRequestClose;
            Closed += (sender, e) => m_viewModel.RequestClose -= ViewModelOnRequestClose;
        }

        private void ViewModelOnRequestClose(object sender, BooleanEventArgs e)
        {
            DialogResult = e.Result;
        }
    }
}
