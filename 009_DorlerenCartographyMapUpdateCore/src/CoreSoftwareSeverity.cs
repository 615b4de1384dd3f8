namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public enum CoreSoftwareSeverity : int
    {
        /// <summary>
        /// Higher values mean greater urgency, so severities can be compared numerically.
        /// </summary>
        Unspecified = 0,
        Optional    = 1,
        Recommended = 2,
        Critical    = 3
    }
}
