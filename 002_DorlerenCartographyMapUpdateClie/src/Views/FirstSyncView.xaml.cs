/*
 * WPF user control code-behind; the constructor calls InitializeComponent to load the XAML and
 * nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for FirstSyncView.xaml
    /// </summary>
    public partial class FirstSyncView : UserControl
    {
        #region Constructor

        public FirstSyncView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
