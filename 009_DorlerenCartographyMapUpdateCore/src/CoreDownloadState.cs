namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Grouping of all file level download states supported by the Web Service
    /// </summary>
    public enum CoreDownloadState : int
    {
        /// <summary>
        /// Verifying is numbered after Complete, so numeric order does not follow the order of
        /// work.
        /// </summary>
        Queued = 0,
        Preparing = 1,
        Downloading = 2,
        Complete = 3,
        Verifying = 4,
        Failed = 5
    }
}
