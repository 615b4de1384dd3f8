/*
 * View model identifiers numbered from zero. The numbers match ScreenType up to DeviceInfo (8) and
 * then diverge; for example, Merge is 10 here but 9 there, so casting between the two by number
 * changes meaning.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public enum ViewModelType
    {
        None,
        About,
        Updates,
        Accessories,
        BackupRestore,
        Checkout,
        Featured,
        Free,
        DeviceInfo,
        DeviceNotSupported,
        Merge,
        Paid,
        SavedDevices,
        Schedule,
        Share,
        Splash,
        Tour,
        Reinstall,
        RegisterDevice,
        RegisterDeviceCompleted,
        NavigationSettings,
        NavigationDevice,
        NavigationAccessoriesAndContent,
        NavigationUpdates,
        AdvancedUpdate
    }
}
