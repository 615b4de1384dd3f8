// Stand-in for ANT_Managed_Library.ANT_Common of the ANT managed library (not served by any
// registry). It has no USB driver, so it never detects an ANT USB stick.
using System;
using System.IO;

namespace ANT_Managed_Library
{
    public static class ANT_Common
    {
        /// <summary>
        /// Number of ANT USB sticks found. The stand-in drives no USB hardware, so this is 0.
        /// </summary>
        public static uint getNumDetectedUSBDevices()
        {
            return 0;
        }

        /// <summary>
        /// Turns on the library's debug logs; pathPrefix is joined straight onto the log file
        /// name. The stand-in has only its own state to report.
        /// </summary>
        public static void enableDebugLogs(string pathPrefix)
        {
            try
            {
                File.AppendAllText(pathPrefix + "ANT_Managed_Library.log", string.Format(
                    "{0:u} ANT stand-in: no ANT USB driver, {1} stick(s) detected.{2}",
                    DateTime.UtcNow, getNumDetectedUSBDevices(), Environment.NewLine));
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
