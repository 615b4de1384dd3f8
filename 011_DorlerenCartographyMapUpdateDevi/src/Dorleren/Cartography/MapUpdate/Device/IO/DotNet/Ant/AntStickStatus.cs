namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant
{
    /// <summary>
    /// Values run upward from Unknown = 0. Members are assigned implicitly by position, so adding
    /// one in the middle shifts every value after it.
    /// </summary>
    public enum AntStickStatus
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Not connected
        /// </summary>
        Disconnected,

        /// <summary>
        /// Connected, but status unknown
        /// </summary>
        ConnectedUnknown,

        /// <summary>
        /// Connected but reporting as an invalid response
        /// </summary>
        ConnectedUnavailable,

        /// <summary>
        /// Connected and reporting normally
        /// </summary>
        ConnectedAvailable,

        /// <summary>
        /// A state the callers name; the ANT manager does not report it
        /// </summary>
        IncorrectInstallation,

        /// <summary>
        /// Names the callers use for the connected states above
        /// </summary>
        Busy = ConnectedUnavailable,
        Searching = ConnectedUnknown
    }
}
