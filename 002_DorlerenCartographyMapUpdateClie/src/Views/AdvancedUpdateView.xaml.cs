/*
 * Code-behind for the advanced update view; its only work is loading the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for AdvancedUpdateView.xaml
    /// </summary>
    public partial class AdvancedUpdateView : UserControl
    {
        public AdvancedUpdateView()
        {
            InitializeComponent();
        }
    }
}
