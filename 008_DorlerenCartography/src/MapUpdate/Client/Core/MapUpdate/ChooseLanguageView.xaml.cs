/*
 * Code-behind for the language chooser view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    public partial class ChooseLanguageView : UserControl
    {
        public ChooseLanguageView()
        {
            InitializeComponent();
        }
    }
}
