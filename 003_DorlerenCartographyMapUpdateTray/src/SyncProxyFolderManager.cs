namespace Dorleren.Cartography.MapUpdate.TrayApplication
{
    /// <summary>
    /// Stands for the tray's share of the sync proxy folders. The service (its CoreSyncManager)
    /// creates a proxy folder for each tracker device and watches them, so the tray keeps no
    /// folder state of its own.
    /// </summary>
    public class SyncProxyFolderManager
    {
    }
}
