/*
 * Wraps a language pack for a checkable list, copying its display name and total download size.
 * Notes holds the display names of its map files, followed by those of its software files.
 */
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
  public class ListItem
  {
    /// <summary>
    /// IsChecked is the only settable value; everything else is fixed when the item is built.
    /// </summary>
    public bool IsChecked { get; set; }
    public string DisplayName { get; private set; }
    public LanguagePack LanguagePack { get; private set; }
    public List<string> Notes { get; private set; }
    public long Size { get; private set; }

    internal ListItem(LanguagePack languagePack)
    {
      this.LanguagePack = languagePack;
      this.DisplayName = languagePack.DisplayName;
      this.Notes = new List<string>();
      this.Size = languagePack.TotalDownloadSize;

      foreach (MapLanguageFile mapFile in languagePack.MapFiles)
      {
        Notes.Add(mapFile.Dto.DisplayName);
      }

      foreach (SoftwareLanguageFile softwareFile in languagePack.Software)
      {
        Notes.Add(softwareFile.Dto.DisplayName);
      }
    }
  }
}
