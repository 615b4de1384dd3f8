using Dorleren.Cartography.MapUpdate.GLib.Win32;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Where each map bundle is installed on the computer: one value per bundle name under
    /// HKLM\SOFTWARE\Dorleren\Installed. Writing needs administrator rights.
    /// </summary>
    public static class CoreRegistry
    {
        private const string InstalledBundlesKey = @"SOFTWARE\Dorleren\Installed";

        /// <summary>
        /// The install path of the bundle, or null when it is not installed.
        /// </summary>
        public static string GetBundleInstallPath(string bundleName)
        {
            using (var key = GRegistry.GetKeyLM(InstalledBundlesKey))
            {
                var value = key == null ? null : key.GetValue(bundleName);
                return value == null ? null : value.ToString();
            }
        }

        public static void SetBundleInstallPath(string bundleName, string installPath)
        {
            using (var key = GRegistry.CreateKeyLM(InstalledBundlesKey))
            {
                key.SetValue(bundleName, installPath);
            }
        }
    }
}
