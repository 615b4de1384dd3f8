/*
 * Code-behind for the SD card install view; it only loads its XAML-defined layout through
 * InitializeComponent and holds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    /// Interaction logic for SdCardInstallView.xaml
    /// </summary>
    public partial class SdCardInstallView : UserControl
    {
        public SdCardInstallView()
        {
            this.InitializeComponent();
        }
    }
}
