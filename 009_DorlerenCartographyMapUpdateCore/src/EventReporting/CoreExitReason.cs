/*
 * UserAction and SystemRestart share SystemShutdown's value 2, so these three compare equal.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
    public enum CoreExitReason
    {
        Unspecified,
        UserExit,
        SystemShutdown,
        ApplicationCrash,
        UserAction = SystemShutdown,
        SystemRestart = SystemShutdown
    }
}
