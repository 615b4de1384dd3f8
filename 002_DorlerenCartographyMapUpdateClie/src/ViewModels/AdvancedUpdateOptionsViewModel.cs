/*
 * Backs the advanced install-options dialog for a map update. The constructor reads the map DTO to
 * build the list of supported install locations and preselects the first one. It also derives a
 * default computer install folder from any existing bundle install recorded in the registry. The
 * user picks a location and may browse for a folder. Install and Cancel both close the modal
 * through the modal service's GoBackward, passing a location and path back to whoever opened it.
 * SelectedInstallLocations must be set before SelectedRegion, ComputerInstallSelected or
 * DeviceInstallSelected are read, because all three dereference it.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class AdvancedUpdateOptionsViewModel : NotifyOnUIThreadViewModelBase
    {
        /// <summary>
        /// Pairs an install-location value with the localized text shown for it in the location
        /// list.
        /// </summary>
        public class InstallLocationsItem
        {
            public CoreInstallLocations Locations { get; set; }
            public string DisplayName { get; set; }
        }

        private readonly IModalService m_modalService;
        private readonly string m_selectedRegion;
        private readonly string m_bundleName;
        public RelayCommand BaseCampCommand { get; private set; }
        public RelayCommand BrowseCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand InstallCommand { get; private set; }
        private string m_computerInstallPath = CoreConstants.DefaultComputerInstallPath;
        private IEnumerable<InstallLocationsItem> m_installLocations;
        private InstallLocationsItem m_selectedInstallLocations;

        public string SelectedRegion
        {
            get
            {
                // Shows the bundle name instead of the region name only when the selection is
                // exactly Computer and the DTO supplied a non-empty bundle name; Unit and
                // UnitAndComputer always show the region.
                if (SelectedInstallLocations.Locations == CoreInstallLocations.Computer && !String.IsNullOrEmpty(m_bundleName))
                {
                    return m_bundleName;
                }
                
                return m_selectedRegion;
            }
        }

        /// <summary>
        /// True only when the registry has no install path for this bundle; once the bundle is
        /// installed, its folder is fixed and derived in the constructor.
        /// </summary>
        public bool CanSelectComputerInstallPath { get; private set; }

        public string ComputerInstallPath
        {
            get
            {
                return m_computerInstallPath;
            }
            set
            {
                m_computerInstallPath = value;
                RaisePropertyChanged(() => ComputerInstallPath);
            }
        }

        public bool ComputerInstallSelected 
        {
            // HasFlag is true for any selection whose value includes the Computer bits, not just
            // for the Computer-only item.
            get { return SelectedInstallLocations.Locations.HasFlag(CoreInstallLocations.Computer); }
        }

        public bool DeviceInstallSelected 
        {
            get { return SelectedInstallLocations.Locations.HasFlag(CoreInstallLocations.Unit); }
        }

        public IEnumerable<InstallLocationsItem> InstallLocations
        {
            get { return m_installLocations; }
            set
            {
                m_installLocations = value;
                RaisePropertyChanged(() => InstallLocations);
            }
        }

        public InstallLocationsItem SelectedInstallLocations
        {
            get { return m_selectedInstallLocations; }
            // Setting this raises change notifications for the three properties derived from it,
            // so bound views refresh together; the log line dereferences the new value, so it
            // expects a non-null item.
            set
            {
                m_selectedInstallLocations = value;
                RaisePropertyChanged(() => SelectedInstallLocations);
                RaisePropertyChanged(() => ComputerInstallSelected);
                RaisePropertyChanged(() => DeviceInstallSelected);
                RaisePropertyChanged(() => SelectedRegion);
                GLog.Info("Selected install location: {0}", m_selectedInstallLocations.Locations);
            }
        }

        public AdvancedUpdateOptionsViewModel(CoreUpdateDto dto, string regionName, IModalService modalService)
        {
            GLog.Info("Advanced update options window loaded");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            m_modalService = modalService;

            var map = dto as CoreMapUpdateDto;
            // The options apply only to map updates; any other DTO type becomes null from the
            // as-cast and fails this argument check.
            GAssert.ArgumentIsNotNull(() => map, "dto");

            m_selectedRegion = regionName;
            m_bundleName = map.ComputerInstallDetails.BundleName;
            var currentInstallPath = CoreRegistry.GetBundleInstallPath(m_bundleName);
            // An existing install path means the bundle is already on this computer, so the folder
            // is fixed rather than user-selectable.
            if (string.IsNullOrWhiteSpace(currentInstallPath))
            {
                CanSelectComputerInstallPath = true;
            }
            else
            {
                CanSelectComputerInstallPath = false;
                if (currentInstallPath.Contains(m_bundleName))
                {
                    // Cuts the path at the first occurrence of the bundle name to get its parent
                    // folder, e.g. D:\Maps\Alpha\data with bundle Alpha gives D:\Maps\.
                    ComputerInstallPath = currentInstallPath.Remove(currentInstallPath.IndexOf(m_bundleName));
                }
                else
                {
                    ComputerInstallPath = currentInstallPath;
                }
            }

            // Items are added in the order Unit, UnitAndComputer, Computer for each flag the map
            // supports, so the first supported one in that order becomes the default selection
            // below.
            var installLocations = new List<InstallLocationsItem>();
            if (map.SupportedInstallLocations.HasFlag(CoreInstallLocations.Unit))
            {
                installLocations.Add(new InstallLocationsItem { Locations = CoreInstallLocations.Unit , DisplayName = Resources.DeviceOnly});
            }
            if (map.SupportedInstallLocations.HasFlag(CoreInstallLocations.UnitAndComputer))
            {
                installLocations.Add(new InstallLocationsItem { Locations = CoreInstallLocations.UnitAndComputer , DisplayName = Resources.DeviceAndComputer});
            }
            if (map.SupportedInstallLocations.HasFlag(CoreInstallLocations.Computer))
            {
                installLocations.Add(new InstallLocationsItem { Locations = CoreInstallLocations.Computer , DisplayName = Resources.ComputerOnly});
            }

            InstallLocations = installLocations;
            SelectedInstallLocations = InstallLocations.FirstOrDefault();

            BaseCampCommand = new RelayCommand(NavigateToBaseCamp);
            BrowseCommand = new RelayCommand(Browse);
            CancelCommand = new RelayCommand(Cancel);
            InstallCommand = new RelayCommand(Install);
        }

        /// <summary>
        /// Opens a Windows Forms folder picker; only an OK result replaces ComputerInstallPath, so
        /// cancelling keeps the previous folder.
        /// </summary>
        public void Browse()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            var result = dialog.ShowDialog();
            
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                ComputerInstallPath = dialog.SelectedPath;
            }
        }

        public void Install()
        {
            // Returns the chosen location and folder to the code that opened this modal.
            m_modalService.GoBackward(SelectedInstallLocations.Locations, ComputerInstallPath);
        }

        public void Cancel()
        {
            // None with an empty path is the result that tells the caller the dialog was dismissed
            // without a choice.
            m_modalService.GoBackward(CoreInstallLocations.None, string.Empty);
        }

        /// <summary>
        /// Opens the web page with the shell's default handler and, if that throws, retries with
        /// Internet Explorer; failures of both attempts are only logged, so the command never
        /// throws to the UI.
        /// </summary>
        public void NavigateToBaseCamp()
        {
            GLog.Info("Going to Dorleren map update website.");
            const string url = "http://www.mapvendor.example/en-US/shop/downloads/basecamp";
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                GLog.Error("Error opening url: {0}", url);
                GLog.Error(ex);

                try
                {
                    Process.Start("iexplore.exe", url);
                }
                catch (Exception tex)
                {
                    GLog.Error("Error opening url using Internet Explorer");
                    GLog.Error(tex);
                }
            }
        }
    }
}
