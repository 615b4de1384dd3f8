namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    /// <summary>
    /// Describes how the Update Explorer exited in an UpdateSession.
    /// </summary>
    public enum ExpressExitReason
    {
        /// <summary>
        /// Always use ExitReasonUnspecified to catch upgrade issues, as an unspecified enum will throw an exception within the Analytics services.
        /// </summary>
        ExpressExitReasonUnspecified,

        /// <summary>
        /// Indicates that the user typically closed the UE.
        /// </summary>
        UserExit,

        /// <summary>
        /// Indicates that the user was flagged to exit by a system shutdown.
        /// </summary>
        SystemShutdown,

        /// <summary>
        /// Indicates that the UE terminated noncompliantly.
        /// </summary>
        ApplicationCrash
    }
}
