/*
 * Lists six build states, numbered zero through five in declared order.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    public enum CoreBuildState : int
    {
        Queued,
        Building,
        Verifying,
        Failed,
        Canceled,
        Complete
    }
}
