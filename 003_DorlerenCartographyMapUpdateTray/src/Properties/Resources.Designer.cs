namespace Dorleren.Cartography.MapUpdate.TrayApplication.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// A strongly-typed resource class for looking up the tray's strings (Resources.resx) and its
    /// icons (the .ico files under Resources/, embedded beside it).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("Dorleren.Cartography.MapUpdate.TrayApplication.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all resource lookups
        /// using this strongly typed resource class.
        /// </summary>
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Loads an embedded icon by its name.
        /// </summary>
        private static Icon GetIcon(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Dorleren.Cartography.MapUpdate.TrayApplication.Resources." + name + ".ico"))
            {
                return new Icon(stream);
            }
        }

        internal static string ActivityTrackerTrayErrorMessage
        {
            get { return ResourceManager.GetString("ActivityTrackerTrayErrorMessage", resourceCulture); }
        }

        internal static string BubbleMessageAvailable
        {
            get { return ResourceManager.GetString("BubbleMessageAvailable", resourceCulture); }
        }

        internal static string BubbleMessageDownloading
        {
            get { return ResourceManager.GetString("BubbleMessageDownloading", resourceCulture); }
        }

        internal static string BubbleMessageEnding
        {
            get { return ResourceManager.GetString("BubbleMessageEnding", resourceCulture); }
        }

        internal static string BubbleMessageReady
        {
            get { return ResourceManager.GetString("BubbleMessageReady", resourceCulture); }
        }

        internal static string BubbleMessageSyncComplete
        {
            get { return ResourceManager.GetString("BubbleMessageSyncComplete", resourceCulture); }
        }

        internal static string ConnectLoginRequired
        {
            get { return ResourceManager.GetString("ConnectLoginRequired", resourceCulture); }
        }

        internal static string DefaultDeviceName
        {
            get { return ResourceManager.GetString("DefaultDeviceName", resourceCulture); }
        }

        internal static string DorlerenExpress
        {
            get { return ResourceManager.GetString("DorlerenExpress", resourceCulture); }
        }

        internal static string IconMessageAvailable
        {
            get { return ResourceManager.GetString("IconMessageAvailable", resourceCulture); }
        }

        internal static string IconMessageDownloading
        {
            get { return ResourceManager.GetString("IconMessageDownloading", resourceCulture); }
        }

        internal static string IconMessageReady
        {
            get { return ResourceManager.GetString("IconMessageReady", resourceCulture); }
        }

        internal static string IconMessageSyncing
        {
            get { return ResourceManager.GetString("IconMessageSyncing", resourceCulture); }
        }

        internal static string MenuItemExit
        {
            get { return ResourceManager.GetString("MenuItemExit", resourceCulture); }
        }

        internal static string MenuItemLaunch
        {
            get { return ResourceManager.GetString("MenuItemLaunch", resourceCulture); }
        }

        internal static string Settings
        {
            get { return ResourceManager.GetString("Settings", resourceCulture); }
        }

        internal static string SyncError
        {
            get { return ResourceManager.GetString("SyncError", resourceCulture); }
        }

        internal static Icon Express_Win_Icon_1
        {
            get { return GetIcon("Express_Win_Icon_1"); }
        }

        internal static Icon Express_Win_Icon_2
        {
            get { return GetIcon("Express_Win_Icon_2"); }
        }

        internal static Icon Express_Win_Icon_3
        {
            get { return GetIcon("Express_Win_Icon_3"); }
        }

        internal static Icon Express_Win_Icon_4
        {
            get { return GetIcon("Express_Win_Icon_4"); }
        }

        internal static Icon Express_Win_Icon_5
        {
            get { return GetIcon("Express_Win_Icon_5"); }
        }

        internal static Icon Express_Win_Icon_6
        {
            get { return GetIcon("Express_Win_Icon_6"); }
        }

        internal static Icon Express_Win_Icon_7
        {
            get { return GetIcon("Express_Win_Icon_7"); }
        }
    }
}
