namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Grouping of all file types supported
    /// </summary>
    public enum CoreFileType : int
    {
        /// <summary>
        /// Unspecified is zero, so an unset field reads as no known type.
        /// </summary>
        Unspecified      = 0,
        Deliverable      = 1,
        ManifestContent  = 2,
        Package          = 3,
        PreviewImage     = 4,
        PreviewAudio     = 5,
        JsonPreview      = 6
    }
}
