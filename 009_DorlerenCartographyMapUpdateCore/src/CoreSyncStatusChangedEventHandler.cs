/*
 * Handler signature receiving a unit id and its CoreSyncStatusDto sync status.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreSyncStatusChangedEventHandler (long unitId, CoreSyncStatusDto syncStatus);
}
