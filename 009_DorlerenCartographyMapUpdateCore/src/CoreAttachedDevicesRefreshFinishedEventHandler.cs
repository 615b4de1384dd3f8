/*
 * Handler signature receiving one CoreException when an attached-devices refresh finishes.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreAttachedDevicesRefreshFinishedEventHandler(CoreException error);
}
