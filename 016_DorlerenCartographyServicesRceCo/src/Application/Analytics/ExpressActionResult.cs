namespace Dorleren.Cartography.Services.Rce.Core.Dto.Application.Analytics
{
    /// <summary>
    /// Used to specify the result of an UpdateAction.
    /// </summary>
    public enum ExpressActionResult
    {
        /// <summary>
        /// Always use ResultTypeUnspecified to catch upgrade issues, as an unspecified enum will throw an exception within the Analytics services.
        /// </summary>
        ResultUnspecified,
        
        /// <summary>
        /// Use ResultTypeSuccess to indicate that the Action did not encounter errors.
        /// </summary>
        Success,

        /// <summary>
        /// Use ResultTypeSuccessWithErrors to indicate that the Action finished, but encountered errors.
        /// </summary>
        SuccessWithErrors,

        /// <summary>
        /// Use ResultTypeFailed to indicate that the Action did not finish.
        /// </summary>
        Failure,

        /// <summary>
        /// Use Canceled to indicate that the Action was canceled.
        /// </summary>
        Canceled
    }
}
