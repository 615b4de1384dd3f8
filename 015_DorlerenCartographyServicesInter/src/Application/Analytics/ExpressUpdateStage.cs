namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    /// <summary>
    /// Describes the various stages of a Updating a Map or Software package.
    /// </summary>
    public enum ExpressUpdateStage
    {
        /// <summary>
        /// Always use Unspecified to catch upgrade issues, as an unspecified enum will throw an exception within the Analytics services.
        /// </summary>
        Unspecified,
        
        /// <summary>
        /// Indicates that the file is being downloaded.
        /// </summary>
        Download,

        /// <summary>
        /// Indicates that the file is being built.
        /// </summary>
        Build,

        /// <summary>
        /// Indicates that the file is being installed.
        /// </summary>
        Install
    }
}
