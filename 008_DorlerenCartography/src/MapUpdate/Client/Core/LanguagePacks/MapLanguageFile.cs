using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks
{
    /// <summary>
    /// Represents a map file in the language pack.  Very simple container - a bunch of properties bound to the view.
    /// </summary>
    public class MapLanguageFile : ILanguageFile
    {
        /// <summary>
        /// Gets or sets underlying content dto
        /// </summary>
        public CoreContentDto Dto { get; set; }

        /// <summary>
        /// Gets the recommended part number
        /// </summary>
        public string RecommendedPartNumber { get; private set; }

        /// <summary>
        /// Gets the generic product key for the map
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating if this map update is applicable (checkbox on the language pack)
        /// </summary>
        public LanguageFileState State { get; set; }

        /// <summary>
        /// If this map file has a eula, the url will be in this property, otherwise it's null.
        /// </summary>
        public string EulaUrl { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dto">Core dto for map file</param>
        /// <param name="mapKey">Reference key to the map product</param>
        /// <param name="recommendedPartNumber">The recommended part number for this file (an upgrade of various sorts might supercede it)</param>
        /// <param name="eulaUrl">URL to the EULA, if applicable, null otherwise</param>
        public MapLanguageFile(CoreContentDto dto, string mapKey, string recommendedPartNumber, string eulaUrl)
        {
            // Stored without a null check. LanguagePack size totals read Dto.
            Dto = dto;
            // The map product key, fixed after construction by its private setter.
            Key = mapKey;
            RecommendedPartNumber = recommendedPartNumber;
            // Null here means the map has no EULA.
            EulaUrl = eulaUrl;
        }
    }
}
