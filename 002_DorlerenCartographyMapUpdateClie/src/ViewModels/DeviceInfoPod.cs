/*
 * Eight device-info pod kinds, numbered 0 for Top up to 7 for Connect.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public enum DeviceInfoPod
    {
        Top, Info, Help, Reinstall, Transfer, Backup, Advanced, Connect
    }
}
