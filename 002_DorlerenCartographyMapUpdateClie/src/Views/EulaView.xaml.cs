/*
 * Code-behind for a WPF user control; all it does is load the XAML layout in its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for EulaView.xaml
    /// </summary>
    public partial class EulaView : UserControl
    {
        #region Constructor

        public EulaView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
