/*
 * Code-behind for a WPF user control; the constructor only loads the XAML markup, and no other
 * behavior lives here.
 */
using System.Windows;
using System.Windows.Controls;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for AppBoxView.xaml
    /// </summary>
    public partial class AppBoxView : UserControl
    {
        #region Constructor

        public AppBoxView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
