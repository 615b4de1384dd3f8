/*
 * Offers the map regions whose install size fits the device's space budget and runs the
 * region-selection step of a map install. The constructor sets the budget in KB from the install
 * options, lowers it for 2 GB-restricted devices and for removable media in the Zalnodor segment,
 * then keeps only the available content below that budget, largest first. It also works out the
 * computer install path from the registry and selects the first region. Selecting a region loads
 * its preview image URL in the background and recalculates CanMoveForward through
 * SelectionChanged. Moving forward goes through CheckRegionForASRPrompt, which may show a
 * confirmation page first. FinishRegionSelect then queues work on the device's operation queue and
 * navigates back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    public class RegionSelectViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly IClientDevice m_device;
        private readonly IDeviceOpProgress m_opProgress;
        /// <summary>
        /// Looked up by the device's UnitID in the constructor; FinishRegionSelect queues the
        /// computer install and the map install continuation on it.
        /// </summary>
        private readonly IOperationQueue m_queue;
        private readonly IModalService m_modalService;
        /// <summary>
        /// Despite its name, this is an upper bound in KB: a region's total install size must be
        /// strictly below it to be offered or to enable moving forward.
        /// </summary>
        private long m_minimumSpace;
        private bool m_canMoveForward;
        private bool m_supportsComputerInstall;
        private bool m_computerInstallSelected;
        private bool m_isLoadingCoverageImage;
        /// <summary>
        /// Keeps this default unless the registry holds an install path for the bundle.
        /// </summary>
        private string m_computerInstallPath = CoreConstants.DefaultComputerInstallPath;
        private RegionItem m_selectedRegionItem;
        private string m_selectedContentUrl;
        private bool m_isPopupOpen;

        public RegionSelectViewModel(
            IClientDevice device,
            IOperationQueueRepository opRepo,
            IDeviceOpProgress opProgress,
            IMapInstallOptions options,
            IModalService modalService,
            bool allowComputerInstall,
            bool isRestrictedTo2GB)
        {
            GLog.Info("Region select window loaded");
            GAssert.ArgumentIsNotNull(() => device, "device");
            GAssert.ArgumentIsNotNull(() => opRepo, "opRepo");
            GAssert.ArgumentIsNotNull(() => opProgress, "opProgress");
            GAssert.ArgumentIsNotNull(() => options, "options");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            
            m_device = device;
            m_opProgress = opProgress;
            this.Options = options;
            this.m_modalService = modalService;
            
            m_queue = opRepo.GetOperationQueue(device.UnitID);
            GAssert.IsNotNull(() => m_queue, "Invalid device. A related operation queue does not exist.");

            this.Update = options.MapUpdate;

            var regions = new List<RegionItem>();
            // Sorted descending so the first element is the largest region; the query is deferred,
            // so Any, FirstOrDefault and the foreach below each re-run the sort.
            var regionContent = Update.AvailableContent.OrderByDescending(x => x.GetTotalInstallKB());

            if (regionContent.Any())
            {
                // Taken from all available content, so the largest region named here may be one
                // that is filtered out below as too big.
                LargestRegion = regionContent.FirstOrDefault().DisplayName;
            }

            m_minimumSpace = options.InternalExpectedKB;
            GLog.Info("InternalExpectedKB: {0}", options.InternalExpectedKB);

            // 2097152 KB is 2 × 1024 × 1024 KB; the cap only lowers the budget, e.g. an expected
            // 3,000,000 KB becomes 2,097,152 while 1,500,000 stays unchanged.
            if (isRestrictedTo2GB && m_minimumSpace > 2097152L)
            {
                GLog.Info("Setting max size to 2 GB for under 2GB map required device.");
                this.m_minimumSpace = 2097152L;
            }

            // Applied after the 2 GB cap, so the budget ends up as the smallest of the expected
            // internal size, the 2 GB cap (when restricted) and the SD card size.
            if (device.MarketSegment == CoreMarketSegment.Zalnodor &&
                device.MapStorageLocation == CoreMapStorageLocation.RemovableMedia &&
                options.ZalnodorSDCardKB < m_minimumSpace) {
                this.m_minimumSpace = options.ZalnodorSDCardKB;
            }

            foreach (var content in regionContent)
            {
                // Strictly less than: a region exactly equal to the budget is left out, and
                // regions that don't fit are omitted entirely rather than added with
                // DoesFitOnDevice false.
                if (content.GetTotalInstallKB() < m_minimumSpace)
                {
                    regions.Add(new RegionItem
                    {
                        Content = content,
                        DoesFitOnDevice = true
                    });
                }
            }

            RegionItems = regions;

            // With an empty list, SelectedRegionItem stays null because its setter ignores null,
            // so SelectionChanged never runs here and CanMoveForward stays false.
            if (!RegionItems.Any())
            {
                GLog.Warning("No regions will fit on the device.");
            }

            var bundleName = Update.ComputerInstallDetails.BundleName;
            var defaultInstallPath = CoreRegistry.GetBundleInstallPath(bundleName);

            // No registered path lets the user choose one; a registered path locks the choice to
            // that location.
            if (string.IsNullOrWhiteSpace(defaultInstallPath)) {
                CanSelectComputerInstallPath = true;
            }
            else {
                CanSelectComputerInstallPath = false;
                // Cuts everything from the first occurrence of the bundle name, e.g.
                // "D:\Maps\Bundle\x" with bundle "Bundle" gives "D:\Maps\" as the parent folder.
                if (defaultInstallPath.Contains(bundleName)) {
                    ComputerInstallPath = defaultInstallPath.Remove(defaultInstallPath.IndexOf(bundleName));
                }
                else {
                    ComputerInstallPath = defaultInstallPath;
                }
            }
            
            SupportsComputerInstall = allowComputerInstall;
            // Assigning through the property runs its setter, which starts the preview lookup and
            // computes CanMoveForward for the initial region.
            SelectedRegionItem = RegionItems.FirstOrDefault();
            
            // keepTargetAlive makes MvvmLight hold these lambdas with strong references instead of
            // weak ones.
            this.BrowseCommand = new RelayCommand(() => Browse(), keepTargetAlive: true);
            this.ClosePopupCommand = new RelayCommand(() => ClosePopup(), keepTargetAlive: true);
            this.DisplayPopupCommand = new RelayCommand(() => DisplayPopup(), keepTargetAlive: true);
            this.OpenBaseCampLinkCommand = new RelayCommand(() => OpenBaseCampLink(), keepTargetAlive: true);
            this.NavBackCommand = new RelayCommand(() => NavBack(), keepTargetAlive: true);
            this.CheckRegionForASRPromptCommand = new RelayCommand(() => this.CheckRegionForASRPrompt(), keepTargetAlive: true);
            this.SelectionChangedCommand = new RelayCommand(() => this.SelectionChanged(), keepTargetAlive: true);
        }

        public bool CanMoveForward
        {
            get { return m_canMoveForward; }
            set
            {
                m_canMoveForward = value;
                RaisePropertyChanged(() => CanMoveForward);
            }
        }

        public bool SupportsComputerInstall
        {
            get { return m_supportsComputerInstall; }
            set
            {
                m_supportsComputerInstall = value;
                RaisePropertyChanged(() => SupportsComputerInstall);
            }
        }

        /// <summary>
        /// Set only in the constructor; true only when the registry has no install path for the
        /// bundle.
        /// </summary>
        public bool CanSelectComputerInstallPath { get; private set; }

        public string ComputerInstallPath
        {
            get { return m_computerInstallPath; }
            set
            {
                m_computerInstallPath = value;
                RaisePropertyChanged(() => ComputerInstallPath);
            }
        }

        public IMapInstallOptions Options { get; private set; }
        public IEnumerable<RegionItem> RegionItems { get; private set; }
        public string LargestRegion { get; private set; }

        public bool ComputerInstallSelected
        {
            get { return m_computerInstallSelected; }
            set
            {
                m_computerInstallSelected = value;
                RaisePropertyChanged(() => ComputerInstallSelected);
            }
        }

        public bool IsLoadingCoverageImage
        {
            get { return m_isLoadingCoverageImage; }
            set
            {
                m_isLoadingCoverageImage = value;
                RaisePropertyChanged(() => IsLoadingCoverageImage);
            }
        }

        public RegionItem SelectedRegionItem
        {
            get { return m_selectedRegionItem; }
            set
            {
                // Null assignments are ignored, so a binding that clears the selection leaves the
                // previous region selected.
                if (value != null)
                {
                    m_selectedRegionItem = value;

                    RaisePropertyChanged(() => SelectedRegionItem);

                    // Runs on a background task; if the region has no preview image file,
                    // SelectedContentUrl keeps the previous region's URL.
                    Task.Factory.StartNew(() =>
                        {
                            var fileContainingRegionImage = value.Content.PreviewFiles.FirstOrDefault(x => x.Type == CoreFileType.PreviewImage);

                            if (fileContainingRegionImage != null)
                            {
                                SelectedContentUrl = fileContainingRegionImage.RemoteFullPath;
                            }
                        });

                    using (var scope = new GLogScope(GLogLevel.Verbose))
                    {
                        scope.Log("Selected region: {0}", SelectedRegionItem.Content.DisplayName);
                        // Every accepted selection re-evaluates whether the wizard may move
                        // forward.
                        SelectionChanged();
                    }                    
                }
            }
        }

        public string SelectedContentUrl
        {
            get { return m_selectedContentUrl; }
            set
            {
                m_selectedContentUrl = value;
                RaisePropertyChanged(() => SelectedContentUrl);
            }
        }

        public bool IsPopupOpen
        {
            get { return m_isPopupOpen; }
            set
            {
                m_isPopupOpen = value;
                RaisePropertyChanged(() => IsPopupOpen);
            }
        }

        public CoreMapUpdateDto Update { get; private set; }
        public RelayCommand BrowseCommand { get; private set; }
        public RelayCommand ClosePopupCommand { get; private set; }
        public RelayCommand DisplayPopupCommand { get; private set; }
        public RelayCommand OpenBaseCampLinkCommand { get; private set; }
        public RelayCommand NavBackCommand { get; private set; }
        public RelayCommand CheckRegionForASRPromptCommand { get; private set; }
        public RelayCommand SelectionChangedCommand { get; private set; }

        /// <summary>
        /// Opens a folder picker; any result other than OK leaves ComputerInstallPath unchanged.
        /// </summary>
        public void Browse()
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ComputerInstallPath = fbd.SelectedPath;
            }
        }

        private void ClosePopup()
        {
            this.IsPopupOpen = false;
        }

        private void DisplayPopup()
        {
            this.IsPopupOpen = true;
        }

        private void OpenBaseCampLink()
        {
            GLog.Info("Going to Dorleren BaseCamp website.");
            // The first attempt lets the shell open the URL with the default handler; if that
            // throws, it logs the error and retries with an explicit browser executable, and a
            // second failure is only logged so no exception escapes.
            try
            {
                Process.Start("http://www.mapvendor.example/en-US/shop/downloads/basecamp");
            }
            catch (Exception e)
            {
                // Try to use IE
                GLog.Error("Error opening url: {0}", "http://www.mapvendor.example/en-US/shop/downloads/basecamp");
                GLog.Error(e);
                try
                {
                    Process.Start("iexplore.exe", "http://www.mapvendor.example/en-US/shop/downloads/basecamp");
                }
                catch (Exception ex)
                {
                    GLog.Error("Error opening url using Internet Explorer");
                    GLog.Error(ex);
                }
            }
        }

        /// <summary>
        /// Requires a non-null SelectedRegionItem, since its content is read unconditionally on the
        /// success path.
        /// </summary>
        public void FinishRegionSelect()
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                // If the operation failed we don't want to continue anything we just want to get out of
                // here so they can retry the operation. We are not on the success path.
                if (m_opProgress.Phase != OperationPhase.Failed)
                {
                    // The computer install is queued before the device install continues, so it
                    // comes first on the queue.
                    if (ComputerInstallSelected)
                    {
                        scope.Log("Installing to computer");
                        m_queue.QueueComputerInstall(m_device, Update, ComputerInstallPath);
                    }

                    scope.Log("Setting smaller region to be installed: {0} ({1})", SelectedRegionItem.Content.DisplayName, SelectedRegionItem.Content.PartNumber);
                    // The strategy is built from the selected region's part number together with
                    // the shared install options.
                    var strategy = MapInstallStrategy.CreateRegionStrategy(SelectedRegionItem.Content.PartNumber, Options);

                    m_queue.ContinueMapInstall(strategy);
                }

                // Runs whether or not anything was queued, closing the page with a true result
                // even on the failed path.
                m_modalService.GoBackward(true);
            }
        }

        public void NavBack()
        {
            GLog.Info(GLogLevel.Info, "Resetting region and install locations to defaults");

            // Sends an empty string under the menu-change token; the reset named in the log is
            // performed by recipients registered for that token, not by this class.
            Messenger.Default.Send<string>(string.Empty, "InterrogatorMenuChangeToken");
        }

        /// <summary>
        /// Computes CanMoveForward as two checks combined: the region fits the budget, and if
        /// computer install is chosen, a path is set. E.g. a region of 1,500,000 KB against
        /// 2,097,152 passes, but with computer install selected and an empty path the result is
        /// false.
        /// </summary>
        public void SelectionChanged()
        {
            using (var scope = new GLogScope(GLogLevel.Verbose))
            {
                var flag = true;
                var canInstallToComputer = true;
                if (SelectedRegionItem == null)
                {
                    scope.Log("SelectedRegionItem is null. There is nothing we can verify here.");
                    flag = false;
                }
                else
                {
                    var totalInstallKB = SelectedRegionItem.Content.GetTotalInstallKB();
                    flag = totalInstallKB < m_minimumSpace;
                    scope.Log("Selected Region Size: {0}", totalInstallKB);
                    scope.Log("Expected Internal Free Space: {0}", this.m_minimumSpace);
                }

                // When computer install isn't selected the path is not checked and this part stays
                // true.
                if (ComputerInstallSelected)
                {
                   canInstallToComputer = !string.IsNullOrEmpty(ComputerInstallPath);

                   scope.Log("Selected Computer Install Location: {0}", ComputerInstallPath);
                }

                CanMoveForward = flag && canInstallToComputer;

                scope.Log(CanMoveForward, "Can Move Forward");
            }
        }

        /// <summary>
        /// Before finishing, checks whether the device supports ASR data types that the chosen
        /// region lacks but other regions offer, and if so asks the user to confirm.
        /// </summary>
        public void CheckRegionForASRPrompt()
        {
            var asrDataTypes = Constants.AsrDataTypes;
            // Flattens the device's data type groups and keeps the ASR constant names that match
            // case-insensitively; a name matched more than once appears more than once.
            var deviceAsrTypes = ((IDevice)m_device).DataTypes.SelectMany(x => x).Join(asrDataTypes, sdt => sdt.Name, cdt => cdt, (sdt, cdt) => cdt, StringComparer.CurrentCultureIgnoreCase).ToList();
            // The ASR types the device supports that also appear among the selected region's
            // additional content types.
            var regionAsrTypes = SelectedRegionItem.Content.AdditionalContent.Join(deviceAsrTypes, ac => ac.ContentType, ct => ct, (acdt, ct) => ct, StringComparer.CurrentCultureIgnoreCase).ToList();

            if (deviceAsrTypes.Any() && !regionAsrTypes.Any())
            {
                // Searches all available content, including regions filtered out as too large for
                // the device.
                var regionsWithAsrTypes = Update.AvailableContent.Where(x => x.AdditionalContent.Join(deviceAsrTypes, ac => ac.ContentType, ct => ct, (acdt, ct) => ct, StringComparer.CurrentCultureIgnoreCase).Any()).ToList();

                if (regionsWithAsrTypes.Any())
                {
                    GLog.Info("Device supports ASR files, but region '{0}' doesn't have any.", SelectedRegionItem.Content.DisplayName);
                    var page = new RegionNoAsrMessageBoxView(regionsWithAsrTypes.Select(x => x.DisplayName), m_modalService);

                    // The page's result decides the outcome: true finishes with the current
                    // region, false leaves the user on this page to pick another.
                    this.m_modalService.NavigateTo(page, 
                        (bool finish) =>
                        {
                            if (finish)
                            {
                                this.FinishRegionSelect();
                            }
                            else
                            {
                                GLog.Info("User canceled to re-select a different region.");
                            }
                        });

                    // Returns so the install isn't finished before the user answers the prompt.
                    return;
                }
            }

            // Reached when the device has no ASR types, the region already has one, or no region
            // offers any.
            FinishRegionSelect();
        }

        /// <summary>
        /// Pairs an install location value with the text shown for it.
        /// </summary>
        public class InstallLocationsItem
        {
            public CoreInstallLocations Locations { get; set; }
            public string DisplayName { get; set; }
        }

        /// <summary>
        /// Wraps a content entry for binding; every item the constructor creates has
        /// DoesFitOnDevice set to true.
        /// </summary>
        public class RegionItem
        {
            public CoreContentDto Content { get; set; }
            public bool DoesFitOnDevice { get; set; }
        }
    }
}
