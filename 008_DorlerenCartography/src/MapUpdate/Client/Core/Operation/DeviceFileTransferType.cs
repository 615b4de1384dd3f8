/*
 * The three kinds of device file transfer: backup, restore and merge.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    public enum DeviceFileTransferType
    {
        Backup,
        Restore,
        Merge
    }
}
