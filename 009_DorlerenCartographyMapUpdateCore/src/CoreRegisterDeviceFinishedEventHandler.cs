/*
 * Handler signature receiving a unit id, a sync registration result and a CoreException.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreRegisterDeviceFinishedEventHandler(long unitId, CoreSyncDeviceRegistrationDto result, CoreException error);
}
