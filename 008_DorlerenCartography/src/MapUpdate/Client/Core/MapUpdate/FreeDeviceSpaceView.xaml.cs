using System.Windows;
using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    /// Interaction logic for FreeDeviceSpaceView.xaml
    /// </summary>
    public partial class FreeDeviceSpaceView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FreeDeviceSpaceView()
        {
            // Builds the controls declared in the XAML markup; this class holds no other logic.
            InitializeComponent();
        }
    }
}
