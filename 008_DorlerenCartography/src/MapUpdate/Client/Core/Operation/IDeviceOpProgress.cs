using System.Collections.Generic;
using System.ComponentModel;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    /// <summary>
    /// Raises PropertyChanged so bindings follow progress as the values change.
    /// </summary>
    public interface IDeviceOpProgress : INotifyPropertyChanged
    {
        DeviceOpType Type { get; }

        string Key { get; }
        string DisplayName { get; }
        List<string> DisplayDescription { get; }
        string Version { get; }
        System.Uri EulaUrl { get; }

        /// <summary>
        /// Completion percentage between 0 and 1
        /// </summary>
        double PercentComplete { get; }

        double TransferRate { get; }

        /// <summary>
        /// Estimated time remaining in seconds
        /// </summary>
        long TimeRemaining { get; }

        /// <summary>
        /// Download and install totals are separate pairs. A download fraction is TotalDownloaded /
        /// TotalDownloadSize, e.g. 300 / 1200 = 0.25, and a zero size must be guarded.
        /// </summary>
        long TotalDownloaded { get; }
        long TotalDownloadSize { get; }
        long TotalInstalled { get; }
        long TotalInstallSize { get; }

        OperationPhase Phase { get; }
        OperationBarrier Barriers { get; }
        bool RequiresUserAttention { get; }

        /// <summary>
        /// True if the operation is close to completion and is cancellable
        /// </summary>
        bool CanCancel { get; }

        bool IsComplete { get; }

        /// <summary>
        /// Description of failure from server. Only null if IsComplete is true and ErrorCode is DeviceOpErrorCode.None
        /// </summary>
        string CustomServerMessage { get; }

        /// <summary>
        /// When true, the app should let the user know that it's waiting for the device
        /// to become available
        /// </summary>
        [System.Obsolete("Use Barriers.HasFlag(WaitingForDevice) instead")]
        bool PollForDevice { get; }

        /// <summary>
        /// ErrorCode &amp; DeviceOpErrorCode.CategoryMask gives the category, e.g. 0x4001 gives
        /// DownloadError.
        /// </summary>
        DeviceOpErrorCode ErrorCode { get; }

        /// <summary>
        /// Whether this operation has a corresponding UI element 
        /// </summary>
        bool IsUserVisible { get; }

        bool NeedsRestart { get; }
    }
}
