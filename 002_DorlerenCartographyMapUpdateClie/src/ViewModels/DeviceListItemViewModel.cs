/*
 * Wraps one client device for the device list, passing its name, picture, market segment and
 * connection state straight through. It turns the optional queue progress into a HasFailed flag.
 * The constructor subscribes to the progress object's change events, the handler forwards only
 * HasFailed changes, and Cleanup must run to detach that subscription.
 */
using System.ComponentModel;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// A known device in the device list: its name and picture, and whether its operation queue
    /// failed, followed from the queue's progress.
    /// </summary>
    public class DeviceListItemViewModel : NotifyOnUIThreadViewModelBase, IDeviceListItemViewModel
    {
        private readonly IClientDevice m_device;
        private readonly IOperationQueueProgress m_queueProgress;

        public DeviceListItemViewModel(IClientDevice device, IOperationQueueProgress queueProgress)
        {
            // Only the device is required; the queue progress may be null, in which case no
            // handler is attached and HasFailed stays false.
            GAssert.ArgumentIsNotNull(() => device, "device");

            m_device = device;
            m_queueProgress = queueProgress;

            if (m_queueProgress != null)
            {
                m_queueProgress.PropertyChanged += QueueProgressOnPropertyChanged;
            }
        }

        public string TitleText
        {
            get { return m_device.FriendlyName; }
        }

        /// <summary>
        /// The device's own picture, or the default one when it has none.
        /// </summary>
        public string GraphicPath
        {
            get
            {
                // A null, empty or whitespace-only device path falls back to the default image
                // pattern, filled with this assembly's simple name as its first argument.
                return string.IsNullOrWhiteSpace(m_device.GraphicPath)
                    ? string.Format(Client.Core.Constants.DefaultDeviceImage, GetType().Assembly.GetName().Name)
                    : m_device.GraphicPath;
            }
        }

        public bool HasDevice
        {
            // Always true, since this item is only ever built around a device the constructor
            // requires.
            get { return true; }
        }

        public CoreMarketSegment MarketSegment
        {
            get { return m_device.MarketSegment; }
        }

        public IClientDevice Device
        {
            get { return m_device; }
        }

        public IOperationQueueProgress QueueProgress
        {
            get { return m_queueProgress; }
        }

        public bool IsConnected
        {
            get { return m_device.IsConnected; }
        }

        public bool HasFailed
        {
            get { return m_queueProgress != null && m_queueProgress.HasFailed; }
        }

        public override void Cleanup()
        {
            if (m_queueProgress != null)
            {
                // Detaching here stops the progress object from keeping this item reachable and
                // from raising notifications on it after it leaves the list.
                m_queueProgress.PropertyChanged -= QueueProgressOnPropertyChanged;
            }

            base.Cleanup();
        }

        private void QueueProgressOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the HasFailed change is relayed; no other property of this item depends on the
            // progress object's other changes.
            if (e.PropertyName == "HasFailed")
            {
                RaisePropertyChanged(() => HasFailed);
            }
        }
    }
}
