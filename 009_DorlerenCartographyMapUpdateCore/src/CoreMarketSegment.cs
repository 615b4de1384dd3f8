namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies the known market segments
    /// </summary>
    public enum CoreMarketSegment : int
    {
        Unspecified = 0,
        Unknown = 1,
        Automotive = 2,
        Golf = 3,
        Fitness = 4,
        Recreation = 5,
        Aviation = 6,
        Marine = 7,
        Wellness = 8,
        /// <summary>
        /// Values 10 and 11 are not used; Smartband is fixed at 12, so new members must not take
        /// it.
        /// </summary>
        Zalnodor = 9,
        Smartband = 12
    }
}
