namespace Dorleren.Cartography.Services.Rce.Core.Dto.SoftwareUpdate
{
    /// <summary>
    /// Java Enum containing the severity of the software update.
    /// </summary>
    public enum ChangeSeverity
    {
        /// <summary>
        /// Level should have always been specified.  Flags a problem.
        /// </summary>
        Unspecified,

        /// <summary>
        /// Implicit values are Unspecified 0, Critical 1, Recommended 2, Optional 3.
        /// </summary>
        Critical,

        Recommended,

        Optional
    }
}
