using System;
using Dorleren.Cartography.MapUpdate.GLib.IO;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Names and paths shared by the service, its installer and its clients.
    /// </summary>
    public static class CoreConstants
    {
        /// <summary>
        /// Languages the online account accepts for a device's settings.
        /// </summary>
        public enum ConnectDeviceLanguage
        {
            English,
            German,
            French,
            Italian,
            Spanish,
            Dutch,
            Danish,
            Swedish,
            Norwegian,
            Finnish,
            Portuguese,
            PortugueseBrazil
        }

        public const string WindowsServiceName = "Dorleren Core Update Service";

        public const string WindowsServiceDescription = "Finds updates for Dorleren devices and maps, downloads and installs them, and syncs devices with the online account.";

        /// <summary>
        /// Data shared by every program of the product and every user.
        /// </summary>
        public static string CommonAppDataPath
        {
            get { return GPath.ProgramDataPath; }
        }

        /// <summary>
        /// Holds "1" while the service and tray keep running after the client closes, "0" when
        /// they stop with it, and "2" while a client started from "0" is open.
        /// </summary>
        public static string KeepRunningConfig
        {
            get { return GPath.SafeCombine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorleren", "Express", "keeprunning.config"); }
        }

        /// <summary>
        /// Folder that holds the map bundles installed to the computer.
        /// </summary>
        public static string DefaultComputerInstallPath
        {
            get { return GPath.SafeCombine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorleren", "Maps"); }
        }
    }
}
