namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// A Core API status work loop iteration
    /// </summary>
    public enum CoreApiStatus : int
    {
        /// <summary>
        /// Explicit values keep the numbers stable if members are reordered or stored as integers.
        /// </summary>
        Initializing = 0,
        Available    = 1,
        Connecting   = 2,
        Unavailable  = 3
    }
    
    public delegate void CoreApiStatusChangedEventHandler(CoreApiStatus status);
}
