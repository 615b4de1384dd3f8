/*
 * Builds the list of transfer sources when the screen activates and again whenever the current
 * device switches: each other device of the same market segment, paired with its newest backup
 * folder, with devices that have none dropped. The Transfer command queues a Merge file transfer
 * of the selected backup on the current device's operation queue. WatchQueue subscribes to that
 * queue's QueueChanged event, and each change looks up the queue's "Transfer" progress, which
 * drives IsTransferring and so enables or disables the command. Cleanup must run to detach both
 * the device-switch handler and the queue handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// The transfer section of the device screen: copies the trips and saved locations of another
    /// known device of the same kind, from that device's newest backup, onto the current device
    /// (a Merge file transfer on the current device's queue).
    /// </summary>
    public class MergeViewModel : ScreenViewModel
    {
        /// <summary>
        /// A device to transfer from, with the backup folder the transfer reads.
        /// </summary>
        public class MergeSource
        {
            public IClientDevice Device { get; set; }
            /// <summary>
            /// The newest backup folder that GetNewestBackup found; sources without one never reach
            /// the list, and Transfer passes its full path to the queue.
            /// </summary>
            public DirectoryInfo Backup { get; set; }

            /// <summary>
            /// Reads Device without a null check, so every source needs a device; Refresh always
            /// sets it.
            /// </summary>
            public string DisplayName
            {
                get { return Device.FriendlyName; }
            }
        }

        private readonly IDeviceRepository m_deviceRepo;
        private readonly IOperationQueueRepository m_queueRepo;
        /// <summary>
        /// Starts empty rather than null, so HasSources can call Any before the first Refresh.
        /// </summary>
        private List<MergeSource> m_sources = new List<MergeSource>();
        private MergeSource m_selectedSource;
        /// <summary>
        /// The current device's queue, which QueueOnQueueChanged is subscribed to; change it only
        /// through WatchQueue so that the handler moves with it.
        /// </summary>
        private IOperationQueue m_queue;
        /// <summary>
        /// Null when the queue has no "Transfer" entry.
        /// </summary>
        private IDeviceOpProgress m_transferProgress;

        public MergeViewModel(IDeviceRepository deviceRepo, IOperationQueueRepository queueRepo)
        {
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => queueRepo, "queueRepo");

            m_deviceRepo = deviceRepo;
            m_queueRepo = queueRepo;

            // Can execute only with a source chosen and no transfer still running; the setters of
            // SelectedSource and TransferProgress raise CanExecuteChanged so the button follows
            // both. keepTargetAlive makes the command hold its delegates strongly rather than
            // weakly.
            TransferCommand = new RelayCommand(Transfer, () => SelectedSource != null && !IsTransferring, keepTargetAlive: true);
        }

        /// <summary>
        /// The other devices of the current device's kind that have a backup on this computer.
        /// </summary>
        public List<MergeSource> Sources
        {
            get { return m_sources; }
            private set
            {
                m_sources = value;
                RaisePropertyChanged(() => Sources);
                // HasSources is derived from the list, so it is announced with every replacement.
                RaisePropertyChanged(() => HasSources);
            }
        }

        public bool HasSources
        {
            get { return m_sources.Any(); }
        }

        public MergeSource SelectedSource
        {
            get { return m_selectedSource; }
            set
            {
                m_selectedSource = value;
                RaisePropertyChanged(() => SelectedSource);
                RaiseTransferCanExecuteChanged();
            }
        }

        /// <summary>
        /// The progress of the transfer queued on the current device, while there is one.
        /// </summary>
        public IDeviceOpProgress TransferProgress
        {
            get { return m_transferProgress; }
            private set
            {
                m_transferProgress = value;
                RaisePropertyChanged(() => TransferProgress);
                // IsTransferring and the command's can-execute both depend on the progress, so all
                // three are raised together.
                RaisePropertyChanged(() => IsTransferring);
                RaiseTransferCanExecuteChanged();
            }
        }

        public bool IsTransferring
        {
            // A progress that reports IsComplete counts as idle, so the command is enabled again
            // once the transfer finishes.
            get { return m_transferProgress != null && !m_transferProgress.IsComplete; }
        }

        public RelayCommand TransferCommand { get; private set; }

        protected override void OnActivate()
        {
            // Pairs with the unsubscribe in Cleanup.
            m_deviceRepo.CurrentDeviceSwitched += DeviceRepoOnCurrentDeviceSwitched;
            Refresh();
        }

        public override void Cleanup()
        {
            m_deviceRepo.CurrentDeviceSwitched -= DeviceRepoOnCurrentDeviceSwitched;
            // Passing null detaches the queue handler and clears TransferProgress.
            WatchQueue(null);
            base.Cleanup();
        }

        private void Refresh()
        {
            var current = m_deviceRepo.CurrentDevice;
            // With no current device everything is emptied and the queue handler is detached, so
            // the command cannot run.
            if (current == null)
            {
                Sources = new List<MergeSource>();
                SelectedSource = null;
                WatchQueue(null);
                return;
            }

            // Example: current device unit 100 in segment A, with known devices 100 (A), 200 (A)
            // and 300 (B): only 200 is considered, and it is kept only if GetNewestBackup finds a
            // folder for it.
            Sources = m_deviceRepo.AllDevices
                .Where(x => x.UnitID != current.UnitID && x.MarketSegment == current.MarketSegment)
                .Select(x => new MergeSource { Device = x, Backup = GetNewestBackup(x) })
                .Where(x => x.Backup != null)
                .ToList();
            // The first source is preselected, or null when there are none, which keeps the
            // command disabled.
            SelectedSource = Sources.FirstOrDefault();

            // The queue is fetched again for the new current device, which moves the QueueChanged
            // handler off the previous device's queue.
            WatchQueue(m_queueRepo.GetOperationQueue(current.UnitID));
        }

        /// <summary>
        /// Backups sit under the device's serial number or its unit id in the backup folder, one
        /// folder per backup named so that the newest sorts last; the firmware folder is not a
        /// backup.
        /// </summary>
        private static DirectoryInfo GetNewestBackup(IClientDevice device)
        {
            var basePath = DeviceRestorer.AppendDorlerenBackupFolders(Settings.Default.BackupPath);
            // The unit id folder and, when there is one, the serial number folder are both
            // searched, and their backups are ranked together.
            var folders = new List<string> { device.UnitID.ToString() };
            if (!string.IsNullOrWhiteSpace(device.SerialNumber))
            {
                folders.Add(device.SerialNumber);
            }

            try
            {
                // Names are compared as strings, so backup folder names must sort lexically from
                // oldest to newest; the "firmware" exclusion is case-sensitive. Example: folders
                // b1, b2 and firmware give b2.
                return folders
                    .Select(x => Path.Combine(basePath, x))
                    .Where(Directory.Exists)
                    .SelectMany(x => new DirectoryInfo(x).GetDirectories())
                    .Where(x => !x.Name.Equals("firmware"))
                    .OrderByDescending(x => x.Name)
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Any failure while reading the folders is logged and treated as no backup, which
                // drops the device from Sources.
                GLog.Warning("Unable to read the backups of device {0}", device.UnitID);
                GLog.Warning(ex);
                return null;
            }
        }

        private void Transfer()
        {
            var current = m_deviceRepo.CurrentDevice;
            var source = SelectedSource;
            // The command's can-execute already needs a source; these checks cover the current
            // device or the queue having gone away since then.
            if (current == null || source == null || m_queue == null)
            {
                return;
            }

            GLog.Info("Transferring from device {0} ({1}) to device {2}", source.Device.UnitID, source.Backup.FullName, current.UnitID);
            // The Merge type and the backup folder's full path tell the queue what to copy onto
            // the current device; the view learns of the transfer's progress through QueueChanged.
            m_queue.QueueDeviceFileTransfer(current, DeviceFileTransferType.Merge, source.Backup.FullName, false);
        }

        private void WatchQueue(IOperationQueue queue)
        {
            if (m_queue != null)
            {
                // Unsubscribing from the old queue first keeps a device switch from leaving a
                // handler on the previous device's queue.
                m_queue.QueueChanged -= QueueOnQueueChanged;
            }

            m_queue = queue;

            if (m_queue != null)
            {
                m_queue.QueueChanged += QueueOnQueueChanged;
            }

            // Called once directly so that TransferProgress matches the new queue at once instead
            // of waiting for its first event.
            QueueOnQueueChanged(this, EventArgs.Empty);
        }

        private void QueueOnQueueChanged(object sender, EventArgs e)
        {
            // Only the entry keyed "Transfer" counts; with no queue or no such entry the progress
            // becomes null, so IsTransferring is false.
            TransferProgress = m_queue == null ? null : m_queue.GetDeviceOpProgresses().FirstOrDefault(x => x.Key == "Transfer");
        }

        private void RaiseTransferCanExecuteChanged()
        {
            // CheckBeginInvokeOnUI runs the raise at once when already on the UI thread and posts
            // it there otherwise, so it lands on the UI thread whichever thread changed the state.
            DispatcherHelper.CheckBeginInvokeOnUI(() => TransferCommand.RaiseCanExecuteChanged());
        }

        private void DeviceRepoOnCurrentDeviceSwitched(object sender, KnownDeviceEventArgs e)
        {
            // Rebuilds the sources, the selection and the watched queue for the new current
            // device.
            Refresh();
        }
    }
}
