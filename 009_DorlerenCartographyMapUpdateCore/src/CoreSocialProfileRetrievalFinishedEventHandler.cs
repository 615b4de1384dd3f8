/*
 * Handler signature receiving a unit id, a social profile result and a CoreException.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreSocialProfileRetrievalFinishedEventHandler(long unitId, CoreSocialProfileDto result, CoreException error);
}
