/*
 * Marks a device as added or removed; Unspecified is the zero default.
 */
namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
    public enum CoreDeviceChangeType
    {
        Unspecified,
        Added,
        Removed
    }
}
