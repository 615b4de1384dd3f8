/*
 * Screen identifiers with implicit values counted from zero, plus three aliases at the end.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public enum ScreenType
	{
        None,
        About,
        MainUpdate,
        Accessories,
        BackupRestore,
        Checkout,
        Featured,
        Free,
	    DeviceInfo,
		Merge,
		Paid,
	    SavedDevices,
        Schedule,
        Share,
        Splash,
        Reinstall,
        Navigation,
        NavigationDevice,
        NavigationAccessoriesAndContent,
        NavigationUpdates,
        AdvancedUpdate,
        MainMenu,
        ConnectDevice,
        AvailableUpdates,
        UpdateProgress,
        UpdateComplete,
        Translate,
        AddDevice,
        AppsManage,
        /// <summary>
        /// These aliases share numbers: FirstScreen and Main equal MainUpdate (2), and Install
        /// equals DeviceInfo (8). They cannot appear as separate switch cases, and ToString may
        /// print either name.
        /// </summary>
        FirstScreen = MainUpdate,
        Main = MainUpdate,
        Install = DeviceInfo,
	} 
}
