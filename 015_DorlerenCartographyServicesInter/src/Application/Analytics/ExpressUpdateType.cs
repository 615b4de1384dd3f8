namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    /// <summary>
    /// The types of updates performed by the expediter.
    /// </summary>
    public enum ExpressUpdateType
    {
        /// <summary>
        /// Always use Unspecified to catch upgrade issues, as an unspecified enum will throw an exception within the Analytics services.
        /// </summary>
        Unspecified,

        /// <summary>
        /// Indicates a application update.
        /// </summary>
        Application,
        
        /// <summary>
        /// Indicates a software update.
        /// </summary>
        Software,

        /// <summary>
        /// Indicates a map update.
        /// </summary>
        Map,

        /// <summary>
        /// Indicates a garage related update.
        /// </summary>
        Garage
    }
}
