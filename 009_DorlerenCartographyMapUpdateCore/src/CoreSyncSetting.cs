namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies setting that can be configured using the settings endpoint
    /// </summary>
    public enum CoreSyncSetting : int
    {
        /// <summary>
        /// Its place in the list sets its value, so do not reorder; the setting lasts across host
        /// switches while the client stays logged in.
        /// </summary>
        AutoSync, // Specifies whether the PCW should automatically synchronize a device that is detected. This setting is maintained across host switches as long as the client login remains in place
        AutoInstallSoftware // Specifies whether the PCW should automatically install software or wait for the user to start an installation. This setting is maintained across host switches as long as the client login remains in place
    }
}
