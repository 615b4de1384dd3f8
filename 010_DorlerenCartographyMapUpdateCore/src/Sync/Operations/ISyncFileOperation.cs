using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Operation;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Operations
{
    /// <summary>
    /// Describes functionality exposed by a CoreSyncFile operation instance.
    /// </summary>
    internal interface ISyncFileOperation : IGOperation
    {
        /// <summary>
        /// Returns the CoreSyncFile type of this operation
        /// </summary>
        CoreSyncType Type { get; }

        /// <summary>
        /// Gets the identifier of the sync target.
        /// </summary>
        long UnitID { get; }

        /// <summary>
        /// Returns the phase that any underlying file operations are in
        /// </summary>
        CoreSyncFilePhase FilePhase { get; }

        /// <summary>
        /// Returns the overall state of the operation, which is converted down to
        /// FilePhase after this file operation's state transition.
        /// </summary>
        /// <remarks>This value is FYI only.</remarks>
        CoreSyncFileState FileState { get; }
    }
}
