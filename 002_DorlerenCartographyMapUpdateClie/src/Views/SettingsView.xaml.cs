/*
 * Copies the proxy password by hand between the password box and the settings view model, filling
 * the box once loading completes and writing each later change back.
 */
using System.Windows;
using System.Windows.Controls;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void OnLoadComplete(object sender, RoutedEventArgs e)
        {
            SettingsViewModel viewModel = DataContext as SettingsViewModel;
            // When the data context is missing or is not a settings view model, the handler does
            // nothing.
            if (viewModel != null)
            {
                viewModel.UpdateProxyOptions();
                ui_proxyPasswordBox.Password = viewModel.ProxyPassword;
            }
        }

        private void OnProxyPasswordChanged(object sender, RoutedEventArgs e)
        {
            SettingsViewModel viewModel = DataContext as SettingsViewModel;
            if (viewModel != null)
            {
                // Each change is written straight back, so the view model's password follows what
                // was typed.
                viewModel.ProxyPassword = ui_proxyPasswordBox.Password;
            }
        }
    }
}
