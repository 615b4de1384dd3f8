/*
 * Conditions a map install can list: an SD card or confirmation, file removal, a smaller region or
 * map, or a larger card.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    public enum MapInstallPrerequisite
    {
        SDRequired,
        SDConfirmationRequired,
        FileRemovalRequired,
        SmallerRegionRequired,
        Under2GBMapRequired,
        ZalnodorLargerCardRequired,
    }
}
