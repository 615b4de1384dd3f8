using Microsoft.Win32;

namespace Dorleren.Cartography.MapUpdate.GLib.Win32
{
    /// <summary>
    /// Registry access (Windows registry; Mono keeps an emulated one).
    /// </summary>
    public static class GRegistry
    {
        public static RegistryKey HKLM
        {
            get { return Registry.LocalMachine; }
        }

        /// <summary>
        /// Opens a key read-only; null when it does not exist.
        /// </summary>
        public static RegistryKey GetKey(RegistryKey hive, string path)
        {
            return hive.OpenSubKey(path, false);
        }

        public static RegistryKey GetKeyLM(string path)
        {
            return GetKey(HKLM, path);
        }

        /// <summary>
        /// Opens a key of HKLM for writing, creating it if missing.
        /// </summary>
        public static RegistryKey CreateKeyLM(string path)
        {
            return HKLM.CreateSubKey(path);
        }
    }
}
