namespace Dorleren.Cartography.Services.Rce.Core.Dto.Application.Analytics
{
    /// <summary>
    /// Describes where an install took place in an AnalyticDetails object.
    /// </summary>
    public enum ExpressInstallLocation
    {
        /// <summary>
        /// Always use InstallLocationUnspecified to catch upgrade issues, as an unspecified enum will throw an exception within the Analytics services.
        /// </summary>
        ExpressInstallLocationUnspecified,
        
        /// <summary>
        /// Indicates an install happened on the Dorleren unit.
        /// </summary>
        Unit,

        /// <summary>
        /// Indicates an install happened on the computer.
        /// </summary>
        Computer
    }
}
