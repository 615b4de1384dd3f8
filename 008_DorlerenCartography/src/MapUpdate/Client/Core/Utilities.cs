/*
 * Collects static client helpers: reading the calling assembly's version strings, holding the
 * chosen culture settings, and logging installed .NET framework details from the registry. It also
 * classifies a weekly download schedule against the preset schedules, launches a downloaded
 * application installer from a temp copy, and selects the device update files that match its
 * preprogrammed map data types. The helpers share no state apart from the Culture and UICulture
 * properties, which are plain settable statics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;

using Microsoft.Win32;

using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Win32;
using IGLog = Dorleren.Cartography.MapUpdate.GLib.Logging.IGLog;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <summary>
    /// Useful utilities for CoreClient.
    /// </summary>
    public static partial class Utilities
    {
        /// <summary>
        /// Gets the version of the CoreClient assembly.
        /// </summary>
        /// <returns>The version of the CoreClient assembly.</returns>
        public static string GetClientVersion()
        {
            // GetCallingAssembly returns the assembly of the method that called this one, so the
            // version reported is the caller's.
            Assembly assembly = Assembly.GetCallingAssembly();
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // Any '*' in the product version becomes '0', so "1.2.*" is returned as "1.2.0".
            return versionInfo.ProductVersion.Replace('*', '0');
        }

        /// <summary>
        /// Gets a string indicating the assembly version number with a '.' delimiter.
        /// </summary>
        /// <returns>String in the format #.#.#.#</returns>
        public static string GetDisplayVersion()
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // Built from the four numeric file-version parts rather than the product version
            // string, so the result is always four dot-separated numbers, such as 3.1.0.12.
            return string.Format(
                "{0}.{1}.{2}.{3}",
                versionInfo.FileMajorPart,
                versionInfo.FileMinorPart,
                versionInfo.FileBuildPart,
                versionInfo.FilePrivatePart);
        }

        /// <summary>
        /// Retrieve the current culture the user has selected to run MapManager in.
        /// </summary>
        public static CultureInfo Culture
        {
            // Only stores the value; nothing here applies the culture to any thread.
            get;
            set;
        }

        /// <summary>
        /// Retrieve the current UI culture the user has selected to run MapManager in.
        /// </summary>
        public static CultureInfo UICulture
        {
            get;
            set;
        }

        #region Logging Helpers
        
        /// <summary>
        /// Log the currently installed versions of .NET.
        /// </summary>
        public static void LogNETVersion()
        {
            // The last subkey name under NDP is treated as the installed version. Its first
            // character is removed before the rest is parsed as a number with the invariant
            // culture, so "v4" gives 4.
            RegistryKey DotNETVersionKey = GRegistry.GetKey(GRegistry.HKLM, @"SOFTWARE\Microsoft\NET Framework Setup\NDP");
            string[] dotNetVersionNames = DotNETVersionKey.GetSubKeyNames();
            double DotNetVersion = Convert.ToDouble(dotNetVersionNames[dotNetVersionNames.Length - 1].Remove(0, 1), CultureInfo.InvariantCulture);
            // The service pack comes from that subkey's SP value, and is 0 when the value is
            // absent.
            int DotNetServicePack = Convert.ToInt32(DotNETVersionKey.OpenSubKey(dotNetVersionNames[dotNetVersionNames.Length - 1]).GetValue("SP", 0));
            GLog.Info("Installed .NET Version: {0} Service Pack {1}", DotNetVersion, DotNetServicePack);

            RegistryKey DotNET40Patch = GRegistry.GetKey(GRegistry.HKLM, @"SOFTWARE\Microsoft\Updates\Microsoft .NET Framework 4 Client Profile\KB2468871");
            // A missing key and a missing PackageName value both log as "No".
            object PatchPackageName = DotNET40Patch != null ? DotNET40Patch.GetValue("PackageName") : null;
            GLog.Info(".NET 4.0 Patch Installed: {0}", PatchPackageName == null ? "No" : "Yes");

            RegistryKey DotNET403Update = GRegistry.GetKey(GRegistry.HKLM, @"SOFTWARE\Microsoft\Updates\Microsoft .NET Framework 4 Client Profile\KB2600211");
            object UpdatePackageName = DotNET403Update != null ? DotNET403Update.GetValue("PackageName") : null;
            GLog.Info(".NET 4.0.3 Update Installed: {0}", UpdatePackageName == null ? "No" : "Yes");

            RegistryKey DotNET45 = GRegistry.GetKey(GRegistry.HKLM, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
            // Only whether the Release value exists is checked; its number is not logged.
            object ReleaseValue = DotNET45 != null ? DotNET45.GetValue("Release") : null;
            GLog.Info(".NET 4.5 Update Installed: {0}", ReleaseValue == null ? "No" : "Yes");
        }

        #endregion

        /// <summary>
        /// Check if the current schedule is one of the default schedules
        /// </summary>
        /// <param name="schedule">Current schedule.</param>
        /// <returns>The current default schedule, or DefaultDownloads.NoMatch if the schedule is not an exact match to any defaults.</returns>
        public static DefaultDownloads IsScheduleDefault(bool[][] schedule)
        {
            // Each flag starts true and is cleared at the first hour that differs from its preset,
            // so a flag still true after the loop means an exact match across the whole week.
            bool allMatch = true;
            bool noneMatch = true;
            bool overnightsMatch = true;
            bool weekendsMatch = true;
            bool weekdaysMatch = true;

            int index;
            // Hours are walked as one flat index, with day = index / OneDayInHours and hour =
            // index % OneDayInHours. If OneDayInHours is 24, index 30 is day 1, hour 6. The
            // schedule must have at least as many days and hours as the presets, or indexing
            // throws.
            for (index = 0; index < Constants.OneWeekInHours; index++)
            {
                if (allMatch)
                {
                    if (schedule[index / Constants.OneDayInHours][index % Constants.OneDayInHours] != Constants.DefaultAll[index / Constants.OneDayInHours, index % Constants.OneDayInHours])
                    {
                        allMatch = false;
                    }
                }

                if (overnightsMatch)
                {
                    if (schedule[index / Constants.OneDayInHours][index % Constants.OneDayInHours] != Constants.DefaultOvernights[index / Constants.OneDayInHours, index % Constants.OneDayInHours])
                    {
                        overnightsMatch = false;
                    }
                }

                // The weekday and weekend presets depend on the current UI culture: cultures whose
                // week starts on Sunday use the Default tables, and all others use the Localized
                // tables.
                if (CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek == DayOfWeek.Sunday)
                {
                    if (weekdaysMatch)
                    {
                        if (schedule[index / Constants.OneDayInHours][index % Constants.OneDayInHours] != Constants.DefaultWeekdays[index / Constants.OneDayInHours, index % Constants.OneDayInHours])
                        {
                            weekdaysMatch = false;
                        }
                    }

                    if (weekendsMatch)
                    {
                        if (schedule[index / Constants.OneDayInHours][index % Constants.OneDayInHours] != Constants.DefaultWeekends[index / Constants.OneDayInHours, index % Constants.OneDayInHours])
                        {
                            weekendsMatch = false;
                        }
                    }
                }
                else
                {
                    if (weekdaysMatch)
                    {
                        if (schedule[index / Constants.OneDayInHours][index % Constants.OneDayInHours] != Constants.LocalizedWeekdays[index / Constants.OneDayInHours, index % Constants.OneDayInHours])
                        {
                            weekdaysMatch = false;
                        }
                    }

                    if (weekendsMatch)
                    {
                        if (schedule[index / Constants.OneDayInHours][index % Constants.OneDayInHours] != Constants.LocalizedWeekends[index / Constants.OneDayInHours, index % Constants.OneDayInHours])
                        {
                            weekendsMatch = false;
                        }
                    }
                }

                if (noneMatch)
                {
                    if (schedule[index / Constants.OneDayInHours][index % Constants.OneDayInHours] != Constants.DefaultNone[index / Constants.OneDayInHours, index % Constants.OneDayInHours])
                    {
                        noneMatch = false;
                    }
                }

                // Stops early once no preset can still match.
                if (!allMatch && !overnightsMatch && !weekendsMatch && !weekdaysMatch && !noneMatch)
                {
                    break;
                }
            }

            // Presets are tested in a fixed order, so a schedule that matches more than one gets
            // the first of All, Overnights, Weekdays, Weekends and None.
            if (allMatch)
            {
                return DefaultDownloads.All;
            }

            if (overnightsMatch)
            {
                return DefaultDownloads.Overnights;
            }
            
            if (weekdaysMatch)
            {
                return DefaultDownloads.Weekdays;
            }

            if (weekendsMatch)
            {
                return DefaultDownloads.Weekends;
            }

            if (noneMatch)
            {
                return DefaultDownloads.None;
            }

            return DefaultDownloads.NoMatch;
        }

        /// <summary>
        /// Run an Application Update that has finished downloading, copies the EXE to temp and runs it.
        /// </summary>
        /// <param name="update">Data about an update that has downloaded and is ready to apply.</param>
        public static void RunApplicationUpdate(CoreApplicationUpdateDto update)
        {
            GLog.Info("Required application update detected...");

            string src = update.InstallationFile.LocalFullPath;
            // The installer is copied out of its download location into a new temp path and
            // started from there. The copy overwrites any file of the same name.
            string tempPath = GPath.MakeTempPath();

            string dest = Path.Combine(tempPath, Path.GetFileName(src));
            File.Copy(update.InstallationFile.LocalFullPath, dest, true);

            // Starts the copy and returns without waiting for the process to exit.
            Process.Start(dest);
        }

        /// <summary>
        /// Gets the promotion files.
        /// </summary>
        /// <param name="device">Device from which to extrac the files.</param>
        /// <returns>An IEnumerable&lt;DeviceUpdateFile&gt; containing the promotion files.</returns>
        public static IEnumerable<DeviceUpdateFile> GetPromFiles(IClientDevice device)
        {
            var deviceFiles = new HashSet<DeviceUpdateFile>();

            // For each data type named PreProgrammedMaps with an optional single digit, builds a
            // pattern of FileBase, an optional digit, '.', and FileExtension. FileBase "gmap" with
            // extension "img" gives "gmap[0-9]?.img". The pattern is unanchored, so it can match
            // anywhere in the combined path.
            var promMapTypeRegex =
                device.DataTypes
                    .SelectMany(x => x)
                    .Where(x => Regex.IsMatch(x.Name, "^PreProgrammedMaps[0-9]?$"))
                    .Select(x => x.FileBase + "[0-9]?." + x.FileExtension)
                    .ToList();

            foreach (DeviceUpdateFile dueFile in device.UpdateFiles.SelectMany(x => x))
            {
                // Files missing a path or a name are skipped, because the match is made against
                // the path and name combined.
                if (!string.IsNullOrEmpty(dueFile.FilePath) && !string.IsNullOrEmpty(dueFile.FileName))
                {
                    string nameAndPath = Path.Combine(dueFile.FilePath, dueFile.FileName);
                    // This match ignores case, while the data type name match above is
                    // case-sensitive.
                    if (promMapTypeRegex.Any(x => Regex.IsMatch(nameAndPath, x, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)))
                    {
                        deviceFiles.Add(dueFile);
                    }
                }
            }

            // The HashSet returns a file listed more than once only once, judged by
            // DeviceUpdateFile's own equality, and it does not keep the original order.
            return deviceFiles;
        }
    }
}
