/*
 * Builds a record of the user's install choice only through four static factories, each of which
 * checks the choice against options.Prerequisites before calling the private constructor. The
 * region-based factories also read the recommended and available content of options.MapUpdate, and
 * reject a part number that is not permitted or not offered. Every failed check throws
 * InvalidOperationException. The result holds a part number, an SD flag, a file-removal flag and a
 * locale, and only the file-removal factory sets the locale.
 */
using System;
using System.Linq;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    ///     The user supplied details about what they want to install.
    /// </summary>
    public class MapInstallStrategy
    {
        /// <summary>
        ///     The part number of the map
        /// </summary>
        public string MapPartNumber { get; private set; }

        /// <summary>
        ///     Whether to install to SD
        /// </summary>
        public bool SDAllowed { get; private set; }

        /// <summary>
        ///     Whether to remove extraneous files before installing
        /// </summary>
        public bool RemoveExtraneousFiles { get; private set; }

        /// <summary>
        ///     The selected locale to index
        /// </summary>
        public string SelectedLocale { get; private set; }

        // We need to use factory methods here because in some cases some of the defaults taken by MapInstallStrategy are invalid given
        // the prerequisites to an update.

        public static MapInstallStrategy CreateSDStrategy(IMapInstallOptions options)
        {
            GAssert.ArgumentIsNotNull(() => options, "options");

            // Either SD prerequisite is enough; with neither present, SD installation is rejected.
            if (!options.Prerequisites.Contains(MapInstallPrerequisite.SDRequired) && !options.Prerequisites.Contains(MapInstallPrerequisite.SDConfirmationRequired))
            {
                throw new InvalidOperationException("SD installation is an invalid install option");
            }

            // Part number and locale stay null, so only the SD placement differs from the default
            // install.
            return new MapInstallStrategy(null, true, false, null);
        }

        public static MapInstallStrategy CreateRegionStrategy(string mapPartNumber, IMapInstallOptions options)
        {
            // The recommended part number always passes this check; any other needs
            // SmallerRegionRequired or Under2GBMapRequired. For example, choosing Y when X is
            // recommended and only FileRemovalRequired is listed throws.
            if ((mapPartNumber != options.MapUpdate.RecommendedContent.PartNumber) &&
                (!options.Prerequisites.Contains(MapInstallPrerequisite.SmallerRegionRequired)) &&
                (!options.Prerequisites.Contains(MapInstallPrerequisite.Under2GBMapRequired)))
            {
                throw new InvalidOperationException("Changing region is an invalid install option");
            }

            // Even a permitted part number must be in the available content; matching is an exact,
            // case-sensitive string comparison and takes the first hit.
            var matchingContent = options.MapUpdate.AvailableContent.FirstOrDefault(x => x.PartNumber == mapPartNumber);
            if (matchingContent == null)
            {
                throw new InvalidOperationException("Invalid region");
            }

            // Stores the matched content's part number, which compares equal to the argument.
            return new MapInstallStrategy(matchingContent.PartNumber, false, false, null);
        }

        public static MapInstallStrategy CreateFileRemovalStrategy(IMapInstallOptions options, string locale)
        {
            if (!options.Prerequisites.Contains(MapInstallPrerequisite.FileRemovalRequired))
            {
                throw new InvalidOperationException("Removing files is an invalid install option");
            }

            // The locale is passed through unchecked, so a null locale is stored as null.
            return new MapInstallStrategy(null, false, true, locale);
        }

        public static MapInstallStrategy CreateSDAndRegionStrategy(string mapPartNumber, IMapInstallOptions options)
        {
            // Throws only when the part number differs from the recommended one and none of the
            // four prerequisites is present, so any single one of them, including an SD
            // prerequisite, admits a different region.
            if ((mapPartNumber != options.MapUpdate.RecommendedContent.PartNumber) &&
                (!options.Prerequisites.Contains(MapInstallPrerequisite.SmallerRegionRequired)) &&
                (!options.Prerequisites.Contains(MapInstallPrerequisite.Under2GBMapRequired)) &&
                (!options.Prerequisites.Contains(MapInstallPrerequisite.SDRequired)) &&
                (!options.Prerequisites.Contains(MapInstallPrerequisite.SDConfirmationRequired)))
            {
                throw new InvalidOperationException("Changing regions with SD installation is an invalid install option");
            }

            // The same availability lookup as the region-only factory.
            var matchingContent = options.MapUpdate.AvailableContent.FirstOrDefault(x => x.PartNumber == mapPartNumber);
            if (matchingContent == null)
            {
                throw new InvalidOperationException("Invalid region");
            }
            // Sets both the chosen part number and the SD flag, leaving file removal off.
            return new MapInstallStrategy(matchingContent.PartNumber, true, false, null);
        }

        /// <summary>
        /// Being private means every instance has passed one of the factory checks above.
        /// </summary>
        private MapInstallStrategy(string map, bool sdAllowed, bool removeExtraneous, string locale)
        {
            this.MapPartNumber = map;
            this.SDAllowed = sdAllowed;
            this.RemoveExtraneousFiles = removeExtraneous;
            this.SelectedLocale = locale;
        }
    }
}
