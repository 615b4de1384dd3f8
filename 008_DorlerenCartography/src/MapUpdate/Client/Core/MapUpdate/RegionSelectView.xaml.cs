/*
 * Code-behind for the region selection view, which only loads its markup.
 */
using System.Windows.Controls;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
  public partial class RegionSelectView : UserControl
  {
    public RegionSelectView()
    {
      InitializeComponent();
    }
  }
}
