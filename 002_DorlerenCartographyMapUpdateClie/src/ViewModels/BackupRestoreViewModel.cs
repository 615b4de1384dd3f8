/*
 * View model for the backup and restore settings screen. It keeps the backup folder path in
 * persisted application settings and lists up to three backup folders for the current device,
 * gathered from its serial-number and unit-ID subfolders. Backup and restore transfers go onto the
 * device's operation queue. Completion events from the queue set a success or error banner that
 * clears itself after a delay. OnActivate loads device state, subscribes to device and queue
 * events and sets OperationQueue, and the commands depend on it; Cleanup detaches those handlers
 * again.
 */
#pragma warning disable 109

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Forms;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// The BackupViewModel class of the Settings feature for the renu user interface.
    /// It relates the Settings panel of the User Interface with the Data Manager and uses Model View View-Model (MVVM) framework.
    /// </summary>
    public class BackupRestoreViewModel : ScreenViewModel
    {
        #region Fields
        private readonly IOperationQueueRepository m_opQueueRepo;
        /// <summary>
        /// Created once and then refilled in place by UpdateBackUpList through Clear and
        /// Initialize, so views bound to BackupList keep the same list instance.
        /// </summary>
        private ObservableList<DirectoryInfo> m_backupList = new ObservableList<DirectoryInfo>();
        private readonly IModalService m_modalService;
        private bool m_isPathChangedSuccessDisplayed;
        private DirectoryInfo m_selectedBackupDir;
        private bool m_isBackupSuccessDisplayed;
        private string m_BackupCompleteMessage;
        private bool m_isBackupSuccessful;
        private IDeviceRepository m_deviceRepo;
        private IUpdateRepository m_updateRepo;
        private IOperationQueue m_operationQueue;
        private bool m_isBackingUp;
        private bool m_isRestoring;
        private IDeviceOpProgress m_backupProgress;
        private IDeviceOpProgress m_restoreProgress;
        /// <summary>
        /// Local copy of the current device's always-backup flag. OnCurrentDeviceChange writes it
        /// directly; the ShouldAlwaysBackup setter writes it and also saves it to the device.
        /// </summary>
        private bool m_shouldAlwaysBackup;
        private bool m_isShowingBackupLocation;
        private string m_lastBackupTimeText;
        private bool m_isShowingLastBackupTime;

        #endregion

        #region Properties
        /// <summary>
        /// Contains the currently displayed backup information
        /// </summary>
        public ObservableList<DirectoryInfo> BackupList
        {
            get { return m_backupList; }
            private set
            {
                m_backupList = value;
                RaisePropertyChanged(() => BackupList);
            }
        }

        /// <summary>
        /// The current back up path displayed on the section.
        /// </summary>
        public string BackupPath
        {
            get
            {
                // The path is read from user settings on every get, so a value saved by an earlier
                // run is shown immediately.
                return Settings.Default.BackupPath;
            }

            set
            {
                // Saved straight away, so a path picked with Browse or reset with ResetPath is
                // still in place the next time the application starts.
                Settings.Default.BackupPath = value;
                Settings.Default.Save();
                RaisePropertyChanged(() => BackupPath);
            }
        }

        /// <summary>
        /// Path change success display indicator
        /// </summary>
        public bool IsPathChangedSuccessDisplayed
        {
            get
            {
                return m_isPathChangedSuccessDisplayed;
            }
            private set
            {
                m_isPathChangedSuccessDisplayed = value;
                RaisePropertyChanged(() => IsPathChangedSuccessDisplayed);
            }
        }

        /// <summary>
        /// The backup folder
        /// </summary>
        public DirectoryInfo SelectedBackupDir
        {
            get
            {
                return m_selectedBackupDir;
            }
            set
            {
                m_selectedBackupDir = value;
                RaisePropertyChanged(() => SelectedBackupDir);
            }
        }

        public bool IsBackupSuccessDisplayed
        {
            get
            {
                return m_isBackupSuccessDisplayed;
            }
            private set
            {
                m_isBackupSuccessDisplayed = value;
                RaisePropertyChanged(() => IsBackupSuccessDisplayed);
            }
        }

        public string BackupCompleteMessage
        {
            get
            {
                return m_BackupCompleteMessage;
            }
            private set
            {
                m_BackupCompleteMessage = value;
                RaisePropertyChanged(() => BackupCompleteMessage);
            }
        }

        public bool IsBackupSuccessful
        {
            get
            {
                return m_isBackupSuccessful;
            }
            private set
            {
                m_isBackupSuccessful = value;
                RaisePropertyChanged(() => IsBackupSuccessful);
            }
        }

        /// <summary>
        /// The device repository to use
        /// </summary>
        public IDeviceRepository DeviceRepo
        {
            get
            {
                return m_deviceRepo;
            }

            private set
            {
                m_deviceRepo = value;
                RaisePropertyChanged(() => DeviceRepo);
            }
        }

        /// <summary>
        /// The update repository to use
        /// </summary>
        public IUpdateRepository UpdateRepo
        {
            get
            {
                return m_updateRepo;
            }

            private set
            {
                m_updateRepo = value;
                RaisePropertyChanged(() => UpdateRepo);
            }
        }

        /// <summary>
        /// Queue that contains all current operations pending
        /// </summary>
        public IOperationQueue OperationQueue
        {
            get
            {
                return m_operationQueue;
            }
            private set
            {
                // Handlers are detached from the old queue before the new one is attached.
                // Assigning the same queue again therefore leaves exactly one subscription rather
                // than two.
                if (m_operationQueue != null)
                {
                    m_operationQueue.OperationComplete -= OnOperationComplete;
                    m_operationQueue.QueueChanged -= OperationQueueOnQueueChanged;
                }
                m_operationQueue = value;
                if (m_operationQueue != null)
                {
                    m_operationQueue.OperationComplete += OnOperationComplete;
                    m_operationQueue.QueueChanged += OperationQueueOnQueueChanged;
                }
                RaisePropertyChanged(() => OperationQueue);
            }
        }

        /// <summary>
        /// True if a backup is currently being performed
        /// </summary>
        public bool IsBackingUp
        {
            get
            {
                return m_isBackingUp;
            }

            private set
            {
                m_isBackingUp = value;
                RaisePropertyChanged(() => IsBackingUp);
            }
        }

        /// <summary>
        /// True if a restore is currently being performed.
        /// </summary>
        public bool IsRestoring
        {
            get
            {
                return m_isRestoring;
            }

            private set
            {
                m_isRestoring = value;
                RaisePropertyChanged(() => IsRestoring);
            }
        }

        /// <summary>
        /// Holds the device operation progress of the backup
        /// </summary>
        public IDeviceOpProgress BackupProgress
        {
            get
            {
                return m_backupProgress;
            }

            private set
            {
                m_backupProgress = value;
                RaisePropertyChanged(() => BackupProgress);
            }
        }

        /// <summary>
        /// Holds the device operation progress of the restore
        /// </summary>
        public IDeviceOpProgress RestoreProgress
        {
            get
            {
                return m_restoreProgress;
            }

            private set
            {
                m_restoreProgress = value;
                RaisePropertyChanged(() => RestoreProgress);
            }
        }

        /// <summary>
        /// Whether or not to automatically back up when updating.
        /// </summary>
        public bool ShouldAlwaysBackup
        {
            get
            {
                return m_shouldAlwaysBackup;
            }

            set
            {
                m_shouldAlwaysBackup = value;
                RaisePropertyChanged(() => ShouldAlwaysBackup);

                // The new value is already stored and announced before this check, so with no
                // device the UI shows the change but nothing is persisted.
                if (DeviceRepo.CurrentDevice == null)
                {
                    return;
                }

                // The save runs on a background task. A CoreException is only logged at debug
                // level, and the local value stays as set even though the device did not store it.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        CoreService.Instance.SetDeviceShouldAlwaysBackup(DeviceRepo.CurrentDevice.UnitID, value);
                    }
                    catch (CoreException e)
                    {
                        GLog.Debug("Failed to save backup setting: {0}", DeviceRepo.CurrentDevice.UnitID);
                        GLog.Debug(e);
                    }
                });
            }
        }

        /// <summary>
        /// Whether backup location is being shown
        /// </summary>
        public bool IsShowingBackupLocation
        {
            get { return m_isShowingBackupLocation; }
            set
            {
                m_isShowingBackupLocation = value;
                RaisePropertyChanged(() => IsShowingBackupLocation);
            }
        }

        /// <summary>
        /// Last backup time text
        /// </summary>
        public string LastBackupTimeText
        {
            get { return m_lastBackupTimeText; }
            set
            {
                m_lastBackupTimeText = value;
                RaisePropertyChanged(() => LastBackupTimeText);
            }
        }

        public bool IsShowingLastBackupTime
        {
            get { return m_isShowingLastBackupTime; }
            set
            {
                m_isShowingLastBackupTime = value;
                RaisePropertyChanged(() => IsShowingLastBackupTime);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Called when the user unloads the current view.
        /// </summary>
        public RelayCommand UnloadCommand { get; private set; }

        /// <summary>
        /// Starts a backup
        /// </summary>
        public RelayCommand StartBackupCommand { get; private set; }

        /// <summary>
        /// Opens a folder selection dialog
        /// </summary>
        public RelayCommand BrowseCommand { get; private set; }

        /// <summary>
        /// Resets the path to the default.
        /// </summary>
        public RelayCommand ResetPathCommand { get; private set; }

        /// <summary>
        /// Starts the restore specified directory
        /// </summary>
        public RelayCommand StartRestoreCommand { get; private set; }

        /// <summary>
        /// Shows the location of the backup files
        /// </summary>
        public RelayCommand ShowBackupLocationCommand { get; private set; }

        #endregion

        /// <summary>
        /// Construct a new BackupViewModel
        /// </summary>
        public BackupRestoreViewModel(
            IDeviceRepository deviceRepo, 
            IOperationQueueRepository opQueueRepo,
            IUpdateRepository updateRepo,
            IModalService modalService)
        {
            // OperationQueue is not set here; it is first assigned when the screen is activated or
            // the current device changes.
            DeviceRepo = deviceRepo;
            m_opQueueRepo = opQueueRepo;
            UpdateRepo = updateRepo;
            m_modalService = modalService;
            StartBackupCommand = new RelayCommand(StartBackup);
            BrowseCommand = new RelayCommand(Browse);
            ResetPathCommand = new RelayCommand(ResetPath);
            StartRestoreCommand = new RelayCommand(ShowRestoreModal);
            ShowBackupLocationCommand = new RelayCommand(ShowBackupLocation);
        }

        /// <summary>
        /// Called after the MVVM framework has created the view but before it's rendered.
        /// </summary>
        protected override void OnInitialize()
        {
        }

        /// <summary>
        /// Called when the settings display is refreshed.
        /// </summary>
        protected override void OnActivate()
        {
            // Runs the shared device refresh first: it fetches the queue, reads running progress,
            // loads the always-backup flag and rebuilds the backup list.
            OnCurrentDeviceChange();
            BackupProgress = m_updateRepo.RunningOperations.FirstOrDefault(x => x.Key.Equals("Backup"));
            IsBackingUp = BackupProgress != null;
            RestoreProgress = m_updateRepo.RunningOperations.FirstOrDefault(x => x.Key.Equals("Restore"));
            IsRestoring = RestoreProgress != null;
            // These subscriptions are added on every activation, so each activation needs a
            // matching Cleanup or the handlers will run more than once.
            m_deviceRepo.CurrentDeviceSwitched += DeviceRepoOnCurrentDeviceSwitched;
            m_deviceRepo.CurrentDevicePropertiesChanged += DeviceRepoOnCurrentDevicePropertiesChanged;
            // Needs a current device, because UnitID is read without a null check. Assigning the
            // same queue that OnCurrentDeviceChange already set keeps one subscription, because
            // the setter detaches before it attaches.
            OperationQueue = m_opQueueRepo.GetOperationQueue(DeviceRepo.CurrentDevice.UnitID);
        }

        /// <summary>
        /// Called when the view model is unloading.
        /// </summary>
        public override void Cleanup()
        {
            // Undoes the two subscriptions made in OnActivate.
            m_deviceRepo.CurrentDeviceSwitched -= DeviceRepoOnCurrentDeviceSwitched;
            m_deviceRepo.CurrentDevicePropertiesChanged -= DeviceRepoOnCurrentDevicePropertiesChanged;
            // The queue handlers are removed directly rather than by clearing the property, so
            // OperationQueue still refers to the queue. It must have been set, or this throws.
            OperationQueue.OperationComplete -= OnOperationComplete;
            OperationQueue.QueueChanged -= OperationQueueOnQueueChanged;
            base.Cleanup();
        }

        /// <summary>
        /// Shows dialog for getting backup folder
        /// </summary>
        public void Browse()
        {
            // Hides any banner left from an earlier path change before the dialog opens.
            IsPathChangedSuccessDisplayed = false;
            
            var dlg = new FolderBrowserDialog();
            // On Cancel the path stays unchanged, but the list is still rebuilt and the change
            // message is still sent below.
            if(dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    BackupPath = dlg.SelectedPath;
                    DisplaySuccessMessage();
                }
                catch (Exception e)
                {
                    GLog.Error("Failed to save backup path");
                    GLog.Error(e);
                }
            }

            // The list is rebuilt from the new path, because backup folders are found relative to
            // BackupPath.
            UpdateBackUpList();
            // Sends an empty string under the "BackupPathChangedToken" token so that any recipient
            // registered for that token can react to the new path.
            Messenger.Default.Send(string.Empty, "BackupPathChangedToken");
        }

        /// <summary>
        /// Resets the backup folder to the default path.
        /// </summary>
        public void ResetPath()
        {
            // Unlike Browse, there is no try/catch here, so an exception thrown while saving the
            // setting reaches the caller.
            BackupPath = Client.Core.Constants.BackupPath;
            DisplaySuccessMessage();
            UpdateBackUpList();
            Messenger.Default.Send(string.Empty, "BackupPathChangedToken");
        }

        /// <summary>
        /// Starts a backup
        /// </summary>
        public void StartBackup()
        {
            // Queues a backup of the current device into the folder set in BackupPath.
            // OperationQueue must already be set by activation or a device change.
            OperationQueue.QueueDeviceFileTransfer(
                m_deviceRepo.CurrentDevice,
                DeviceFileTransferType.Backup,
                BackupPath,
                false);
            // Set as soon as the transfer is queued, without waiting for a queue event.
            // OnBackupFinished clears it when an operation with key "Backup" completes.
            this.IsBackingUp = true;
        }

        private void ShowRestoreModal()
        {
            // The restore modal receives the current list and selection, so it offers the same
            // three or fewer folders shown on this screen.
            var restoreVm = new RestoreViewModel(m_modalService, BackupList, SelectedBackupDir);
            m_modalService.NavigateTo(restoreVm, (DirectoryInfo selectedBackup) =>
            {
                // A null result means no folder was chosen, and nothing is queued. Otherwise the
                // chosen folder's full path becomes the restore source.
                if (selectedBackup != null)
                {
                    OperationQueue.QueueDeviceFileTransfer(
                        m_deviceRepo.CurrentDevice,
                        DeviceFileTransferType.Restore,
                        selectedBackup.FullName,
                        false);
                    IsRestoring = true;
                }
            });
        }

        private void OperationQueueOnQueueChanged(object sender, EventArgs eventArgs)
        {
            // Progress is looked up by key on every queue change. When an operation leaves the
            // queue its progress becomes null, but IsBackingUp and IsRestoring are left unchanged;
            // the completion handlers clear those.
            List<IDeviceOpProgress> progresses = OperationQueue.GetDeviceOpProgresses().ToList();
            BackupProgress = progresses.FirstOrDefault(x => x.Key == "Backup");
            RestoreProgress = progresses.FirstOrDefault(x => x.Key == "Restore");
        }

        private void DisplaySuccessMessage()
        {
            IsPathChangedSuccessDisplayed = true;
            // Keeps the path-changed banner up for 5000 ms and then clears the flag from the
            // background task.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(5000);
                IsPathChangedSuccessDisplayed = false;
            });
        }

        /// <summary>
        /// Update the backup list
        /// </summary>
        private void UpdateBackUpList()
        {
            // Cleared first, so with no current device the list ends up empty. LastBackupTimeText
            // and IsShowingLastBackupTime then keep their earlier values because of the early
            // return.
            BackupList.Clear();

            if (DeviceRepo.CurrentDevice == null)
            {
                return;
            }

            var backupFileDirectories = new List<DirectoryInfo>();

            // Both device-specific folders below are looked up under this base path, which is
            // built from BackupPath.
            var basePath = DeviceRestorer.AppendDorlerenBackupFolders(BackupPath);

            // A blank serial number skips this folder; the unit-ID folder is still searched.
            if (!string.IsNullOrWhiteSpace(m_deviceRepo.CurrentDevice.SerialNumber))
            {
                string serialNumberBackupPath = Path.Combine(basePath, m_deviceRepo.CurrentDevice.SerialNumber);
                if (Directory.Exists(serialNumberBackupPath))
                {
                    var dir = new DirectoryInfo(serialNumberBackupPath);
                    // The name test is case-sensitive, so only a subfolder named exactly
                    // "firmware" is left out.
                    backupFileDirectories.AddRange(dir.GetDirectories().Where(x=> !x.Name.Equals("firmware")));
                }
            }

            // Folders from both places go into one list and no duplicates are removed, so a name
            // present under both the serial and unit-ID folders can appear twice.
            string unitIdBackPath = Path.Combine(basePath, m_deviceRepo.CurrentDevice.UnitID.ToString());
            if (Directory.Exists(unitIdBackPath))
            {
                var dir = new DirectoryInfo(unitIdBackPath);
                backupFileDirectories.AddRange(dir.GetDirectories().Where(x => !x.Name.Equals("firmware")));
            }            

            // get the three most recent backups
            BackupList.Initialize(backupFileDirectories.OrderByDescending(x => x.Name).Take(3));
            // The first entry is the one whose name sorts highest. For folders named a, c, b and
            // d, the list holds d, c and b, and d is selected.
            SelectedBackupDir = BackupList.FirstOrDefault();
            if (SelectedBackupDir != null)
            {
                LastBackupTimeText = SelectedBackupDir.ToString();
            }
            // Hides the last-backup text when the device has no backup folders.
            IsShowingLastBackupTime = SelectedBackupDir != null;
        }

        private void ShowBackupLocation()
        {
            // Each use of the command flips the visibility, so a second click hides the location
            // again.
            IsShowingBackupLocation = !IsShowingBackupLocation;
        }

        /// <summary>
        /// Operation complete event, useful to clean up after a backup/restore. Handles showing the success mesage after a 
        /// backup is made.
        /// </summary>
        /// <param name="sender">Who invoked the event</param>
        /// <param name="e">Event arguments</param>
        private void OnOperationComplete(object sender, OperationCompleteArgs e)
        {
            // Only the keys "Backup" and "Restore" are handled; any other completed operation is
            // ignored.
            if (e.Progress.Key == "Backup")
            {
                OnBackupFinished(e.Progress);
            }
            else if (e.Progress.Key == "Restore")
            {
                OnRestoreFinished(e.Progress);
            }
        }

        private void OnBackupFinished(IDeviceOpProgress progress)
        {
            // Rebuilds the list first so the folder just written appears before the banner is
            // shown.
            UpdateBackUpList();
            IsBackingUp = false;
            // Any phase other than Succeeded counts as a failure and shows the error text.
            if (progress.Phase == OperationPhase.Succeeded)
            {
                IsBackupSuccessful = true;
                BackupCompleteMessage = Resources.BackupComplete;
            }
            else
            {
                IsBackupSuccessful = false;
                BackupCompleteMessage = Resources.BackupError;
            }

            IsBackupSuccessDisplayed = true;
            // The banner stays up for 2000 ms; a second completion within that window restarts the
            // display and starts another timer.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(2000);
                IsBackupSuccessDisplayed = false;
            });
        }

        private void OnRestoreFinished(IDeviceOpProgress progress)
        {
            // Shares the banner fields with backup but does not rebuild the backup list. A failed
            // restore shows the same BackupError text as a failed backup.
            IsRestoring = false;
            if (progress.Phase == OperationPhase.Succeeded)
            {
                IsBackupSuccessful = true;
                BackupCompleteMessage = Resources.RestoreComplete;
            }
            else
            {
                IsBackupSuccessful = false;
                BackupCompleteMessage = Resources.BackupError;
            }

            IsBackupSuccessDisplayed = true;
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(2000);
                IsBackupSuccessDisplayed = false;
            });
        }

        private void DeviceRepoOnCurrentDeviceSwitched(object sender, KnownDeviceEventArgs knownDeviceEventArgs)
        {
            // A device switch and a change to the device's properties both run the same full
            // refresh.
            OnCurrentDeviceChange();
        }

        private void DeviceRepoOnCurrentDevicePropertiesChanged(object sender, KnownDeviceEventArgs e)
        {
            OnCurrentDeviceChange();
        }

        private void OnCurrentDeviceChange()
        {
            // With no device, the queue, progress values and flags stay as they were; only the
            // notification and list rebuild below run.
            if (m_deviceRepo.CurrentDevice != null)
            {
                OperationQueue = m_opQueueRepo.GetOperationQueue(m_deviceRepo.CurrentDevice.UnitID);
                BackupProgress = m_updateRepo.RunningOperations.FirstOrDefault(x => x.Key.Equals("Backup"));
                IsBackingUp = BackupProgress != null;
                RestoreProgress = m_updateRepo.RunningOperations.FirstOrDefault(x => x.Key.Equals("Restore"));
                IsRestoring = RestoreProgress != null;
                // Written through the field so that loading the device's stored value does not
                // start the setter's background save back to the device.
                m_shouldAlwaysBackup = DeviceRepo.CurrentDevice.ShouldAlwaysBackup;
            }

            // Raised whether or not there is a device, so the view re-reads the flag after every
            // device change.
            RaisePropertyChanged(() => ShouldAlwaysBackup);
            UpdateBackUpList();
        }
    }
}
