using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.CoreService.Build
{
    /// <summary>
    /// Information concerning a Manifest used in Map Build process.
    /// </summary>
    internal class BuildManifestInfo
    {
        public BuildManifestInfo()
        {
            // The list starts empty rather than null, so callers can add paths right away. The
            // setter can still replace it with null.
            m_relativeFilePaths = new List<string>();
        }

        /// <summary>
        /// Relative to Navkit "Common" folder file path of Manifest.
        /// </summary>
        public string ImageName { get; set; }
        /// <summary>
        /// Volume label of the Map Image.
        /// </summary>
        public string VolumeLabel { get; set; }
        /// <summary>
        /// Part Number of the Manifest.
        /// </summary>
        public string PartNumber { get; set; }
        /// <summary>
        /// Version compatibility of the manifest.
        /// </summary>
        public float Version { get; set; }
        /// <summary>
        /// Collection of relative file paths for each directory seen in Manifest.
        /// </summary>
        public List<string> RelativeFilePaths
        {
            // The list itself is returned, not a copy, so callers change the stored paths
            // directly.
            get
            { return m_relativeFilePaths; }
            // Assigning replaces the whole collection, and any earlier reference still points to
            // the old list.
            set
            { m_relativeFilePaths = value; }
        }

        #region Private Members
        /// <summary>
        /// File paths, relative, for each directory visited.
        /// </summary>
        private List<string> m_relativeFilePaths;
        #endregion

    }
}
