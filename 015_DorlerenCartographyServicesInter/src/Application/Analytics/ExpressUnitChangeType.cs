namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    /// <summary>
    /// Describes the type of Unit Change.
    /// </summary>
    public enum ExpressUnitChangeType
    {
        /// <summary>
        /// Always use UnitChangeTypeUnspecified to catch upgrade issues, as an unspecified enum will throw an exception within the Analytics services.
        /// </summary>
        ExpressUnitChangeTypeUnspecified,
        
        /// <summary>
        /// Unit added
        /// </summary>
        Added,

        /// <summary>
        /// Unit removed
        /// </summary>
        Removed
    }
}
