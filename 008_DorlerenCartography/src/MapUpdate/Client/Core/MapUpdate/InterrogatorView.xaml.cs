using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    /// Interaction logic for InterrogatorView.xaml
    /// </summary>
    public partial class InterrogatorView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InterrogatorView()
        {
            // Builds the controls declared in the XAML markup; this class holds no other logic.
            InitializeComponent();
        }
    }
}
