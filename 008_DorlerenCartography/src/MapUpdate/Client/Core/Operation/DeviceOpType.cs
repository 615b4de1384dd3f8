/*
 * Kinds of device operation: map, software, computer and garage updates, backup, restore,
 * transfer, asset collection, rate tests, restarts, language packs, sync in both directions and
 * update preparation, with Unknown at zero.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    public enum DeviceOpType
    {
        Unknown,
        MapUpdate,
        SoftwareUpdate,
        ComputerInstall,
        GarageUpdate,
        Backup,
        Restore,
        Transfer,
        AssetCollection,
        TransferRateTest,
        Restart,
        LanguagePack,
        SyncDownload,
        SyncUpload,
        PrepareUpdates,
    }
}
