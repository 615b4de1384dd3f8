namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    /// <summary>
    /// Enum containing the level which the NoticationMessage will be presented in.
    /// </summary>
    /// <remarks>This must match the WebDLC of the same name and all its enums</remarks>
    public enum NotificationLevel
    {
        /// <summary>
        /// Level should have always been specified.  Flags a problem.
        /// </summary>
        NotificationLevelUnspecified,

        /// <summary>
        /// Setsm the level of information to Info
        /// </summary>
        Info,

        /// <summary>
        /// Sets the level of information to Important.
        /// </summary>
        Important,

        /// <summary>
        /// Sets the level of information to Critical.
        /// </summary>
        Critical
    }
}
