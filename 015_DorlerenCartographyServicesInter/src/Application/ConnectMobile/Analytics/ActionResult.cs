namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile.Analytics
{
    /// <summary>
    /// The result of a mobile sync or handshake. The values follow ExpressActionResult.
    /// </summary>
    public enum ActionResult
    {
        /// <summary>
        /// Result was not specified.
        /// </summary>
        ResultUnspecified,

        Succeeded,

        SuccessWithErrors,

        Failed,

        Canceled
    }
}
