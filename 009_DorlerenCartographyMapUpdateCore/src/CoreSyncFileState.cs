namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies known file states for use during synchronization
    /// </summary>
    public enum CoreSyncFileState : int
    {
        /// <summary>
        /// States only advance in this order, so a higher value means further along.
        /// </summary>
        Waiting  = 0,
        Running  = 1,
        Finished = 2
    }

}
