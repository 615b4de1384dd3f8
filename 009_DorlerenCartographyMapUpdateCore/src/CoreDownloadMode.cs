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
        Background  = 1,
        Full        = Background,
        Remote      = 3,
        Multithreaded = 4,
        Single      = 5
    }
}
