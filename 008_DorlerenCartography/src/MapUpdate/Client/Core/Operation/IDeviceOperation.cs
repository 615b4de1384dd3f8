using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using System;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    /// <summary>
    /// Defines the behavior for classes implementing a device-based
    /// update operation (maps, software, etc.)
    /// </summary>
    public interface IDeviceOperation : IDisposable
    {

        /// <summary>
        /// Begins the operation
        /// </summary>
        void Start();

        /// <summary>
        /// Called when this operation can access the device
        /// </summary>
        void AllowDeviceAccess();

        /// <summary>
        /// Updates the target device for this operation (allows mounting of previously
        /// interrupted devices)
        /// </summary>
        void UpdateDevice(IClientDevice device);

        /// <summary>
        /// Cancels the operation
        /// </summary>
        void Cancel();

        /// <summary>
        /// Progress object used by the app to track operation progress
        /// </summary>
        IDeviceOpProgress Progress { get; }

        /// <summary>
        /// When true, this op should be hidden in the UI
        /// </summary>
        bool Hidden { get; }

        /// <summary>
        /// When true, this op will stay in the OpQueue until the device is restarted/disconnected
        /// </summary>
        bool Sticky { get; }

        /// <summary>
        /// UnitID of the current device
        /// </summary>
        long UnitID { get; }

        /// <summary>
        /// Should return true, in situations where
        /// some small set of clients should not be running simultaneously
        /// </summary>
        bool NeedsCrossProcessLock { get; }

        /// <summary>
        /// Raised when our op is complete
        /// </summary>
        event EventHandler<OperationCompleteArgs> OperationComplete;
    }
}
