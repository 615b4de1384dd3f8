using System;
using System.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    /// <summary>
    /// Common base class for a device operation.
    /// </summary>
    public abstract class BaseDeviceOperation : IDeviceOperation, IDisposable
    {
        private readonly object m_deviceLock = new object();
        /// <summary>
        /// Set while the device is connected. WaitForDevice blocks on it, and RestartDevice resets
        /// it so the next wait lasts until UpdateDevice reports a connected device again.
        /// </summary>
        private readonly ManualResetEventSlim m_deviceAttached;
        private IClientDevice m_device;

        /// <summary>
        /// Event that is raised if the operation is completed.
        /// </summary>
        public event EventHandler<OperationCompleteArgs> OperationComplete;

        /// <summary>
        /// Status and progress update for the map download, install, or remove operation.
        /// </summary>
        public abstract IDeviceOpProgress Progress { get; }

        /// <summary>
        /// Frees any resources being used by the operation.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Start the operation. Always called from OperationRunner thread.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Allow (or resume) access to the connected device.
        /// </summary>
        public abstract void AllowDeviceAccess();

        /// <summary>
        /// Cancel the operation.
        /// </summary>
        public abstract void Cancel();

        /// <summary>
        /// Gets whether the operation should be shown in the user interface.
        /// </summary>
        public bool Hidden { get; private set; }

        /// <summary>
        /// Gets whether the operation is a sticky operation.
        /// </summary>
        public bool Sticky { get; private set; }

        /// <summary>
        /// Gets unit id of the connected device.
        /// </summary>
        public long UnitID { get; private set; }

        /// <summary>
        /// A replaceable operation does not require cross process lock -- queued Map commands can run in parallel.
        /// </summary>
        public virtual bool NeedsCrossProcessLock
        {
            get { return m_device.IsSupportedByConnect; }
        }

        /// <summary>
        /// True if the operation has a device object.
        /// </summary>
        protected bool HasAttachedDevice
        {
            get { return m_deviceAttached.IsSet; }
        }

        /// <summary>
        /// Base class constructor.
        /// </summary>
        /// <param name="device">The device instance.</param>
        /// <param name="hidden">True if operation should be hidden.</param>
        /// <param name="sticky">Is this a sticky operation that does not stop the queue.</param>
        protected BaseDeviceOperation(IClientDevice device, bool hidden, bool sticky)
        {
            GAssert.ArgumentIsNotNull(() => device);
            m_device = device;
            UnitID = device.UnitID;
            Hidden = hidden;
            Sticky = sticky;

            AnalyticDeviceInfo = new CoreAnalyticDeviceInfo
            {
                UnitId = device.UnitID,
                SoftwarePartNumber = device.FirmwarePartNumber,
                SoftwareVersion = device.FirmwareVersion
            };
            
            // The signal starts in the device's connected state, so WaitForDevice returns at once
            // for a device that is already connected.
            m_deviceAttached = new ManualResetEventSlim(device.IsConnected);
        }

        /// <summary>
        /// Gets the analytic device info for use by analytic event reporting.
        /// </summary>
        protected CoreAnalyticDeviceInfo AnalyticDeviceInfo { get; private set; }

        /// <summary>
        /// Update device instance.
        /// </summary>
        /// <param name="device">The device instance.</param>
        public void UpdateDevice(IClientDevice device)
        {
            // The lock guards only the reference swap. OnUpdateDevice runs before the signal is
            // set, so overrides see the new device before any waiter wakes.
            lock (m_deviceLock)
                m_device = device;

            // Call the virtual function.
            OnUpdateDevice(device);

            // Update the device attached signal
            if (device.IsConnected && !m_deviceAttached.IsSet)
                m_deviceAttached.Set();

            else if (!device.IsConnected && m_deviceAttached.IsSet)
                m_deviceAttached.Reset();
        }

        /// <summary>
        /// Called when the device instance is updated.
        /// </summary>
        /// <param name="device">The new device instance.</param>
        protected virtual void OnUpdateDevice(IClientDevice device)
        {  
        }

        /// <summary>
        /// Wait for the device to be connected.
        /// </summary>
        /// <param name="token">Cancellation token source.</param>
        protected IClientDevice WaitForDevice(CancellationToken token)
        {
            // wait for the device object
            m_deviceAttached.Wait(token);

            // now return the copy
            lock (m_deviceLock)
                return m_device;
        }

        /// <summary>
        /// Attempt to restart the MTP device.
        /// </summary>
        /// <param name="deviceIO">IO device instance.</param>
        /// <returns>True if the MTP device was actually restarted. If this is false the use should be prompted to restart.</returns>
        protected bool RestartDevice(IDeviceIO deviceIO)
        {
            // get a copy of the device object
            IClientDevice device;
            // Copy under the lock so the restart works on one instance even if UpdateDevice swaps
            // it meanwhile.
            lock (m_deviceLock)
                device = m_device;

            // Reset for the restart
            m_deviceAttached.Reset();

            // The signal is already reset at this point, so the next WaitForDevice blocks even
            // when false is returned. Only a connected MTP device is restarted here; anything else
            // returns false.
            if (device.IsConnected && device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.PortableDevice)
            {
                try
                {
                    // True means only that the restart was requested; the reconnect is still
                    // observed through the attached signal.
                    deviceIO.RestartDevice(device.MountPoint);
                    return true;
                }
                catch (System.IO.IOException ex)
                {
                    // Only IOException is handled here; any other exception reaches the caller.
                    GLog.Warning("Unable to restart MTP device");
                    GLog.Warning(ex);
                    // Continue below to return false
                }
            }

            return false;
        }

        /// <summary>
        /// Called when the operation has completed.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void OnOperationComplete(OperationCompleteArgs e)
        {
            // Copy to a local so a subscriber removed between the null check and the call cannot
            // cause a null invocation.
            var handler = OperationComplete;
            if (handler != null)
                handler(this, e);
        }
    }
}
