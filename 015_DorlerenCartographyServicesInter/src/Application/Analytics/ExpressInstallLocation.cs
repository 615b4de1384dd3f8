namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    /// <summary>
    /// Describes where an install took place in an AnalyticDetails object.
    /// </summary>
    public enum ExpressInstallLocation
    {
        /// <summary>
        /// No install location.
        /// </summary>
        None,
        
        /// <summary>
        /// Indicates an install happened on the Dorleren unit.
        /// </summary>
        ExpressDevice,

        /// <summary>
        /// Indicates an install happened on the computer.
        /// </summary>
        ComputerOnly
    }
}
