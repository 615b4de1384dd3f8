/*
 * Handler signature receiving one CoreException when garage content retrieval finishes.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public delegate void CoreGarageContentRetrievalFinishedEventHandler (CoreException error);
}
