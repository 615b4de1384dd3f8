using System;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Globalization;

namespace Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks
{
    /// <summary>
    /// A language pack is simply a locale and an decription (generated below), then all
    /// map and software update content relating to that locale can be found here
    /// </summary>
    public class LanguagePack : IComparable<LanguagePack>
    {
        /// <summary>
        /// The unique key for the pack, we use locale for this
        /// </summary>
        public string Locale { get; private set; }

        /// <summary>
        /// Readable English display name, not guaranteed to be localized
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// All map content for this language pack
        /// </summary>
        public List<MapLanguageFile> MapFiles { get; private set; }

        /// <summary>
        /// All software update content for this language pack
        /// </summary>
        public List<SoftwareLanguageFile> Software { get; set; }

        /// <summary>
        /// Gets the total install size in KB of this language pack
        /// </summary>
        public long TotalInstallSize
        {
            // Recomputed on every get, so it tracks files added later.
            get { return GetLanguagePackSize(false); }
        }

        /// <summary>
        /// Gets the total download size in KB of this language pack
        /// </summary>
        public long TotalDownloadSize
        {
            get { return GetLanguagePackSize(true); }
        }

        /// <summary>
        /// Create a language pack and grab the "friendly locale"
        /// </summary>
        /// <param name="locale">'Raw' culture info - is used as the DBKey for eventual localization</param>
        public LanguagePack(string locale)
        {
            Locale = locale;
            // DisplayName is fixed here and is the only key CompareTo uses for sorting.
            DisplayName = LanguagePackHelper.GetFriendlyLocale(locale);
            MapFiles = new List<MapLanguageFile>();
            Software = new List<SoftwareLanguageFile>();
        }

        /// <summary>
        /// Add a software update to this language pack. dto should always be of type 'Language pack'.
        /// </summary>
        /// <param name="dto">Software update for this language pack</param>
        public void AddSoftwareUpdate(CoreSoftwareUpdateDto dto)
        {
            // No duplicate check. Adding the same update twice counts its size twice.
            Software.Add(new SoftwareLanguageFile(dto));
        }

        /// <summary>
        /// Add a map update to this language pack
        /// </summary>
        /// <param name="dto">core Content Dto mao</param>
        /// <param name="key">map product key</param>
        /// <param name="recommendedPartNumber">The recommended part number for this file (an upgrade of various sorts might supercede it)</param>
        /// <param name="eulaUrl"> EULA if applicable, null otherwise</param>
        public void AddMapUpdate(CoreContentDto dto, string key, string recommendedPartNumber, string eulaUrl)
        {
            // No duplicate check. The same map added twice is listed and summed twice.
            MapFiles.Add(new MapLanguageFile(dto, key, recommendedPartNumber, eulaUrl));
        }

        /// <summary>
        /// Compare two language packs based on the display name
        /// </summary>
        /// <param name="other">this wonderful other language pack</param>
        /// <returns>our compare to</returns>
        /// <seealso cref="BaseString.CompareTo(string)"/>
        public int CompareTo(LanguagePack other)
        {
            // Uses culture-sensitive String.CompareTo. other and DisplayName must not be null.
            return DisplayName.CompareTo(other.DisplayName);
        }

        /// <summary>
        /// Super helper for getting the aggregate size of software and map files for this language pack
        /// </summary>
        /// <param name="isDownload">True if we should try our best to get the download size for items</param>
        /// <returns>size in KB</returns>
        private long GetLanguagePackSize(bool isDownload)
        {
            // Software adds ExpectedKB to both totals. Only maps differ between download and
            // install. For example, 2000 KB of software plus a map of 5000 KB download and 12000
            // KB install gives 7000 and 14000.
            long size = 0;

            // Sum up the language pack software
            size += Software.Sum(software => software.Dto.SoftwareFile.ExpectedKB);

            // Sum up the language pack maps
            foreach (MapLanguageFile map in MapFiles)
            {
                size += isDownload ? map.Dto.GetTotalDownloadKB() : map.Dto.GetTotalInstallKB();
            }
            // With both lists empty the result is 0.
            return size;
        }
    }
}
