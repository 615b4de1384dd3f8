namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Unknown is the first member and so the zero value a new field holds before any state is set.
    /// </summary>
    public enum CoreDeviceRegistrationState
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// Registered.
        /// </summary>
        Registered,

        /// <summary>
        /// Device is attached, but registration postponed
        /// </summary>
        Postponed
    }
}
