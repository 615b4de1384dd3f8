/*
 * Shows a modal message asking the user to choose among the given regions and closes the modal
 * with true on Accept or false on Back or Cancel. More than one region is shown as a bulleted list
 * on separate lines; a single region is named inline in one sentence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
  public partial class RegionNoAsrMessageBoxView : UserControl
  {
    private readonly IModalService m_modalService;
    public RegionNoAsrMessageBoxView(IEnumerable<string> asrRegions, IModalService modalService)
    {
      InitializeComponent();
      GAssert.ArgumentIsNotNull(() => modalService);
      m_modalService = modalService;

      StringBuilder message = new StringBuilder();

      // Each region goes on its own line after the selection prompt, prefixed with an indented
      // bullet.
      if (asrRegions.Count() > 1)
      {
        message.AppendLine(Properties.Resources.PleaseSelectOne);
        foreach (string asr in asrRegions)
        {
          message.Append("\n   • ");
          message.Append(asr);
        }

      }
      else
      {
        // A single region is appended inline after the prompt, followed by a full stop.
        message.Append(Properties.Resources.PleaseSelect);
        message.Append(asrRegions.First());
        message.Append(".");
      }

      ui_asrRegionsTextBlock.Text = message.ToString();
      // Binds the view to itself.
      DataContext = this;
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
      m_modalService.GoBackward(false);
    }

    private void AcceptButton_Click(object sender, RoutedEventArgs e)
    {
      // Only Accept reports true to the modal service; Back and Cancel both report false.
      m_modalService.GoBackward(true);
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      m_modalService.GoBackward(false);
    }
  }
}
