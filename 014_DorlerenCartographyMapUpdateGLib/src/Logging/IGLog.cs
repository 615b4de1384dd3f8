namespace Dorleren.Cartography.MapUpdate.GLib.Logging
{
    /// <summary>
    /// Marker for log sinks. Only named by `using IGLog = ...` aliases; it has no members.
    /// </summary>
    public interface IGLog
    {
    }
}
