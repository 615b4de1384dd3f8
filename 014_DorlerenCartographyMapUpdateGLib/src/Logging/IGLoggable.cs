namespace Dorleren.Cartography.MapUpdate.GLib.Logging
{
    /// <summary>
    /// An object that writes its own state into a log, e.g. inside a scope opened by
    /// GLogWriter.Log(object, name).
    /// </summary>
    public interface IGLoggable
    {
        void Log(GLogWriter writer);
    }
}
