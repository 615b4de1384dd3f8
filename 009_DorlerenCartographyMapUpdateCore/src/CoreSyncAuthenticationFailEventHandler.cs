/*
 * Handler signature that receives only the unit id whose sync authentication failed.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreSyncAuthenticationFailEventHandler (long unitId);
}
