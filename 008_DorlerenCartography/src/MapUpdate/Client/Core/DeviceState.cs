/*
 * Names what a device is doing: either ready, or busy with a backup, merge, restore, enumeration
 * or a related step.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public enum DeviceState
    {
        Ready,
        BackingUp,
        Merging,
        Restoring,
        CheckingForBackup,
        ProcessingBackup,
        CalculatingTransferRate,
        Enumerating
    }
}
