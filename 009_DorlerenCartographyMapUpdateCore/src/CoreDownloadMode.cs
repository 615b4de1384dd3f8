namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies status for Core downloads
    /// </summary>
    public enum CoreDownloadMode : int
    {
        /// <summary>
        /// Foreground is zero and so the default value of an unset field.
        /// </summary>
        Foreground  = 0,
        Background  = 1
    }
}
