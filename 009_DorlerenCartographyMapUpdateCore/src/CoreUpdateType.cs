namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Enumeration of supported update types
    /// </summary>
    public enum CoreUpdateType : int
    {
        /// <summary>
        /// Explicit numbers keep stored or sent values stable when members are added.
        /// </summary>
        Application = 0,
        Software    = 1,
        Map         = 2,
        Garage      = 3,
        Apps        = 4,
        Reinstall   = 5
    }
}
