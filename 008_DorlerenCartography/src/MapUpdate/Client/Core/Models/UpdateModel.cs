using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using GLib = Dorleren.Cartography.MapUpdate.GLib;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Models
{
    /// <summary>
    /// Represents a section of a device, it can contain multiple updates
    /// For example: Internal Basemap contains Number Photo update and Imagery update
    /// </summary>
    public class UpdateModel : NotifyOnUIThreadViewModelBase
    {
        /// <summary>
        /// Create a map update UpdateModel based on a DTO
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="deviceRepo"></param>
        /// <param name="opQueue"></param>
        /// <param name="updateRepo"></param>
        /// <param name="modalService"></param>
        /// <param name="installLocation"></param>
        /// <param name="installPath"></param>
        public UpdateModel(CoreUpdateDto dto, IDeviceRepository deviceRepo, IOperationQueue opQueue, IUpdateRepository updateRepo, IModalService modalService, CoreInstallLocations installLocation = CoreInstallLocations.Unit, String installPath = null)
        {
            // Assigned through the property so that m_dto is set and the EulaUrl and
            // ShortChangeNotes bindings are raised before the body reads them.
            Dto = dto;
            m_deviceRepo = deviceRepo;
            m_opQueue = opQueue;
            m_updateRepo = updateRepo;
            m_modalService = modalService;
            m_installPath = installPath;

            // CoreService.Instance and the repositories hold this model through these handlers.
            // Cleanup removes the device and bandwidth handlers.
            m_opQueue.QueueChanged += OperationQueue_OnQueueChanged;
            m_deviceRepo.CurrentDevicePropertiesChanged += DeviceRepo_CurrentDevicePropertiesChanged;
            CoreService.Instance.BandwidthCalculated += CoreService_BandwidthCalculated;

            // Picks up an operation already queued for this update, so a rebuilt model starts in
            // its in-progress state with CanStart false.
            DeviceOpProgress = m_opQueue.GetDeviceOpProgresses().FirstOrDefault(x => x.Key == DeviceOpKey);
            {
                if (dto.Type == CoreUpdateType.Map)
                {
                    var dtoMap = (CoreMapUpdateDto)dto;
                    DisplayName = dtoMap.DisplayName;
                    Version = dtoMap.Version.ToString();

                    // Update for whole map or only for single map tile. Both can be installed to device or to computer
                    // Single tile install to device: RecommendedContent does exist & installLocation == Device
                    // Single tile install to computer: RecommendedContent does exist & installLocation == Desktop
                    // Map tile update to device: RecommendedContent doesn't exist & installLocation == Device
                    // Map tile update to computer: RecommendedContent doesn't exist & installLocation == Desktop
                    if (dtoMap.RecommendedContent != null && installLocation != CoreInstallLocations.Computer)
                    {
                        // For a device install with recommended content, the name and sizes come
                        // from the recommended content totals rather than the whole map.
                        DisplayName = dtoMap.RecommendedContent.DisplayName;
                        DownloadSize = dtoMap.RecommendedContent.GetTotalDownloadKB();
                        InstallSize = dtoMap.RecommendedContent.GetTotalInstallKB();
                    }
                    else if (dtoMap.SupportedInstallLocations == CoreInstallLocations.Computer &&
                             dtoMap.RecommendedContent == null || installLocation == CoreInstallLocations.Computer)
                    {
                        // Desktop installs are queued under ComputerOpKey, so the device-key
                        // lookup above is replaced.
                        DeviceOpProgress = m_opQueue.GetDeviceOpProgresses()
                        .FirstOrDefault(x => x.Key == ComputerOpKey);

                        DisplayName = dtoMap.DisplayName;
                        DownloadSize = dtoMap.ComputerInstallDetails.TotalDownloadKB;
                        InstallSize = dtoMap.ComputerInstallDetails.TotalDownloadKB;
                    }

                    // An operation already in the queue wins over the DTO, so a rebuilt model
                    // shows the name and sizes of the queued work rather than fresh DTO values.
                    if (DeviceOpProgress != null)
                    {
                        DisplayName = DeviceOpProgress.DisplayName;
                        DownloadSize = DeviceOpProgress.TotalDownloadSize;
                        InstallSize = DeviceOpProgress.TotalInstallSize;
                    }

                    // Narrows the requested location to what the DTO supports. A single
                    // unsupported location becomes Null. Both is replaced by the DTO's own value,
                    // which may be Device, Desktop or Null. Other requested values pass through
                    // unchanged.
                    switch (installLocation)
                    {
                        case CoreInstallLocations.Unit:
                            if (!dtoMap.SupportedInstallLocations.HasFlag(CoreInstallLocations.Unit))
                            {
                                installLocation = CoreInstallLocations.None;
                            }
                            break;
                        case CoreInstallLocations.Computer:
                            if (!dtoMap.SupportedInstallLocations.HasFlag(CoreInstallLocations.Computer))
                            {
                                installLocation = CoreInstallLocations.None;
                            }
                            break;
                        case CoreInstallLocations.UnitAndComputer:
                            if (dtoMap.SupportedInstallLocations != CoreInstallLocations.UnitAndComputer)
                            {
                                installLocation = dtoMap.SupportedInstallLocations;
                            }
                            break;
                    }

                    // Start and OperationKey read this value to decide which queue call to make
                    // and which key to cancel, so it must be set before either is used.
                    MapInstallLocations = installLocation;
                    SupportedInstallLocations = dtoMap.SupportedInstallLocations;
                }
                else if (dto.Type == CoreUpdateType.Software)
                {

                    var dtoSoftware = (CoreSoftwareUpdateDto)dto;
                    DisplayName = dtoSoftware.DisplayName;
                    Version = dtoSoftware.Version;
                    DownloadSize = dtoSoftware.SoftwareFile.ExpectedKB;
                    InstallSize = dtoSoftware.SoftwareFile.ExpectedKB;

                    // Primary firmware is shown under the generic firmware name instead of the
                    // DTO's name.
                    if ( dtoSoftware.IsPrimaryFirmware)
					{
                        DisplayName = Resources.Firmware;
                    }
                }
                else if (m_dto.Type == CoreUpdateType.Garage)
                {
                    var dtoGarage = (CoreGarageUpdateDto) dto;
                    DisplayName = dtoGarage.DisplayName;
                    Version = string.Empty;
                    DownloadSize = dtoGarage.ContentFile.ExpectedKB;
                    InstallSize = dtoGarage.ContentFile.ExpectedKB;
                }
                else if (dto.Type == CoreUpdateType.Apps)
                {
                    var dtoApps = (CoreAppsUpdateDto)dto;
                    DisplayName = dtoApps.DisplayName;
                    Version = dtoApps.Version;
                    // Converts Size to kilobytes and rounds up. For example, 1500 gives 2 KB, so
                    // any non-zero size gives at least 1 KB and a finite estimate, while 0 stays
                    // 0.
                    DownloadSize = (long)Math.Ceiling(dtoApps.Size / 1024.0);
                    InstallSize = (long)Math.Ceiling(dtoApps.Size / 1024.0);
                }
            }

            BackupPath = null;
            // Publishes the initial progress and CanStart state once all fields are set.
            OnOperationsChanged();
        }

        /// <summary>
        /// Create a language pack UpdateModel
        /// </summary>
        /// <param name="languagePack"></param>
        /// <param name="deviceRepo"></param>
        /// <param name="opQueue"></param>
        /// <param name="updateRepo"></param>
        /// <param name="modalService"></param>
        public UpdateModel(LanguagePack languagePack, IDeviceRepository deviceRepo, IOperationQueue opQueue, IUpdateRepository updateRepo, IModalService modalService)
        {
            LanguagePack = languagePack;
            m_deviceRepo = deviceRepo;
            m_opQueue = opQueue;
            m_updateRepo = updateRepo;
            m_modalService = modalService;
            m_opQueue.QueueChanged += OperationQueue_OnQueueChanged;
            CoreService.Instance.BandwidthCalculated += CoreService_BandwidthCalculated;
            DeviceOpProgress = m_opQueue.GetDeviceOpProgresses().FirstOrDefault(x => x.Key == DeviceOpKey);
            {
                DisplayName = languagePack.DisplayName;
                Version = String.Empty;
                DownloadSize = languagePack.TotalDownloadSize;
                InstallSize = languagePack.TotalInstallSize;
            }
            BackupPath = null;

            OnOperationsChanged();
        }

        /// <summary>
        /// Constructor for creating computer based UpdateModel from an already existing device UpdateModel
        /// </summary>
        /// <param name="update"></param>
        public UpdateModel(UpdateModel update)
            : this(update.Dto, update.m_deviceRepo, update.m_opQueue, update.m_updateRepo, update.m_modalService)
        {

        }

        /// <summary>
        /// Cancel the update operation
        /// </summary>
        /// <exception cref="CoreException">Thrown if an error occurs during cancel operations.</exception>
        public void Cancel()
        {
            m_opQueue.CancelOperation(OperationKey);
            OnOperationsChanged();
        }

        /// <summary>
        /// Creates the computer install model for both.
        /// </summary>
        /// <returns></returns>
        public UpdateModel CreateComputerModel()
        {
            return new UpdateModel(Dto, m_deviceRepo, m_opQueue, m_updateRepo, m_modalService, CoreInstallLocations.Computer);
        }

        /// <summary>
        /// Start the update operation
        /// </summary>
        /// <exception cref="CoreException">Thrown if an error occurs during start operations.</exception>
        public void Start()
        {
            String key = DeviceOpKey;
            if (this.UpdateType == CoreUpdateType.Map)
            {
                var dtoMap = (CoreMapUpdateDto)m_dto;
                if (dtoMap.SupportedInstallLocations.HasFlag(CoreInstallLocations.Unit) && this.MapInstallLocations.HasFlag(CoreInstallLocations.Unit))
                {
                    // Queued only when the DTO supports the device and this model asked for it, so
                    // a Null location queues nothing.
                    m_opQueue.QueueMapUpdate(m_deviceRepo.CurrentDevice, dtoMap, this.MapPartNumberToInstall, m_updateRepo.SoftwareReinstalls, this.BackupPath);
                }
                if (dtoMap.SupportedInstallLocations.HasFlag(CoreInstallLocations.Computer) && this.MapInstallLocations.HasFlag(CoreInstallLocations.Computer))
                {
                    var bundleName = dtoMap.ComputerInstallDetails.BundleName;

                    var bundleInstallPath = CoreRegistry.GetBundleInstallPath(bundleName);
                    
                    if (string.IsNullOrEmpty(bundleInstallPath))
                    {
                        // A path passed to the constructor is kept. The default is used only when
                        // neither the registry nor the caller gave one.
                        if (string.IsNullOrEmpty(m_installPath))
                        {
                            m_installPath = CoreConstants.DefaultComputerInstallPath;
                        }
                    }
                    else
                    {
                        // The registry path may end in the bundle folder, and everything from the
                        // first occurrence of the bundle name is cut off. For example,
                        // "D:\Maps\B1\data" with bundle "B1" becomes "D:\Maps\".
                        if (bundleInstallPath.Contains(bundleName))
                        {
                            var index = bundleInstallPath.IndexOf(bundleName);
                            bundleInstallPath = bundleInstallPath.Remove(index);
                        }

                        m_installPath = bundleInstallPath;
                    }

                    // If both locations are queued, the model tracks the computer operation rather
                    // than the device one.
                    key = ComputerOpKey;
                    m_opQueue.QueueComputerInstall(m_deviceRepo.CurrentDevice, dtoMap, m_installPath);
                }
            }
            else if (this.UpdateType == CoreUpdateType.Software) 
            {
                // A null DTO means a language pack, because UpdateType reports Software for it.
                if (m_dto == null)
                {
                    m_opQueue.QueueLanguagePackOperation(m_deviceRepo.CurrentDevice, m_languagePack);
                }
                else if (m_deviceRepo.CurrentDevice.IsAntDevice)
                {
                    CoreService.Instance.StartSync(m_deviceRepo.CurrentDevice.UnitID, true, true);
                }
                else
                {
                    var dtoSoftware = (CoreSoftwareUpdateDto)m_dto;

                    m_opQueue.QueueFirmwareUpdate(m_deviceRepo.CurrentDevice, dtoSoftware);
                }
            }
            else if (this.UpdateType == CoreUpdateType.Garage)
            {
                var dtoSoftware = (CoreGarageUpdateDto)m_dto;

                m_opQueue.QueueGarageUpdate(m_deviceRepo.CurrentDevice, dtoSoftware, m_updateRepo);
            }

            // A null result, when nothing was queued under the key, leaves CanStart true.
            DeviceOpProgress = m_opQueue.GetDeviceOpProgresses().FirstOrDefault(x => x.Key == key);

            OnOperationsChanged();
        }


        #region NotifyOnUIThreadViewModelBase | Implementation ...........................

        // .....................................................................

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public override void Cleanup()
        {
            m_opQueue.QueueChanged -= OperationQueue_OnQueueChanged;
            m_deviceRepo.CurrentDevicePropertiesChanged -= DeviceRepo_CurrentDevicePropertiesChanged;
            CoreService.Instance.BandwidthCalculated -= CoreService_BandwidthCalculated;
            // Detaches the progress's PropertyChanged handler through the setter.
            this.DeviceOpProgress = null;
            base.Cleanup();
        }

        #endregion NotifyOnUIThreadViewModelBase | Implementation



        #region Event Handlers | Implementation ..........................................

        // .....................................................................

        private void OperationQueue_OnQueueChanged(object sender, EventArgs eventArgs)
        {
            // Attaches only while nothing is tracked. Once found, the progress is replaced only by
            // Start or cleared by Cleanup. An exact Desktop match is needed here, so Both looks up
            // the device key.
            if (DeviceOpProgress == null)
            {
                if (MapInstallLocations == CoreInstallLocations.Computer)
                {
                    DeviceOpProgress = m_opQueue.GetDeviceOpProgresses()
                        .FirstOrDefault(x => x.Key == ComputerOpKey);
                }
                else
                {
                    DeviceOpProgress = m_opQueue.GetDeviceOpProgresses()
                        .FirstOrDefault(x => x.Key == DeviceOpKey);
                }
            }

            OnOperationsChanged();
        }


        // .....................................................................

        private void OnOperationsChanged()
        {
            // CanStart depends only on whether a progress is tracked, so both are raised together.
            RaisePropertyChanged(() => DeviceOpProgress);
            RaisePropertyChanged(() => CanStart);
        }


        #endregion Event Handlers


        #region Event Handlers | Implementation ..........................................

        /// <summary>
        /// Shared by all models, so a single bandwidth calculation serves every update shown.
        /// </summary>
        private static bool s_calculatingBandwidth = false;
        private static Object s_bandwidthLock = new Object();
        private static double s_downloadBandwidth = 0;

        private static double DownloadBandwidth
        {
            get
            {
                lock (s_bandwidthLock)
                {
                    // Zero is never cached, so every read asks CoreService again until a non-zero
                    // bandwidth arrives. After that the value is kept for all models for the life
                    // of the process.
                    if (s_downloadBandwidth == 0)
                    {
                        s_downloadBandwidth = GetBandwidth();
                    }

                    return s_downloadBandwidth;
                }
            }
        }

        // .....................................................................

        private void CoreService_BandwidthCalculated(double bandwidth)
        {
            // The reported bandwidth is not stored here. Clearing the flag and raising the
            // estimates makes the next DownloadBandwidth read fetch it through
            // GetLastKnownBandwidth.
            lock (s_bandwidthLock)
            {
                s_calculatingBandwidth = false;
            }
            
            RaisePropertyChanged(() => EstimatedDownloadTime);
            RaisePropertyChanged(() => EstimatedCompletionTime);
        }

        // .....................................................................

        private void DeviceRepo_CurrentDevicePropertiesChanged(object sender, KnownDeviceEventArgs args)
        {
            RaisePropertyChanged(() => EstimatedInstallTime);
            RaisePropertyChanged(() => EstimatedCompletionTime);
        }

        // .....................................................................

        private void DeviceOpProgressOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Mirrors the operation's name and raises DisplayNameChanged for listeners outside
            // property binding.
            if (args.PropertyName.Equals("DisplayName"))
            {
                DisplayName = this.DeviceOpProgress.DisplayName;
                OnDisplayNameChanged();
            }
        }

        // .....................................................................

        private void OnDisplayNameChanged()
        {
            if (null != DisplayNameChanged)
            {
                DisplayNameChanged(this, new EventArgs());
            }
        }

        #endregion Event Handlers


        #region Properties ...............................................................

        /// <summary>
        /// Property showing if ability to install single update to the device.  This is defaulted to true and is updated every time a device is connected.
        /// </summary>
        private bool m_canInstallSingleUpdate = true;

        // .....................................................................

        /// <summary>
        /// The name to display for the update
        /// </summary>
        public String DisplayName
        {
            get { return m_displayName; }
            set
            {
                m_displayName = value;
                RaisePropertyChanged(() => DisplayName);
            }
        }

        // .....................................................................

        /// <summary>
        /// The version to display for the update
        /// </summary>
        public String Version
        {
            get { return m_version; }
            set
            {
                m_version = value;
                RaisePropertyChanged(() => Version);
            }
        }

        // .....................................................................

        /// <summary>
        /// Gets or sets the update DTO.
        /// </summary>
        /// <value>The update DTO.</value>
        public CoreUpdateDto Dto
        {
            get { return m_dto; }
            set
            {
                m_dto = value;
                RaisePropertyChanged(() => Dto);
                RaisePropertyChanged(() => EulaUrl);
                RaisePropertyChanged(() => ShortChangeNotes);
            }
        }

        /// <summary>
        /// Gets or sets the LanguagePack.
        /// </summary>
        /// <value>The update DTO.</value>
        public LanguagePack LanguagePack
        {
            get { return m_languagePack; }
            set
            {
                m_languagePack = value;
                RaisePropertyChanged(() => LanguagePack);
            }
        }
            
        /// <summary>
        /// Gets or sets the install location for a CoreMapUpdateDto or CoreSoftwareUpdateDto dependent on UpdateType
        /// </summary>
        /// <value>The Install Location.</value>
        public CoreInstallLocations MapInstallLocations
        {
            get { return m_installLocations; }
            set
            {
                m_installLocations = value;
                RaisePropertyChanged(() => MapInstallLocations);
            }
        }

        /// <summary>
        /// Gets or sets the part number of the map to install
        /// </summary>
        /// <value>The part number of the map to install.</value>
        public String MapPartNumberToInstall
        {
            get 
            {
                var mapDto = (CoreMapUpdateDto)m_dto;
                // A set part number wins over the recommended one. The getter casts to a map DTO,
                // so it applies only to map models.
                return m_mapPartNumberToInstall ?? (mapDto.RecommendedContent != null ? mapDto.RecommendedContent.PartNumber : null); 
            }
            set
            {
                m_mapPartNumberToInstall = value;
                RaisePropertyChanged(() => MapPartNumberToInstall);
            }
        }

        // .....................................................................

        /// <summary>
        /// Gets the available install locations for a map update
        /// </summary>
        /// <value>The available install locations.</value>
        public CoreInstallLocations SupportedInstallLocations { get; private set; }

        /// <summary>
        /// Gets the EULA URL for the update.
        /// </summary>
        /// <value>The EULA URL.</value>
        public String EulaUrl
        {
            get
            {
                var deviceUpdate = m_dto as CoreDeviceUpdateDto;
                if (deviceUpdate == null)
                {
                    // Language packs and updates that are not device updates have no EULA and show
                    // an empty string.
                    return String.Empty;
                }

                return deviceUpdate.EulaUrl;
            }
        }

        /// <summary>
        /// Gets or sets the flag for installing a single update to the device and associated to a designated HTML button.
        /// Defaults to True
        /// </summary>
        /// <value>The flag.</value>
        public bool CanInstallSingleUpdate
        {
            get { return m_canInstallSingleUpdate; }
            set
            {
                m_canInstallSingleUpdate = value;
                RaisePropertyChanged(() => CanInstallSingleUpdate);
            }
        }

        /// <summary>
        /// Gets or sets whether or not to show the install button for this update.
        /// </summary>
        /// <value>The boolean.</value>
        public bool InstallButtonVisible
        {
            get
            {
                var device = m_deviceRepo.CurrentDevice;
                // Hidden when no device is connected and for the Click market segment.
                return device != null && device.MarketSegment != CoreMarketSegment.Click;
            }
        }

        /// <summary>
        /// Gets the change notes for the update
        /// </summary>
        /// <value>The change notes.</value>
        public ReadOnlyCollection<String> ChangeNotes
        {
            get
            {
                // The list is rebuilt on every read, so a change to the DTO or to the recommended
                // software shows up on the next access.
                var notes = new System.Collections.Generic.List<String>();
                var softwareUpdate = m_dto as CoreSoftwareUpdateDto;
                if (softwareUpdate != null)
                {
                    notes.AddRange(softwareUpdate.Changes);
                }

                var mapUpdate = m_dto as CoreMapUpdateDto;
                if (mapUpdate != null)
                {
                    // Release notes are added only if at least one is non-blank, but then all of
                    // them are added, blanks included.
                    if (mapUpdate.ReleaseNotes.Any(x => !String.IsNullOrWhiteSpace(x)))
                    {
                        notes.AddRange(mapUpdate.ReleaseNotes);
                    }

                    // The restart note is appended to map notes when any recommended software is
                    // primary firmware.
                    if (m_updateRepo.SoftwareRecommended.Any(x => x.IsPrimaryFirmware))
                    {
                        notes.Add(Resources.MapUpdateChangeNotesRestartRequired);
                    }
                }

                return notes.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets only the first 3 change notes
        /// </summary>
        public ReadOnlyCollection<String> ShortChangeNotes
        {
            get
            {
                // The getter also sets IsViewAllChangesButtonVisible, so the button state only
                // updates when ShortChangeNotes is read. The Dto setter raises it for that reason.
                // For example, 5 notes give the first 3 and show the button, while 3 notes give
                // all of them and hide it.
                if (ChangeNotes.Count <= 3)
                {
                    IsViewAllChangesButtonVisible = false;
                    return ChangeNotes;
                }

                IsViewAllChangesButtonVisible = true;
                return ChangeNotes.Take(3).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Gets or sets the IsViewAllButtonVisible property
        /// This hides the View All Changes button if there are no changes in ChangeNotes
        /// </summary>
        public bool IsViewAllChangesButtonVisible
        {
            get { return m_isViewAllChangesButtonVisible; }
            set
            {
                m_isViewAllChangesButtonVisible = value;
                RaisePropertyChanged(() => IsViewAllChangesButtonVisible);
            }
        }

        /// <summary>
        /// Gets whether or not the model can start an operation or not
        /// </summary>
        /// <value></value>
        public bool CanStart { get { return m_deviceOpProgress == null; } }

        /// <summary>
        /// Gets whether the model is currently in a failed state or not
        /// </summary>
        /// <value></value>
        public bool IsFailed { get { return (m_deviceOpProgress != null && m_deviceOpProgress.Phase == OperationPhase.Failed); } }


        /// <summary>
        /// Gets or sets the device operation progress
        /// </summary>
        /// <value></value>
        public IDeviceOpProgress DeviceOpProgress
        {
            get { return m_deviceOpProgress; }
            set
            {
                // Detaches from the old progress before attaching to the new one, so name changes
                // from a replaced or cleared progress no longer reach this model.
                if (m_deviceOpProgress != null)
                {
                    m_deviceOpProgress.PropertyChanged -= DeviceOpProgressOnPropertyChanged;
                }

                m_deviceOpProgress = value;
                if (m_deviceOpProgress != null)
                {
                    m_deviceOpProgress.PropertyChanged += DeviceOpProgressOnPropertyChanged;
                }
                
                RaisePropertyChanged(() => CanStart);
            }
        }

        /// <summary>
        /// Gets or sets the estimated download size (in kilobytes)
        /// </summary>
        public Int64 DownloadSize
        {
            get { return m_downloadSize; }
            set
            {
                m_downloadSize = value;
                RaisePropertyChanged(() => DownloadSize);
                RaisePropertyChanged(() => EstimatedDownloadTime);
                RaisePropertyChanged(() => EstimatedCompletionTime);
            }
        }

        /// <summary>
        /// Gets or sets the estimated install size (in kilobytes)
        /// </summary>
        public Int64 InstallSize
        {
            get { return m_installSize; }
            set
            {
                m_installSize = value;
                RaisePropertyChanged(() => InstallSize);
                RaisePropertyChanged(() => EstimatedInstallTime);
                RaisePropertyChanged(() => EstimatedCompletionTime);
            }
        }

        /// <summary>
        /// Gets the estimated download time
        /// </summary>
        public TimeSpan EstimatedDownloadTime
        {
            get { return CalculateTimeEstimate(DownloadSize, DownloadBandwidth); }
        }

        /// <summary>
        /// Gets the estimated build time
        /// </summary>
        public TimeSpan EstimatedBuildTime
        {
            get
            {
                // Map updates get a fixed 5 minute build step. All other updates get none.
                return Dto is CoreMapUpdateDto
                           ? TimeSpan.FromMinutes(5)
                           : TimeSpan.FromSeconds(0);
            }
        }

        /// <summary>
        /// Gets the estimated install time
        /// </summary>
        public TimeSpan EstimatedInstallTime
        {
            get
            {
                // Uses the current device's recorded transfer rate, which is why device property
                // changes raise this estimate.
                return CalculateTimeEstimate(InstallSize, m_deviceRepo.CurrentDevice.HistoricalTransferRate);
            }
        }

        /// <summary>
        /// Gets the estimated completion time.
        /// </summary>
        public TimeSpan EstimatedCompletionTime
        {
            get
            {
                // TimeSpan addition throws OverflowException past MaxValue, so any unknown part
                // makes the total unknown instead of being added.
                if (this.EstimatedDownloadTime == TimeSpan.MaxValue ||
                    this.EstimatedBuildTime == TimeSpan.MaxValue ||
                    this.EstimatedInstallTime == TimeSpan.MaxValue)
                {
                    return TimeSpan.MaxValue;
                }

                // For example, a 2000 s download plus the 5 min map build plus a 600 s install
                // gives 2900 s.
                return this.EstimatedDownloadTime + this.EstimatedBuildTime + this.EstimatedInstallTime;
            }
        }

        /// <summary>
        /// Gets the type of the map update.
        /// </summary>
        /// <value>The type of the map update.</value>
        public String MapUpdateType
        {
            get
            {
                var dto = Dto as CoreMapUpdateDto;
                if (dto != null)
                {
                    return dto.MapUpdateType.ToString();
                }

                return "NotAMapUpdate";
            }
        }

        /// <summary>
        /// Gets the type of the update.
        /// </summary>
        /// <value>The type of the update.</value>
        public CoreUpdateType UpdateType
        {
            get
            {
                // Language packs report Software so that Start handles them in the Software
                // branch.
                return Dto != null
                     ? Dto.Type
                     : CoreUpdateType.Software; // language packs
            }
        }

        /// <summary>
        /// Gets whether Sync button should be displayed or if RestartDeviceDialog should be launched.
        /// </summary>
        /// <value>The type of the map update.</value>
        public bool IsRestartRequired
        {
            get
            {
                if (Dto != null && Dto.Type == CoreUpdateType.Software)
                {
                    var dtoSoftware = (CoreSoftwareUpdateDto)this.Dto;
                    return dtoSoftware.IsRestartRequired;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets where to save backup maps.
        /// </summary>
        public string BackupPath { get; set; }

        /// <summary>
        /// Gets the operation key.
        /// </summary>
        public String OperationKey
        {
            get
            {
                // Device and Desktop select their own keys. Any other value, including Both and
                // Null, falls back to the DTO key or the locale, which equals DeviceOpKey, so
                // Cancel on a Both model targets the device operation.
                if (MapInstallLocations == CoreInstallLocations.Unit)
                {
                    return DeviceOpKey;
                }
                if (MapInstallLocations == CoreInstallLocations.Computer)
                {
                    return ComputerOpKey;
                }
                return Dto != null ? Dto.Key : LanguagePack.Locale;
            }
        }

        #endregion Properties


        #region Events .............................................................................

        // .....................................................................

        /// <summary>
        /// Event for DisplayNameChanged updates
        /// </summary>
        public event EventHandler DisplayNameChanged;

        // .....................................................................

        #endregion Events


        #region Helpers ............................................................................

        // .....................................................................


        private String DeviceOpKey
        {
            // Language packs have no DTO and are keyed by their locale.
            get { return (Dto == null ? LanguagePack.Locale : Dto.Key); }
        }

        private String ComputerOpKey
        {
            // The prefix keeps the computer operation apart from the device operation of the same
            // DTO in the same queue. It needs a non-null Dto, so it does not apply to language
            // packs.
            get { return ("ComputerInstall" + Dto.Key); }
        }

        private static TimeSpan CalculateTimeEstimate(double sizeKB, double rate)
        {
            // A zero size or zero rate yields TimeSpan.MaxValue, meaning the time is unknown.
            // EstimatedCompletionTime tests for that value before adding.
            if (rate == 0 || sizeKB == 0)
            {
                return TimeSpan.MaxValue;
            }

            // The rate is taken as kilobytes per second. For example, 2,048,000 KB at 1024 KB/s
            // gives 2000 s, which is 33 min 20 s.
            var totalSeconds = sizeKB / rate;
            return TimeSpan.FromSeconds(totalSeconds);
        }

        private static double GetBandwidth()
        {
            using (new GLogScope(GLogLevel.Debug))
            {
                double bandwidth;
                try
                {
                    bandwidth = CoreService.Instance.GetLastKnownBandwidth();
                }
                catch (Exception exception)
                {
                    GLog.Warning("Failed to get last known bandwidth");
                    GLog.Warning(exception);
                    // Returning zero on failure leaves the bandwidth uncached and starts no
                    // calculation, so the next read tries again.
                    return 0.0;
                }

                // GetBandwidth is only called from inside the s_bandwidthLock block of
                // DownloadBandwidth, so this flag is read and set under the lock. Only one
                // calculation is started across all models until BandwidthCalculated clears the
                // flag.
                if (bandwidth == 0 && !s_calculatingBandwidth)
                {
                    s_calculatingBandwidth = true;
                    CoreService.Instance.BeginCalculatingBandwidth();
                }

                return bandwidth;
            }
        }

        #endregion Helpers


        #region Member Variables ..................................................................

        // .....................................................................

        /// <summary>
        /// The OperationQueue object
        /// </summary>
        private readonly IOperationQueue m_opQueue;

        /// <summary>
        /// The UpdateRepository object
        /// </summary>
        private readonly IUpdateRepository m_updateRepo;

        /// <summary>
        /// The DeviceRepository object
        /// </summary>
        private readonly IDeviceRepository m_deviceRepo;

        /// <summary>
        /// The ModalService object
        /// </summary>
        private readonly IModalService m_modalService;

        /// <summary>
        /// The path that this update will be saved to
        /// </summary>
        private String m_installPath;

        /// <summary>
        /// The name to display for this update
        /// </summary>
        private String m_displayName;

        /// <summary>
        /// The version to display for this update
        /// </summary>
        private String m_version;

        /// <summary>
        /// Update DTO.
        /// </summary>
        private CoreUpdateDto m_dto;

        /// <summary>
        /// Wrapper around the core language pack state and langauge pack filename
        /// </summary>
        private LanguagePack m_languagePack;

        /// <summary>
        /// Map update install location, used for controlling local or computer maps
        /// </summary>
        private CoreInstallLocations m_installLocations;

        /// <summary>
        /// Part number of map update, used for controlling which tile is being downloaded
        /// </summary>
        private String m_mapPartNumberToInstall;

        /// <summary>
        /// Gets or sets IsViewAllChangesButtonVisible
        /// </summary>
        private bool m_isViewAllChangesButtonVisible;

        /// <summary>
        /// Device Op Progress object
        /// </summary>
        private IDeviceOpProgress m_deviceOpProgress;

        /// <summary>
        /// Estimated download size (in kilobytes)
        /// </summary>
        private Int64 m_downloadSize;

        /// <summary>
        /// Estimated install size (in kilobytes)
        /// </summary>
        private Int64 m_installSize;
        #endregion Member Variables
    }
}
