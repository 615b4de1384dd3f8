/*
 * Names the update stage an event refers to; Unspecified is the zero default.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
    public enum CoreAnalyticUpdateStage
    {
        Unspecified,
        Download,
        Build,
        Install
    }
}
