/*
 * Wraps AssetCollector as a hidden, non-sticky device operation whose progress object reports its
 * phase and barriers to whoever runs it. Start does nothing, so work begins only when
 * AllowDeviceAccess is called. That call clears the device-lock barrier and runs collection on a
 * thread-pool task. The task moves the phase through Copying to Succeeded, Failed or Canceled, and
 * a continuation on the UI scheduler then clears all barriers and raises OperationComplete. Cancel
 * flags both this object and the collector.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    public class AssetCollectionOperation : IDeviceOperation
    {
        /// <summary>
        /// Set by Cancel, and also set when CollectAssets returns false. OnOperationComplete turns
        /// a true value into the Canceled phase.
        /// </summary>
        private volatile bool m_cancelled;
        private readonly AssetCollector m_assetCollector;
        private readonly DeviceOpProgress m_progress;

        public IDeviceOpProgress Progress { get { return m_progress; } }
        public bool Hidden { get { return true; } }
        public bool Sticky { get { return false; } }
        public long UnitID { get { return Device.UnitID; } }

        private IDeviceIO DeviceIO { get; set; }
        private Device.IClientDevice Device { get; set; }
        public event EventHandler<OperationCompleteArgs> OperationComplete;

        public AssetCollectionOperation(Device.IClientDevice device, IDeviceIO deviceIO)
        {
            GAssert.ArgumentIsNotNull(() => device);
            GAssert.ArgumentIsNotNull(() => deviceIO);

            m_progress = new DeviceOpProgress
                {
                    Type = DeviceOpType.AssetCollection,
                    Phase = OperationPhase.NotStarted,
                    Barriers = OperationBarrier.WaitingForDeviceLock,
                    DisplayName = "Asset Collection",
                    Key = "ASSET_COLLECTIONS"
                };

            this.DeviceIO = deviceIO;
            this.Device = device;
            // A device whose CanSendUsageData has no value is passed on as not permitting usage
            // data.
            m_assetCollector = new AssetCollector(deviceIO, device, device.CanSendUsageData ?? false);
        }

        public bool NeedsCrossProcessLock { get { return Device.IsSupportedByConnect; } }

        public void Start() { }

        public void AllowDeviceAccess()
        {
            m_progress.Barriers &= ~OperationBarrier.WaitingForDeviceLock;

            // Start a new thread to process the asset collection in.
            // If it takes a little while to start, that's fine. Whatever!
            Task.Factory.StartNew(() =>
                {
                    // On a disconnected device the phase becomes Canceled without touching the
                    // collector, and the continuation still raises OperationComplete.
                    if (!this.Device.IsConnected)
                    {
                        m_progress.Phase = OperationPhase.Canceled;
                        return;
                    }

                    try
                    {
                        m_progress.Phase = OperationPhase.Copying;
                        // The next line sets Succeeded even when CollectAssets returns false. In
                        // that case m_cancelled is true and OnOperationComplete rewrites the
                        // phase. For example, a server that returns no upload settings ends as
                        // Canceled, not Failed.
                        m_cancelled = !m_assetCollector.CollectAssets();
                        m_progress.Phase = OperationPhase.Succeeded;
                    }
                    catch (System.Net.WebException err)
                    {
                        GLog.Warning("Failed to send asset: GCS Error, {0}", err.ToString());
                        m_progress.Phase = OperationPhase.Failed;
                        m_progress.ErrorCode = DeviceOpErrorCode.DownloadError;
                    }
                    catch (System.IO.IOException err)
                    {
                        GLog.Warning("Failed to send asset: Device Read Error, {0}", err.ToString()); 
                        m_progress.Phase = OperationPhase.Failed;
                        m_progress.ErrorCode = DeviceOpErrorCode.ReadError;
                    }
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(result =>
                {
                    // Operation Complete. Call the completion method on the main UI thread.
                    OnOperationComplete();
                }, TaskHelper.Instance.UITaskScheduler);
        }

        public void UpdateDevice(Device.IClientDevice device) { }

        public void Cancel()
        {
            // The collector checks its flag only before each data type, so a file already being
            // read or sent finishes first.
            m_cancelled = true;
            m_assetCollector.Cancel();
            m_progress.Phase = OperationPhase.Canceled;
        }

        public void Dispose() { }

        private void OnOperationComplete()
        {
            // Runs on the UI scheduler once the background task ends by any path, so barriers are
            // cleared in every case.
            m_progress.Barriers = OperationBarrier.None;
            if (m_cancelled)
            {
                GLog.Warning("Failed to send asset: Operation Canceled");
                m_progress.Phase = OperationPhase.Canceled;
            }

            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            var handler = OperationComplete;
            if (handler != null) handler(this, new OperationCompleteArgs(Progress));
        }
    }
}
