namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies the known message importance levels
    /// </summary>
    public enum CoreNotificationLevel : int
    {
        /// <summary>
        /// From Unspecified to Critical, higher values mark more important messages, so those
        /// levels can be compared numerically.
        /// </summary>
        Unspecified = 0,
        Info = 1,
        Important = 2,
        Critical = 3,
        BankedInfo = 4,
        Current = 5
    }
}
