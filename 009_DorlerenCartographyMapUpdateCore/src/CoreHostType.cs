namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies host kind
    /// </summary>
    public enum CoreHostType : int
    {
        /// <summary>
        /// Foreground is zero and so the default host kind when none is set.
        /// </summary>
        Foreground  = 0, // required for non-background Core usage / direct Core interaction
        Background  = 1, // required for Transmission support
        Failover    = 2, // indicates host failover procedure
        Local       = Foreground,
        Remote      = Background
    }
}
