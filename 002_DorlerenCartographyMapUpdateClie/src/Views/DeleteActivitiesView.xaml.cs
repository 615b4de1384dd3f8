/*
 * Code-behind for a WPF user control; the constructor loads the XAML-defined layout and adds no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Views
{
    /// <summary>
    /// Interaction logic for DeleteActivitiesView.xaml
    /// </summary>
    public partial class DeleteActivitiesView : UserControl
    {
        #region Constructor

        public DeleteActivitiesView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
