/*
 * Outcome of an operation; Unspecified is the zero default, ahead of Success.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
    public enum CoreResult
    {
        Unspecified,
        Success,
        SuccessWithErrors,
        Failure,
        Canceled
    }
}
