/*
 * Handler signature that receives only the id of the unit whose sync completed.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreSyncCompleteEventHandler (long unitId);
}
