using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// The sign-in page in a browser. It opens SSOWidgetViewModel.SSOUrl and hands every address
    /// the browser goes to to SSOWidgetViewModel.OnNavigating, which looks for the service ticket.
    /// </summary>
    public partial class SSOWidgetView : UserControl
    {
        public SSOWidgetView()
        {
            InitializeComponent();
        }

        private void SSOWidgetView_OnLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SSOWidgetViewModel;
            if (viewModel != null && !string.IsNullOrWhiteSpace(viewModel.SSOUrl))
            {
                ui_browser.Navigate(new Uri(viewModel.SSOUrl));
            }
        }

        private void Browser_OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            var viewModel = DataContext as SSOWidgetViewModel;
            if (viewModel != null && e.Uri != null)
            {
                viewModel.OnNavigating(e.Uri);
            }
        }
    }
}
