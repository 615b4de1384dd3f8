/*
 * Code-behind that only loads the control's XAML layout; no logic lives here.
 */
using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    public partial class MergeView : UserControl
    {
        public MergeView()
        {
            InitializeComponent();
        }
    }
}
