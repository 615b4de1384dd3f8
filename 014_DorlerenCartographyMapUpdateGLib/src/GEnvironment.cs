using System;
using System.Diagnostics;
using System.Reflection;

namespace Dorleren.Cartography.MapUpdate.GLib
{
    public static class GEnvironment
    {
        private static Assembly ApplicationAssembly
        {
            get { return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly(); }
        }

        /// <summary>
        /// Version of the running program, e.g. "1.2.3.4": its file version, or else its assembly version.
        /// </summary>
        public static string GetApplicationVersion()
        {
            var assembly = ApplicationAssembly;
            var fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            if (fileVersion != null && !string.IsNullOrEmpty(fileVersion.Version))
            {
                return fileVersion.Version;
            }

            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Name of the running program (its assembly name, e.g. "express"), or null if unknown.
        /// </summary>
        public static string GetApplicationName()
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                return entry.GetName().Name;
            }

            try
            {
                return Process.GetCurrentProcess().ProcessName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The operating system and its version, e.g. "Microsoft Windows NT 10.0.19045.0".
        /// </summary>
        public static string GetOSVersion()
        {
            return Environment.OSVersion.VersionString;
        }
    }
}
