using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>
    public partial class UpdateView : UserControl
    {
        public UpdateView()
        {
            // Loads UpdateView.xaml; this view keeps no logic in code-behind.
            InitializeComponent();
        }
    }
}
