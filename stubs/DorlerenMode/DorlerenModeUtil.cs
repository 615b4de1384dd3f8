// Stand-in for DorlerenModeUtil of the C++/CLI DorlerenMode module (its native half, 017, cannot
// be built).
namespace DorlerenMode
{
    public static class DorlerenModeUtil
    {
        /// <summary>
        /// Client name and version the links report to a unit.
        /// </summary>
        internal static string ApplicationName { get; private set; }
        internal static string ApplicationVersion { get; private set; }

        public static void ConfigureLegacyIoMetaData(string applicationName, string applicationVersion)
        {
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }
    }
}
