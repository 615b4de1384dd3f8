namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies known device sync types
    /// </summary>
    public enum CoreSyncType : int
    {
        /// <summary>
        /// New sync types go at the end so existing values keep their numbers.
        /// </summary>
        SyncDownload, // note: both SyncDownload and SyncUpload were added for for release 2.8
        SyncUpload,
        Firmware
    }
}
