using System.Configuration;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Properties
{
    /// <summary>
    /// User settings of the client, kept in the user's config file by Save(); Upgrade() carries
    /// them over from the previous version's file.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings s_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return s_default; }
        }

        /// <summary>
        /// Folder that holds the device backups; empty until the main window view model sets it to
        /// Constants.BackupPath, then changed on the backup screen.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string BackupPath
        {
            get { return (string)this["BackupPath"]; }
            set { this["BackupPath"] = value; }
        }

        /// <summary>
        /// The service's data folder as first read at start; "reset to default" on the drive space
        /// screen goes back to it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultDownloadPath
        {
            get { return (string)this["DefaultDownloadPath"]; }
            set { this["DefaultDownloadPath"] = value; }
        }

        /// <summary>
        /// Folder the updates download into; empty until set from DefaultDownloadPath at start.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DownloadPath
        {
            get { return (string)this["DownloadPath"]; }
            set { this["DownloadPath"] = value; }
        }

        /// <summary>True until the first start has shown its welcome screen.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsFirstRun
        {
            get { return (bool)this["IsFirstRun"]; }
            set { this["IsFirstRun"] = value; }
        }

        /// <summary>True until the first search for ANT devices has run.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsFirstAntSearch
        {
            get { return (bool)this["IsFirstAntSearch"]; }
            set { this["IsFirstAntSearch"] = value; }
        }

        /// <summary>True once the ANT devices of ANT Agent/Express Fit have been migrated.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsGAAMigrated
        {
            get { return (bool)this["IsGAAMigrated"]; }
            set { this["IsGAAMigrated"] = value; }
        }

        /// <summary>True once the USB devices of Express Fit have been migrated.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsGEFMigrated
        {
            get { return (bool)this["IsGEFMigrated"]; }
            set { this["IsGEFMigrated"] = value; }
        }

        /// <summary>The marketing choice last made on the registration screen.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsMarketingAccepted
        {
            get { return (bool)this["IsMarketingAccepted"]; }
            set { this["IsMarketingAccepted"] = value; }
        }

        /// <summary>The e-mail address last entered on the registration screen.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RegistrationEmail
        {
            get { return (string)this["RegistrationEmail"]; }
            set { this["RegistrationEmail"] = value; }
        }

        /// <summary>True once this version's settings have been upgraded from the previous one.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Upgraded
        {
            get { return (bool)this["Upgraded"]; }
            set { this["Upgraded"] = value; }
        }

        /// <summary>Top of the main window when it last closed.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double Top
        {
            get { return (double)this["Top"]; }
            set { this["Top"] = value; }
        }

        /// <summary>Left of the main window when it last closed.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double Left
        {
            get { return (double)this["Left"]; }
            set { this["Left"] = value; }
        }
    }
}
