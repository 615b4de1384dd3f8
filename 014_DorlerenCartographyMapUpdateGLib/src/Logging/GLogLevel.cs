namespace Dorleren.Cartography.MapUpdate.GLib.Logging
{
    /// <summary>
    /// Log levels, lowest first: GLogWriter drops an entry whose level is below its threshold.
    /// The other names are aliases that callers use for the same five levels. Progress lies above
    /// Error: pushing it as a threshold mutes the log.
    /// </summary>
    public enum GLogLevel
    {
        Verbose = 0,
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Progress = 5,

        Trace = Verbose,
        Information = Info,
        Default = Info,
        Medium = Info,
        WARNING = Warning,
        Fatal = Error,
    }

    public static class GLogLevelExtensions
    {
        /// <summary>
        /// The main name of a level. Enum.ToString may give any alias of a value.
        /// </summary>
        public static string GetName(this GLogLevel level)
        {
            switch (level)
            {
                case GLogLevel.Verbose: return "Verbose";
                case GLogLevel.Debug: return "Debug";
                case GLogLevel.Info: return "Info";
                case GLogLevel.Warning: return "Warning";
                case GLogLevel.Error: return "Error";
                case GLogLevel.Progress: return "Progress";
            }
            return level.ToString();
        }
    }
}
