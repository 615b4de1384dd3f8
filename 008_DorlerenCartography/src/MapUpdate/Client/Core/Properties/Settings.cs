using System.Configuration;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Properties
{
    /// <summary>
    /// User settings of the client library, kept in the user's config file by Save().
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings s_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return s_default; }
        }

        /// <summary>
        /// The map build rate last measured, in bytes of install size per second; it seeds the
        /// build-time estimate of the next queue.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1048576")]
        public double LastBuildRate
        {
            get { return (double)this["LastBuildRate"]; }
            set { this["LastBuildRate"] = value; }
        }
    }
}
