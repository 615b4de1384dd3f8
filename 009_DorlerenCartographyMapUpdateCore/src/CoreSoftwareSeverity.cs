namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public enum CoreSoftwareSeverity : int
    {
        /// <summary>
        /// From Unspecified to Critical, higher values mean greater urgency, so those severities
        /// can be compared numerically.
        /// </summary>
        Unspecified = 0,
        Optional    = 1,
        Recommended = 2,
        Critical    = 3,
        LowBattery  = 4
    }
}
