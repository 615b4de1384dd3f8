using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for UpdatesView.xaml
    /// </summary>
    public partial class UpdatesView : UserControl
    {
        public UpdatesView()
        {
            // Loads UpdatesView.xaml; this view keeps no logic in code-behind.
            InitializeComponent();
        }
    }
}
