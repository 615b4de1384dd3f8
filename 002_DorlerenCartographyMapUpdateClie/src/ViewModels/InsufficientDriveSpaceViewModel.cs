/*
 * Lets the user pick a download folder when the current drive lacks room for an install footprint,
 * and reports the shortfall. The constructor reads the saved path, takes its drive root and
 * measures free space. Browse and ResetPath change the path, and UpdateDownloadPath then measures
 * again and flashes a status banner. Neither the core service nor the saved settings change until
 * DisplayNext. DisplayNext hands the path to the core service, saves it only if that succeeds, and
 * closes the modal with true; NavBack closes it with false.
 */
using System;
using System.IO;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System.Threading.Tasks;
using System.Windows.Forms;

// ReSharper disable ExplicitCallerInfoArgument

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class InsufficientDriveSpaceViewModel : NotifyOnUIThreadViewModelBase
    {
        /// <summary>
        /// Root directory of DownloadPath, such as C:\ for C:\Maps. DetermineDriveSize opens the
        /// drive from it, and it appears in InfoText.
        /// </summary>
        private string m_drive;
        private const double ByteConstant = 1024; //constant for easily converting from bytes to kilobytes.
        private readonly IModalService m_modalService;

        /// <summary>
        /// Holds kilobytes, not bytes, because DetermineDriveSize divides the drive's byte count by
        /// 1024. The setter also notifies IsShowingInfoText because that property is derived from
        /// this value.
        /// </summary>
        private long m_availableDriveSpace;
        public long AvailableDriveSpace
        {
            get { return m_availableDriveSpace; }
            set
            {
                m_availableDriveSpace = value;
                RaisePropertyChanged(() => AvailableDriveSpace);
                RaisePropertyChanged(() => IsShowingInfoText);
            }
        }
        /// <summary>
        /// Compared directly with AvailableDriveSpace and divided by 1024 to get megabytes, so the
        /// arithmetic treats it as kilobytes. It is set once in the constructor, before the first
        /// DetermineDriveSize call reads it.
        /// </summary>
        public long InstallFootprint { get; private set; }

        private string m_infoText;
        public string InfoText
        {
            get { return m_infoText; }
            set
            {
                m_infoText = value;
                RaisePropertyChanged(() => InfoText);
            }
        }


        private string m_downloadChangedMessage;
        public string DownloadChangedMessage
        {
            get { return m_downloadChangedMessage; }
            set 
            {
                m_downloadChangedMessage = value;
                RaisePropertyChanged(() => DownloadChangedMessage);
            }
        }

        private string m_downloadPath;
        public string DownloadPath
        {
            get { return m_downloadPath; }
            set
            {
                m_downloadPath = value;
                RaisePropertyChanged(() => DownloadPath);
            }
        }

        private bool m_isPathChangedDisplayed;
        public bool IsPathChangedDisplayed
        {
            get { return m_isPathChangedDisplayed; }
            set 
            {
                m_isPathChangedDisplayed = value;
                RaisePropertyChanged(() => IsPathChangedDisplayed);
            }
        }

        private bool m_isPathChangeSuccessful;
        public bool IsPathChangeSuccessful
        {
            get { return m_isPathChangeSuccessful; }
            set 
            { 
                m_isPathChangeSuccessful = value;
                RaisePropertyChanged(() => IsPathChangeSuccessful);
            }
        }

        /// <summary>
        /// True while the drive still lacks room. For example, a footprint of 2,000,000 with
        /// 1,500,000 free gives true.
        /// </summary>
        public bool IsShowingInfoText
        {
            get { return m_availableDriveSpace < InstallFootprint; }
        }

        public RelayCommand BrowseCommand { get; private set; }


        public RelayCommand ResetPathCommand { get; private set; }


        public RelayCommand NavBackCommand { get; private set; }


        public RelayCommand DisplayNextCommand { get; private set; }

        public InsufficientDriveSpaceViewModel(long installFootprint, IModalService modalService)
        {
            GAssert.ArgumentIsNotNull(() => modalService);

            m_modalService = modalService;
            InstallFootprint = installFootprint;

            BrowseCommand = new RelayCommand(Browse);
            ResetPathCommand = new RelayCommand(ResetPath);
            NavBackCommand = new RelayCommand(NavBack);
            DisplayNextCommand = new RelayCommand(DisplayNext);

            // The saved path has to be known before its drive root can be taken, and the root
            // before DetermineDriveSize runs.
            DownloadPath = Settings.Default.DownloadPath;
            m_drive = Directory.GetDirectoryRoot(DownloadPath);
            DetermineDriveSize();
        }

        public void Browse()
        {
            //hide message
            IsPathChangedDisplayed = false;

            // The dialog is modal, so Browse waits here. Any result other than OK leaves the path
            // untouched and shows no banner.
            var dialog = new FolderBrowserDialog();
            var result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var selectedPath = dialog.SelectedPath;

                // Picking the folder already in use skips the re-measurement but still shows the
                // success banner, as ResetPath does for the default path.
                if (!selectedPath.Equals(DownloadPath))
                {
                    DownloadPath = selectedPath;
                    UpdateDownloadPath();
                }
                else
                {
                    DisplayMessage(true);
                }
            }
        }

        /// <summary>
        /// The core service is told first, and the path goes into saved settings only if it
        /// accepts, so a refused folder is never stored. On either core exception the failure
        /// banner shows and the dialog stays open.
        /// </summary>
        public void DisplayNext()
        {
            try
            {
                CoreService.Instance.SetDataDirectory(DownloadPath);
            }
            catch (CoreServiceCallFailedException e)
            {
                GLog.Warning("Unable to set new data directory: {0}", DownloadPath);
                GLog.Warning(e);
                DisplayMessage(false);
                return;
            }
            catch (CoreException e)
            {
                GLog.Warning("Unable to set new data directory: {0}", DownloadPath);
                GLog.Warning(e);
                DisplayMessage(false);
                return;
            }

            Settings.Default.DownloadPath = DownloadPath;
            Settings.Default.Save();

            m_modalService.GoBackward(true);
        }

        public void NavBack()
        {
            //Set ret value to false, so we know not to go to the next view
            m_modalService.GoBackward(false);
        }

        public void ResetPath()
        {
            if (!DownloadPath.Equals(Settings.Default.DefaultDownloadPath))
            {
                DownloadPath = Settings.Default.DefaultDownloadPath;
                UpdateDownloadPath();
            }
            else
            {
                DisplayMessage(true);
            }
        }

        /// <summary>
        /// Sets the banner style and text first. A started task then shows the banner, waits two
        /// seconds and hides it, so the wait happens in that task rather than in the command
        /// handler.
        /// </summary>
        private void DisplayMessage(bool isSuccess)
        {
            if (isSuccess)
            {
                IsPathChangeSuccessful = true;
                DownloadChangedMessage = Resources.DownloadPathChangeMessage;
            }
            else
            {
                IsPathChangeSuccessful = false;
                DownloadChangedMessage = Resources.DownloadPathFailedMessage;
            }

            Task.Factory.StartNew(() => {
                IsPathChangedDisplayed = true;
                System.Threading.Thread.Sleep(2000);
                IsPathChangedDisplayed = false;
            });
        }

        private void UpdateDownloadPath()
        {
            // The new folder may be on another drive, so the root and free space are recomputed
            // before the banner appears.
            m_drive = Directory.GetDirectoryRoot(DownloadPath);
            DetermineDriveSize();
            DisplayMessage(true);
        }

        /// <summary>
        /// A bad or missing drive logs a warning and counts as zero free space, so the whole
        /// footprint is reported as lacking.
        /// </summary>
        private void DetermineDriveSize()
        {
            try
            {
                var di = new DriveInfo(m_drive);
                AvailableDriveSpace = di.AvailableFreeSpace / 1024;
            }
            catch (ArgumentException)
            {
                GLog.Warning("Invalid drive: {0}", m_drive);
                AvailableDriveSpace = 0;
            }
            catch (IOException)
            {
                GLog.Warning("Unable to find drive: {0}", m_drive);
                AvailableDriveSpace = 0;
            }

            // The kilobyte shortfall is scaled to the largest unit that exceeds one. For example,
            // 3,145,728 minus 1,048,576 is 2,097,152; divided by 1024 × 1024 that is 2.0, shown
            // with the gigabyte label. A shortfall of exactly 1,048,576 gives 1.0, which is not
            // above one, so it shows as 1024 megabytes.
            var gigabytes = (InstallFootprint - AvailableDriveSpace) / (ByteConstant * ByteConstant);
            string lackingSpace;
            if (gigabytes > 1)
            {
                lackingSpace = string.Format("{0} {1}", Math.Round(gigabytes, 1), Resources.Gigabyte);
            }
            else
            {
                var megabytes = (InstallFootprint - AvailableDriveSpace) / ByteConstant;
                if (megabytes > 1)
                {
                    lackingSpace = string.Format("{0} {1}", Math.Round(megabytes), Resources.Megabyte);
                }
                else
                {
                    // When free space exceeds the footprint the difference is negative and ends up
                    // here, but IsShowingInfoText is false in that case.
                    double kilobytes = InstallFootprint - AvailableDriveSpace;

                    lackingSpace = string.Format("{0} {1}", Math.Round(kilobytes), Resources.Kilobyte);
                }
            }

            InfoText = string.Format(Resources.InsufficientDriveSpaceCopy, m_drive, lackingSpace);
        }
    }
}
