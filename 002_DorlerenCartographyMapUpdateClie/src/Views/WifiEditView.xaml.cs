using System.Windows;
using System.Windows.Controls;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// The Wi-Fi network editor. A PasswordBox cannot be bound, so OK hands its text to
    /// WifiEditViewModel.OkPressed.
    /// </summary>
    public partial class WifiEditView : UserControl
    {
        public WifiEditView()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as WifiEditViewModel;
            if (viewModel != null)
            {
                viewModel.OkPressed(ui_passwordBox.Password);
            }
        }
    }
}
