using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <summary>
    /// Class containing "Tokens" for identifying messages.  Since Tokens
    /// are string constants, they are stored in this single location so
    /// a method can be provided to test for exceptions.
    /// </summary>
    /// <remarks>A number of tokens are defined for navigational uses that are not
    /// being referenced rigt now.  If you see a token that 
    /// is not referenced, don't delete it yet - it needs to be
    /// wired up to tell us that visibility should be set or something</remarks>
    public class Tokens
    {
        #region Properties

        /// <summary>
        /// Gets the AdvertisementView Visibility token.
        /// </summary>
        /// <remarks>Sends a message to the 
        /// <see cref="T:Dorleren.Cartography.MapUpdate.Client.Core.Model.AdSettings" /> 
        /// class to set the visibility and calculate the correct
        /// size delta (if any) for the MainWindow.</remarks>
        public const string AdsVisibilityToken = "AdsVisibilityToken";

        /// <summary>
        /// Gets the AdPanel Visibility token.
        /// </summary>
        public const string AdPanelVisibilityToken = "AdPanelVisibilityToken";

        /// <summary>
        /// Gets the DisplayAboutView token.
        /// </summary>
        public const string DisplayAboutViewToken = "DisplayAboutViewToken";

        /// <summary>
        /// Gets the DisplayAccessoriesView token.
        /// </summary>
        public const string DisplayAccessoriesViewToken = "DisplayAccessoriesViewToken";

        /// <summary>
        /// Gets the DisplayAdvancedUpdateView token.
        /// </summary>
        public const string DisplayAdvancedUpdateViewModelToken = "DisplayAdvancedUpdateViewModelToken";

        /// <summary>
        /// Gets the DisplayBackupRestoreView token.
        /// </summary>
        public const string DisplayBackupRestoreViewToken = "DisplayBackupRestoreViewToken";

        /// <summary>
        /// Gets the DisplayFeaturedView token.
        /// </summary>
        public const string DisplayFeaturedViewToken = "DisplayFeaturedViewToken";

        /// <summary>
        /// Gets the DisplayFreeView token.
        /// </summary>
        public const string DisplayFreeViewToken = "DisplayFreeViewToken";

        /// <summary>
        /// Gets the DisplayInfoView token.
        /// </summary>
        public const string DisplayInfoViewToken = "DisplayInfoViewToken";

        /// <summary>
        /// Gets the DisplayMergeView token.
        /// </summary>
        public const string DisplayMergeViewToken = "DisplayMergeViewToken";

        /// <summary>
        /// Gets the DisplayPaidView token.
        /// </summary>
        public const string DisplayPaidViewToken = "DisplayPaidViewToken";

        /// <summary>
        /// Gets the DisplayReinstallView token.
        /// </summary>
        public const string DisplayReinstallViewToken = "DisplayReinstallViewToken";

        /// <summary>
        /// Gets the DisplaySavedDevicesToken token.
        /// </summary>
        public const string DisplaySavedDevicesToken = "DisplaySavedDevicesToken";

        /// <summary>
        /// Gets the DisplayScheduleView token.
        /// </summary>
        public const string DisplayScheduleViewToken = "DisplayScheduleViewToken";

        /// <summary>
        /// Gets the DisplaySettingsView token.
        /// </summary>
        public const string DisplaySettingsViewToken = "DisplaySettingsViewToken";

        /// <summary>
        /// Gets the DisplayUpdatesView token.
        /// </summary>
        public const string DisplayUpdatesViewToken = "DisplayUpdatesViewToken";

        /// <summary>
        /// Gets the DisplayHelpView token.
        /// </summary>
        public const string DisplayHelpViewToken = "DisplayHelpViewToken";

        /// <summary>
        /// Gets the DisplayCheckoutView token.
        /// </summary>
        public const string DisplayCheckoutViewToken = "DisplayCheckoutViewToken";

        /// <summary>
        /// Gets the DisplayFirstRunView token.
        /// </summary>
        public const string FirstRunValueChangedToken = "DisplayFirstRunViewToken";

        /// <summary>
        /// Gets the DisplayNavigationLinksToken token.
        /// </summary>
        public const string DisplayNavigationLinksToken = "DisplayNavigationLinksToken";

        /// <summary>
        /// Gets the DisplayRegisterDeviceViewToken token.
        /// </summary>
        public const string DisplayRegisterDeviceViewToken = "DisplayRegisterDeviceViewToken";

        #endregion

        /// <summary>
        /// Gets the InterrogatorMenuChangeToken token.
        /// </summary>
        public const string InterrogatorMenuChangeToken = "InterrogatorMenuChangeToken";

        /// <summary>
        /// Gets the MoveToRegionSelectOptionToken token.
        /// </summary>
        public const string MoveToRegionSelectOptionToken = "MoveToRegionSelectOptionToken";

        /// <summary>
        /// Gets the MoveToReinstallViewToken token.
        /// </summary>
        public const string MoveToReinstallViewToken = "MoveToReinstallViewToken";

        /// <summary>
        /// Gets the SelectDeviceMenuItemToken token.
        /// </summary>
        public const string SelectDeviceMenuItemToken = "SelectDeviceMenuItemToken";

        /// <summary>
        /// Gets the SelectMenuHeaderToken token.
        /// </summary>
        public const string SelectMenuHeaderToken = "SelectMenuHeaderToken";

        /// <summary>
        /// A token to indicate that subscribers should remove
        /// all recipients when receiving this public token.
        /// </summary>
        public const string UnregisterFromMessagesToken = "UnregisterFromMessagesToken";

        /// <summary>
        /// Message that indicates the window has been loaded.
        /// </summary>
        public const string WindowLoadedToken = "WindowLoadedToken";


        // Public Contants
        /// <summary>
        /// A check for the attached devices.
        /// </summary>
        public const string AttachedDevicesRequestToken = "AttachedDevicesRequestToken";

        /// <summary>
        /// This token notifies the UI that the config list is updated.
        /// </summary>
        public const string ConfigListUpdatedToken = "ConfigListUpdatedToken";

        /// <summary>
        /// A check for the current device.
        /// </summary>
        public const string CurrentDeviceRequestToken = "CurrentDeviceRequestToken";

        /// <summary>
        /// A token for the current device change.
        /// </summary>
        public const string CurrentDeviceChangedToken = "CurrentDeviceChangedToken";

        /// <summary>
        /// A token for the current device change that causes navigation.
        /// Used so we can navigate to page and check on eula, making eula dialog appear on the page we are navigating to.
        /// </summary>
        public const string CurrentDeviceChangedionToken = "CurrentDeviceChangedNavigationToken";

        /// <summary>
        /// A token for the current update change.
        /// </summary>
        public const string CurrentUpdateChangedToken = "CurrentUpdateChangedToken";

        /// <summary>
        /// A message has been posted to the eula checker notifying it it needs to
        /// update.
        /// </summary>
        public const string EulaMessageToken = "EulaMessageToken";

        /// <summary>
        /// A message has been posted to the viewmodel notifying it it needs to
        /// update the UI to reflect the change.
        /// </summary>
        public const string OptionalUpdateSelectionChangedToken = "OptionalUpdateSelectionChangedToken";

        /// <summary>
        /// A message has been posted to the viewmodel notifying it that one or more of the updates
        /// have been checked or unchecked for install.
        /// </summary>
        public const string SelectedUpdatesChangedToken = "SelectedUpdatesChangedToken";

        /// <summary>
        /// A message has been posted to the viewmodel notifying it that the selected
        /// updates list has changed.
        /// </summary>
        public const string SelectedUpdatesListChangedToken = "SelectedUpdatesListChangedToken";

        /// <summary>
        /// A message has been posted to the viewmodel notifying it that one of the selected
        /// updates has been removed from the list.
        /// </summary>
        public const string UpdateRemovedToken = "UpdateRemovedToken";

        /// <summary>
        /// A message has been posted notifying that the backup path has changed.
        /// </summary>
        public const string BackupPathChangedToken = "BackupPathChangedToken";

        /// <summary>
        /// A token to indicate that the application has completed a successful Dorleren authentication.
        /// </summary>
        public const string CustomerAuthenticatedToken = "CustomerAuthenticatedToken";

        /// <summary>
        /// A token to indicate that the process to check for an application update has completed/
        /// </summary>
        /// <remarks>Arguments to the notification will be a <seealso cref="CoreApplicationUpdateDto"/> object that indiicates the update (if any) that was detected.</remarks>
        public const string FinishedCheckForApplicationUpdateToken = "FinishedCheckForApplicationUpdateToken";
    }
}
