namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile.Analytics
{
    /// <summary>
    /// The state of the mobile application when an event was recorded. No client sets a value
    /// yet, so only the unspecified zero value is declared.
    /// </summary>
    public enum ApplicationState
    {
        /// <summary>
        /// Application state was not specified.
        /// </summary>
        Unspecified
    }
}
