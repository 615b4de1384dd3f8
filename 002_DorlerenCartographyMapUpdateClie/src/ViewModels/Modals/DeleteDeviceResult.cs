/*
 * Outcome of a delete-device choice; a default instance holds false, false and Keep.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public struct DeleteDeviceResult {
        public bool ShouldDeleteDevice;
        public bool ShouldDeleteBackups;
        public ConnectDeleteOptions ConnectDeleteOption;
    }
}
