namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    /// <summary>
    /// Describes an interrogator option.
    /// </summary>
    public enum ExpressInterrogatorOption
    {
        /// <summary>
        /// No interrogator option.
        /// </summary>
        None,
        
        /// <summary>
        /// Indicates the additional backups option.
        /// </summary>
        AdditionalBackups,

        /// <summary>
        /// Indicates the minimum space required option.
        /// </summary>
        MinimumSpaceRequired,
        
        /// <summary>
        /// Indicates the low storage percentage option.
        /// </summary>
        LowStoragePercentage,
    }
}
