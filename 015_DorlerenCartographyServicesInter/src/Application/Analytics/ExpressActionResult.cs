namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    /// <summary>
    /// Used to specify the result of an UpdateAction.
    /// </summary>
    public enum ExpressActionResult
    {
        /// <summary>
        /// Always use ResultUnspecified to catch upgrade issues, as an unspecified enum will throw an exception within the Analytics services.
        /// </summary>
        ResultUnspecified,
        
        /// <summary>
        /// Use Succeeded to indicate that the Action did not encounter errors.
        /// </summary>
        Succeeded,

        /// <summary>
        /// Use SuccessWithErrors to indicate that the Action finished, but encountered errors.
        /// </summary>
        SuccessWithErrors,

        /// <summary>
        /// Use Failed to indicate that the Action did not finish.
        /// </summary>
        Failed,

        /// <summary>
        /// Use Canceled to indicate that the Action was canceled.
        /// </summary>
        Canceled
    }
}
