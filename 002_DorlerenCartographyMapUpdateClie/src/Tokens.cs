/*
 * Gathers string tokens used across the client, grouped by the file's comments into unlabeled
 * ad-visibility entries, navigation tokens and messages. Each field is an internal const, so only
 * this assembly can reference it, and the compiler copies the literal into every use. Code that
 * compares tokens therefore compares these string values, not the fields.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu
{
    /// <summary>
    /// The class holds only constants and no instance state, so nothing here needs to be created
    /// before use.
    /// </summary>
    public class Tokens
    {
        /// <summary>
        /// Every value in this class must stay distinct: two constants with the same string would
        /// look the same to any code comparing tokens.
        /// </summary>
        internal const string AdsVisibilityToken = "AdsVisibilityToken";
        internal const string AdPanelVisibilityToken = "AdPanelVisibilityToken";

        // Navigation tokens
        internal const string DisplayAboutViewToken = "DisplayAboutViewToken";
        internal const string DisplayAccessoriesViewToken = "DisplayAccessoriesViewToken";
        internal const string DisplayAdvancedUpdateViewModelToken = "DisplayAdvancedUpdateViewModelToken";
        internal const string DisplayBackupRestoreViewToken = "DisplayBackupRestoreViewToken";
        internal const string DisplayFeaturedViewToken = "DisplayFeaturedViewToken";
        internal const string DisplayFreeViewToken = "DisplayFreeViewToken";
        internal const string DisplayInfoViewToken = "DisplayInfoViewToken";
        internal const string DisplayMergeViewToken = "DisplayMergeViewToken";
        internal const string DisplayPaidViewToken = "DisplayPaidViewToken";
        internal const string DisplayReinstallViewToken = "DisplayReinstallViewToken";
        internal const string DisplaySavedDevicesToken = "DisplaySavedDevicesToken";
        internal const string DisplayScheduleViewToken = "DisplayScheduleViewToken";
        internal const string DisplaySettingsViewToken = "DisplaySettingsViewToken";
        internal const string DisplayUpdatesViewToken = "DisplayUpdatesViewToken";
        internal const string DisplayHelpViewToken = "DisplayHelpViewToken";
        internal const string DisplayCheckoutViewToken = "DisplayCheckoutViewToken";
        internal const string DisplayNavigationLinksToken = "DisplayNavigationLinksToken";
        internal const string DisplayRegisterDeviceViewToken = "DisplayRegisterDeviceViewToken";

        /// <summary>
        /// These sit under the navigation heading but name menu changes, moves, selections and
        /// window events rather than views to display.
        /// </summary>
        internal const string InterrogatorMenuChangeToken = "InterrogatorMenuChangeToken";
        internal const string MoveToReinstallViewToken = "MoveToReinstallViewToken";
        internal const string SelectDeviceMenuItemToken = "SelectDeviceMenuItemToken";
        internal const string SelectMenuHeaderToken = "SelectMenuHeaderToken";
        internal const string UnregisterFromMessagesToken = "UnregisterFromMessagesToken";
        internal const string WindowLoadedToken = "WindowLoadedToken";

        // Messages
        internal const string AttachedDevicesRequestToken = "AttachedDevicesRequestToken";
        internal const string ConfigListUpdatedToken = "ConfigListUpdatedToken";
        internal const string CurrentDeviceChangedToken = "CurrentDeviceChangedToken";
        /// <summary>
        /// The value is "CurrentDeviceChangedNavigationToken", not the field name, which keeps it
        /// distinct from CurrentDeviceChangedToken above.
        /// </summary>
        internal const string CurrentDeviceChangedionToken = "CurrentDeviceChangedNavigationToken";
        internal const string CurrentDeviceRequestToken = "CurrentDeviceRequestToken";
        internal const string CurrentUpdateChangedToken = "CurrentUpdateChangedToken";
        internal const string EulaMessageToken = "EulaMessageToken";
        internal const string OptionalUpdateSelectionChangedToken = "OptionalUpdateSelectionChangedToken";
        internal const string SelectedUpdatesChangedToken = "SelectedUpdatesChangedToken";
        internal const string SelectedUpdatesListChangedToken = "SelectedUpdatesListChangedToken";
        internal const string UpdateRemovedToken = "UpdateRemovedToken";
        /// <summary>
        /// Renaming a field leaves its value unchanged, but editing a value changes what every use
        /// in the assembly matches after a rebuild.
        /// </summary>
        internal const string BackupPathChangedToken = "BackupPathChangedToken";
        internal const string CustomerAuthenticatedToken = "CustomerAuthenticatedToken";
        internal const string FinishedCheckForApplicationUpdateToken = "FinishedCheckForApplicationUpdateToken";
        internal const string RefreshSSOWidgetToken = "RefreshSSOWidgetToken";
        /// <summary>
        /// Like most entries here, the value repeats its field name exactly: CloseSyncExpanderToken
        /// holds "CloseSyncExpanderToken".
        /// </summary>
        internal const string CloseSyncExpanderToken = "CloseSyncExpanderToken";
    }
}
