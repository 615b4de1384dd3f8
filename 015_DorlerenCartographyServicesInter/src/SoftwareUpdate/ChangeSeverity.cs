namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.SoftwareUpdate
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
        /// Implicit values are Unspecified 0, High 1, Medium 2, Low 3.
        /// </summary>
        High,

        Medium,

        Low
    }
}
