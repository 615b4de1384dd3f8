/*
 * Lets the user move device apps of one content type between an installed list and a downloaded
 * list, then writes the result to the device. Activation reads the device's installed state
 * through the core service, then asks the server for downloaded apps and their icons, each step
 * chaining into the next through one-shot event subscriptions. Adding, removing and dragging move
 * items between the lists under slot and free-space limits. Applying compares the lists with the
 * loaded device state, deletes files, installs new apps via the server, writes the new state and
 * starts a sync, whose completion reloads the screen while keeping pending choices.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Xml;

    using Dorleren.Cartography.MapUpdate.Client.Core;
    using Dorleren.Cartography.MapUpdate.Client.Core.Device;
    using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
    using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
    using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
    using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
    using Dorleren.Cartography.MapUpdate.Client.renu.DragDropFramework;
    using Dorleren.Cartography.MapUpdate.Client.renu.Models;
    using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
    using Dorleren.Cartography.MapUpdate.CoreLibrary;
    using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq;
    using Dorleren.Cartography.MapUpdate.Device.DataTypes;
    using Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq;
    using Dorleren.Cartography.MapUpdate.Device.IO;
    using Dorleren.Cartography.MapUpdate.GLib.IO;
    using Dorleren.Cartography.MapUpdate.GLib.Logging;
    using Dorleren.Cartography.MapUpdate.GLib.Testing;

    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Threading;
    // Client.Core has a DispatcherHelper of its own; this code keeps MVVM Light's.
    using DispatcherHelper = GalaSoft.MvvmLight.Threading.DispatcherHelper;

    #endregion

    /// <summary>
    ///     Provides logic and data for Apps Screen
    /// </summary>
    public class AppsViewModel : ScreenViewModel, IDropTarget
    {
        #region Private Members

        /// <summary>
        /// Held while InstalledApps is replaced, and while the four size getters and the change
        /// check read that list.
        /// </summary>
        private readonly object m_installedAppsLock = new object();
        /// <summary>
        /// Source of the current device, and of the detach, switch and property-change events this
        /// screen listens to while it is active.
        /// </summary>
        private readonly IDeviceRepository m_deviceRepo;
        /// <summary>
        /// Shows every modal this screen opens: connection required, the apply prompt, permissions,
        /// and the slot and space errors.
        /// </summary>
        private readonly IModalService m_modalService;
        /// <summary>
        /// Reads the device's free internal space, and checks for and deletes app files under its
        /// mount point.
        /// </summary>
        private readonly IDeviceIO m_deviceIO;

        /// <summary>
        /// Instance used for sync events, server retrievals and installs. The retrieval and install
        /// handlers detach themselves through CoreService.Instance instead.
        /// </summary>
        private readonly CoreService m_coreService;

        /// <summary>
        ///     Current Device
        /// </summary>
        private IClientDevice m_currentDevice;

        /// <summary>
        ///     Initial List of Preloaded Apps before making any changes
        /// </summary>
        private List<IqPreloadedApp> m_preloadedApps;

        /// <summary>
        ///     Initial List of Store Apps before making any changes
        /// </summary>
        private List<IqStoreApp> m_storeApps;

        /// <summary>
        ///     Initial List of Ordered Apps before making any changes
        /// </summary>
        private ReadOnlyCollection<Guid> m_currentOrderedAppIds;

        /// <summary>
        ///     New List of Store Apps after  making any changes
        /// </summary>
        private List<IqStoreApp> m_newStoreApps;

        /// <summary>
        ///     New List of Preloaded Apps after  making any changes
        /// </summary>
        private List<IqPreloadedApp> m_newPreloadedApps;

        /// <summary>
        ///     New List of Ordered Apps after  making any changes
        /// </summary>
        private List<Guid> m_newOrderedAppIds;

        /// <summary>
        ///     Store Apps Collection
        /// </summary>
        private ObservableList<AppItemModel> m_downloadedApps;

        /// <summary>
        ///     Installed Apps Collection
        /// </summary>
        private ObservableList<AppItemModel> m_installedApps;

        /// <summary>
        ///     InitialList of installed apps IDs
        /// </summary>
        private List<Guid> m_initialInstalledListIds;

        /// <summary>
        ///     Flag that indicates whether content is loading or not
        /// </summary>
        private bool m_isLoadingContent;

        /// <summary>
        ///     Apps Type Content
        /// </summary>
        private AppType m_appContentType;

        /// <summary>
        ///     Size of Apps Installed
        /// </summary>
        private long m_appSize;

        /// <summary>
        ///     Size of WatchFaces Installed
        /// </summary>
        private long m_watchFacesSize;

        /// <summary>
        ///     Size of DataFields Installed
        /// </summary>
        private long m_dataFieldsSize;

        /// <summary>
        ///     Size of Widgets Installed
        /// </summary>
        private long m_widgetsSize;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the type of Content (Apps, WatchFaces, etc..)
        /// </summary>
        public AppType AppContentType
        {
            get
            {
                return m_appContentType;
            }

            // Recomputes the four display texts on every set, even when the value is unchanged. A
            // type without a case keeps the texts of the previous one. The loaders filter by this
            // value, so it must hold the wanted type before the screen activates.
            set
            {
                m_appContentType = value;

                // Change all content dependant on Content.
                switch (m_appContentType)
                {
                    // Each case picks the localized header title, the lower-case title used inside
                    // messages, and the two section titles.
                    case AppType.WatchFace:
                        AppManageTitle = Properties.Resources.WatchFaces;
                        AppManageTitleLower = Properties.Resources.WatchFacesLower;
                        DownloadedText = Properties.Resources.DownloadedWatchFaces;
                        InstalledText = Properties.Resources.InstalledWatchFaces;
                        break;
                    case AppType.App:
                        AppManageTitle = Properties.Resources.Applications;
                        AppManageTitleLower = Properties.Resources.ApplicationsLower;
                        DownloadedText = Properties.Resources.DownloadedApps;
                        InstalledText = Properties.Resources.InstalledApps;
                        break;
                    case AppType.Widget:
                        AppManageTitle = Properties.Resources.Widgets;
                        AppManageTitleLower = Properties.Resources.WidgetsLower;
                        DownloadedText = Properties.Resources.DownloadedWidgets;
                        InstalledText = Properties.Resources.InstalledWidgets;
                        break;
                    case AppType.DataField:
                        AppManageTitle = Properties.Resources.DataFields;
                        AppManageTitleLower = Properties.Resources.DataFieldsLower;
                        DownloadedText = Properties.Resources.DownloadedDataFields;
                        InstalledText = Properties.Resources.InstalledDataFields;
                        break;
                }

                // Notifications go out only after all the texts are set, so a bound view reads a
                // consistent set.
                this.RaisePropertyChanged(() => AppContentType);
                this.RaisePropertyChanged(() => AppManageTitle);
                this.RaisePropertyChanged(() => DownloadedText);
                this.RaisePropertyChanged(() => InstalledText);
            }
        }

        /// <summary>
        ///     Gets or sets the Apps Manage Title for Header Widget Control
        /// </summary>
        public string AppManageTitle { get; set; }

        /// <summary>
        ///     Gets or sets the Apps Manage Title for Get More Apps Message.
        /// </summary>
        public string AppManageTitleLower { get; set; }
        /// <summary>
        ///     Gets or sets the Apps Manage Title for Downloaded Apps Section Title
        /// </summary>
        public string DownloadedText { get; set; }

        /// <summary>
        ///     Gets or sets the Apps Manage Title for Installed Apps Section Title
        /// </summary>
        public string InstalledText { get; set; }

        /// <summary>
        ///     Gets or sets the flag that indicates whether content is loading or not
        /// </summary>
        public bool IsLoadingContent
        {
            get
            {
                return m_isLoadingContent;
            }

            set
            {
                // Raises a notification only on a real change, so repeated sets do not refresh the
                // loading indicator again.
                if (m_isLoadingContent != value)
                {
                    m_isLoadingContent = value;
                    this.RaisePropertyChanged(() => IsLoadingContent);
                }
            }
        }

        /// <summary>
        ///     Flag indicating whether the application is applying changes or is syncing.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                // Combines both flags. Their setters announce only this property, so views must
                // bind to IsBusy rather than to either flag.
                return IsApplyingChanges || IsSyncing;
            }
        }

        /// <summary>
        ///     Flag indicating whether the application is applying changes.
        /// </summary>
        public bool IsApplyingChanges
        {
            get
            {
                return m_isApplyingChanges;
            }

            set
            {
                if (m_isApplyingChanges != value)
                {
                    m_isApplyingChanges = value;
                    // Only IsBusy is announced here. IsApplyingChanges raises no change event of
                    // its own.
                    this.RaisePropertyChanged(() => IsBusy);
                }
            }
        }

        /// <summary>
        /// True from the start of ApplyChanges until AppsInstallFinished. It is also cleared when
        /// the device detaches while disconnected.
        /// </summary>
        private bool m_isApplyingChanges;

        /// <summary>
        ///     Flag indicating whether a sync is being performed.
        /// </summary>
        public bool IsSyncing
        {
            get
            {
                return m_isSyncing;
            }

            set
            {
                if (m_isSyncing != value)
                {
                    m_isSyncing = value;
                    this.RaisePropertyChanged(() => IsBusy);
                }
            }
        }

        /// <summary>
        /// Set while a sync reports any state other than Finished, and cleared only when the sync
        /// completes.
        /// </summary>
        private bool m_isSyncing;

        /// <summary>
        ///     Download Apps Collection
        /// </summary>
        public ObservableList<AppItemModel> DownloadedApps
        {
            get
            {
                return m_downloadedApps;
            }

            // The setter is private. The loaders and a rolled-back drop swap the instance; every
            // other path changes the list in place.
            private set
            {
                bool changed = false;

                if (m_downloadedApps != value)
                {
                    m_downloadedApps = value;
                    changed = true;
                }

                // The sort runs even when the same instance is assigned again, so assigning also
                // re-sorts. The sort key is the negated Size.
                m_downloadedApps.Sort((x => -x.Size));

                if (changed)
                {
                    this.RaisePropertyChanged(() => DownloadedApps);
                }
            }
        }

        /// <summary>
        ///     Installed Apps Collection
        /// </summary>
        public ObservableList<AppItemModel> InstalledApps
        {
            get
            {
                return m_installedApps;
            }

            private set
            {
                // The lock makes replacing the list exclusive with the size getters and the change
                // check, which read it under the same lock.
                lock (m_installedAppsLock)
                {
                    bool changed = false;

                    if (m_installedApps != value)
                    {
                        m_installedApps = value;
                        changed = true;
                    }

                    if (changed)
                    {
                        this.RaisePropertyChanged(() => InstalledApps);
                    }
                }
            }
        }

        /// <summary>
        ///     Command for Back Button pressed
        /// </summary>
        public RelayCommand BackButtonPressedCommand { get; private set; }

        /// <summary>
        ///     Command for Apply Button pressed
        /// </summary>
        public RelayCommand ApplyButtonPressedCommand { get; private set; }

        /// <summary>
        ///     Command for Add Button pressed
        /// </summary>
        public RelayCommand<IList> AddAppCommand { get; private set; }

        /// <summary>
        ///     Command for Remove Button pressed
        /// </summary>
        public RelayCommand<IList> RemoveAppCommand { get; private set; }

        /// <summary>
        ///     Command for Shop now button on no installed apps list
        /// </summary>
        public RelayCommand ShopwNowCommand { get; private set; }

        /// <summary>
        ///     Dissable apply based on changes
        /// </summary>
        public bool DissableApply
        {
            get
            {
                // Apply stays disabled whenever CheckInstalledAppsChanges finds no difference.
                // That includes a disconnected device and lists that have not loaded yet.
                return !CheckInstalledAppsChanges();
            }
        }

        /// <summary>
        ///     List of integers to draw the number of Installed apps
        /// </summary>
        public ObservableList<bool> NumberOfInstalledAppsList { get; set; }

        /// <summary>
        ///     App counter on installed apps
        /// </summary>
        public string AppCounter
        {
            get
            {
                // Formats slots in use against the device limit, for example 7 and 16 for seven
                // used of sixteen. It reads m_currentDevice, so a device must be loaded.
                return string.Format(Properties.Resources.AppCounterMessage, NumberOfInstalledApps, m_currentDevice.MaxIqApps);
            }
        }

        /// <summary>
        ///     Total size of non preloaded installed if type is Apps. If not returns size of apps stored in installed state.
        /// </summary>
        public long ApplicationsSize
        {
            // For the managed content type the total is live: the sizes of the non-preloaded items
            // now in InstalledApps, so it follows adds and removes. For other types the getter
            // returns the value stored by the setter, which is summed from the device's store
            // apps. Example: managing apps with installed store apps of 300 and 200 bytes plus one
            // preloaded app gives 500.
            get
            {
                lock (m_installedAppsLock)
                {
                    if (AppContentType == AppType.App)
                    {
                        if (InstalledApps != null)
                        {
                            return InstalledApps.Where(p => p.IsPreloaded == false).Sum(p => p.Size);
                        }
                    }
                }

                return m_appSize;
            }

            // Stores the value used when apps are not the managed type, then announces the raw and
            // friendly figures and the free space that depends on it.
            set
            {
                m_appSize = value;
                this.RaisePropertyChanged(() => ApplicationsSize);
                this.RaisePropertyChanged(() => FriendlyApplicationsSize);
                this.RaisePropertyChanged(() => FriendlyFreeSpace);
            }
        }

        /// <summary>
        ///     Total size of non preloaded installed if type is DataFields. If not returns size of Datafields stored in installed state.
        /// </summary>
        public long DataFieldsSize
        {
            // Works like ApplicationsSize: a live sum of non-preloaded installed items when data
            // fields are managed, otherwise the stored per-type total.
            get
            {
                lock (m_installedAppsLock)
                {
                    if (AppContentType == AppType.DataField)
                    {
                        if (InstalledApps != null)
                        {
                            return InstalledApps.Where(p => p.IsPreloaded == false).Sum(p => p.Size);
                        }
                    }
                }

                return m_dataFieldsSize;
            }

            set
            {
                m_dataFieldsSize = value;
                this.RaisePropertyChanged(() => DataFieldsSize);
                this.RaisePropertyChanged(() => FriendlyDataFieldsSize);
                this.RaisePropertyChanged(() => FriendlyFreeSpace);
            }
        }

        /// <summary>
        ///     Total size of non preloaded installed if type is WatchFaces. If not returns size of WatchFaces stored in installed state.
        /// </summary>
        public long WatchFacesSize
        {
            // Live installed sum when watch faces are managed, otherwise the stored total summed
            // from the device's store watch faces.
            get
            {
                lock (m_installedAppsLock)
                {
                    if (AppContentType == AppType.WatchFace)
                    {
                        if (InstalledApps != null)
                        {
                            return InstalledApps.Where(p => p.IsPreloaded == false).Sum(p => p.Size);
                        }
                    }
                }

                return m_watchFacesSize;
            }

            set
            {
                m_watchFacesSize = value;
                this.RaisePropertyChanged(() => WatchFacesSize);
                this.RaisePropertyChanged(() => FriendlyWatchFacesSize);
                this.RaisePropertyChanged(() => FriendlyFreeSpace);
            }
        }

        /// <summary>
        ///     Total size of non preloaded installed if type is Widgets. If not returns size of Widgets stored in installed state.
        /// </summary>
        public long WidgetsSize
        {
            // Live installed sum when widgets are managed, otherwise the stored total summed from
            // the device's store widgets.
            get
            {
                lock (m_installedAppsLock)
                {
                    if (AppContentType == AppType.Widget)
                    {
                        if (InstalledApps != null)
                        {
                            return InstalledApps.Where(p => p.IsPreloaded == false).Sum(p => p.Size);
                        }
                    }
                }

                return m_widgetsSize;
            }

            set
            {
                m_widgetsSize = value;
                this.RaisePropertyChanged(() => WidgetsSize);
                this.RaisePropertyChanged(() => FriendlyWidgetsSize);
                this.RaisePropertyChanged(() => FriendlyFreeSpace);
            }
        }

        /// <summary>
        /// Total size formatted for Applications
        /// </summary>
        public string FriendlyApplicationsSize
        {
            // The value comes from the size getter, so it is live for the managed type and stored
            // for the others.
            get { return AppItemModel.BytesToFriendlySize(ApplicationsSize); }
        }

        /// <summary>
        /// Total size formatted for Data Fields
        /// </summary>
        public string FriendlyDataFieldsSize
        {
            get { return AppItemModel.BytesToFriendlySize(DataFieldsSize); }
        }

        /// <summary>
        /// Total size formatted for Watch Faces
        /// </summary>
        public string FriendlyWatchFacesSize
        {
            get { return AppItemModel.BytesToFriendlySize(WatchFacesSize); }
        }

        /// <summary>
        /// Total size formatted for Widgets
        /// </summary>
        public string FriendlyWidgetsSize
        {
            get { return AppItemModel.BytesToFriendlySize(WidgetsSize); }
        }

        /// <summary>
        /// Total Device capacity : Free Space + Store Size
        /// </summary>
        public long DeviceCapacity
        {
            // Adds the file sizes of every store app first loaded from the device, of all types,
            // to its free internal space, and caps the result at the device's app byte limit. If
            // free space can't be read, it falls back to that limit. Example: 2,000,000 free plus
            // 1,000,000 of store apps with a 5,000,000 limit gives 3,000,000. With a 2,500,000
            // limit it gives 2,500,000.
            get
            {
                var totalStoreSizeAllDevice = m_storeApps.Sum(iqStoreApp => iqStoreApp.FileSize);

                // get free internal space
                try
                {
                    var freeSpace = m_deviceIO.FreeInternalSpace(m_currentDevice.MountPoint);

                    // because we might have different types of apps sharing the capacity of the device
                    // we must return a value bigger or equal to what the user manage, so we need to add 
                    // store total size to free space
                    return Math.Min(freeSpace + totalStoreSizeAllDevice, m_currentDevice.MaxIqAppsBytes);
                }
                catch (Exception e)
                {
                    // The failure is logged rather than thrown, so a binding that reads capacity
                    // still gets the limit as its value.
                    GLog.Warning("Failed to retrieve free space for device: {0}", m_currentDevice.UnitID);
                    GLog.Warning(e.ToString());
                }

                return m_currentDevice.MaxIqAppsBytes;
            }
        }

        /// <summary>
        /// Total size of device formatted
        /// </summary>
        public string FriendlyDeviceCapacity
        {
            get { return AppItemModel.BytesToFriendlySize(DeviceCapacity); }
        }

        /// <summary>
        /// Get free space
        /// </summary>
        public long FreeSpace
        {
            get
            {
                // Capacity minus the four type totals. It goes negative once planned installs
                // exceed capacity, and Drop relies on that sign. Example: capacity 3,000,000 with
                // 1,200,000 of apps and 500,000 of watch faces leaves 1,300,000.
                return DeviceCapacity - ApplicationsSize - WidgetsSize - DataFieldsSize - WatchFacesSize;
            }
        }

        /// <summary>
        /// Free space formatted
        /// </summary>
        public string FriendlyFreeSpace
        {
            get { return AppItemModel.BytesToFriendlySize(FreeSpace); }
        }

        /// <summary>
        /// Get More Apps Message
        /// </summary>
        public string GetMoreAppsMessage
        {
            // Built from the lower-case title and the device's friendly name, so it needs both a
            // content type and a current device.
            get { return string.Format(Properties.Resources.GetMoreApps, AppManageTitleLower, m_currentDevice.FriendlyName); }
        }

        /// <summary>
        /// No apps installed for this content type
        /// </summary>
        public string NoAppsInstalled
        {
            get { return string.Format(Properties.Resources.NoAppsInstalled, AppManageTitleLower); }
        }

        /// <summary>
        /// Number of installed on device from initial list of downloaded apps.
        /// </summary>
        private int NumberOfInstalledApps
        {
            // Counts the slots the device would use: store apps of the other three types as first
            // loaded from the device, plus the non-preloaded items now in InstalledApps for the
            // managed type. Returns 0 before the first load and for a content type without a case.
            // Example: managing watch faces with 2 apps, 1 widget and no data fields loaded, and 4
            // store watch faces now installed, gives 2 + 0 + 1 + 4 = 7.
            get
            {
                if (m_storeApps == null)
                {
                    return 0;
                }

                var numberOfWatchFaces = m_storeApps.Count(iqStoreApp => iqStoreApp.AppType == AppType.WatchFace);
                var numberOfDataFields = m_storeApps.Count(iqStoreApp => iqStoreApp.AppType == AppType.DataField);
                var numberOfWidgets = m_storeApps.Count(iqStoreApp => iqStoreApp.AppType == AppType.Widget);
                var numberOfApps = m_storeApps.Count(iqStoreApp => iqStoreApp.AppType == AppType.App);

                // Each case replaces the loaded count of the managed type with the live count.
                // Store apps of that type that the user moved to Downloaded therefore free their
                // slots at once.
                switch (AppContentType)
                {
                    case AppType.App:
                        return InstalledApps.Count(app => app.IsPreloaded == false) + numberOfWatchFaces + numberOfDataFields + numberOfWidgets;
                    case AppType.DataField:
                        return numberOfApps + InstalledApps.Count(app => app.IsPreloaded == false) + numberOfWatchFaces + numberOfWidgets;
                    case AppType.WatchFace:
                        return numberOfApps + numberOfDataFields + numberOfWidgets + InstalledApps.Count(app => app.IsPreloaded == false);
                    case AppType.Widget:
                        return numberOfApps + numberOfWatchFaces + numberOfDataFields + InstalledApps.Count(app => app.IsPreloaded == false);
                    default:
                        return 0;
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the AppsViewModel class.
        /// </summary>
        /// <param name="deviceRepo"> Object that holds the current device</param>
        /// <param name="modalService"> Object that holds the modal that should be shown </param>
        public AppsViewModel(IDeviceRepository deviceRepo, CoreService coreService, IDeviceIO io, IModalService modalService)
        {
            // Checks the four dependencies and wires each command to its handler. No device access
            // happens until OnActivate.
            using (var logScope = new GLogScope(GLogLevel.Debug))
            {
                GLog.Info("AppsManageViewModel loaded.");

                GAssert.ArgumentIsNotNull(() => coreService, "coreService");
                GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
                GAssert.ArgumentIsNotNull(() => io, "deviceIO");
                GAssert.ArgumentIsNotNull(() => modalService, "modalService");

                m_deviceRepo = deviceRepo;
                m_modalService = modalService;
                m_coreService = coreService;
                m_deviceIO = io;

                // AddApps and RemoveApps receive the view's selected items and cast each one to
                // AppItemModel.
                AddAppCommand = new RelayCommand<IList>(AddApps);
                RemoveAppCommand = new RelayCommand<IList>(RemoveApps);
                BackButtonPressedCommand = new RelayCommand(BackButtonPressed);
                ApplyButtonPressedCommand = new RelayCommand(ApplyChanges);
                ShopwNowCommand = new RelayCommand(OpenIqStore);
            }
        }

        /// <summary>
        ///     Method that is called when this screen is activated.
        /// </summary>
        protected override void OnActivate()
        {
            // Caches the device and starts loading. RefreshUpdates reads the device again and may
            // send the app back to the first screen.
            m_currentDevice = m_deviceRepo.CurrentDevice;
            RefreshUpdates();

            // These subscriptions start after the load has begun, and Cleanup removes these same
            // five handlers.
            m_deviceRepo.DeviceDetached += OnDeviceDetached;
            m_deviceRepo.CurrentDeviceSwitched += CurrentDeviceSwitched;
            m_deviceRepo.CurrentDevicePropertiesChanged += CurrentDevicePropertiesChanged;

            m_coreService.SyncStatusChanged += OnSyncStatusChanged;
            m_coreService.SyncComplete += OnSyncComplete;

            // The slot meter starts with one false entry per app slot, or empty when there is no
            // device. UpdateSpaceMeter overwrites entries in place, so the list needs at least
            // MaxIqApps entries.
            NumberOfInstalledAppsList = new ObservableList<bool>();

            for (int i = 0; m_currentDevice != null && i < m_currentDevice.MaxIqApps; i++)
            {
                NumberOfInstalledAppsList.Add(false);
            }
        }

        /// <summary>
        ///     Unsubscribes from device and sync events when the screen is unloaded.
        /// </summary>
        public override void Cleanup()
        {
            using (new GLogScope(GLogLevel.Debug))
            {
                // Only the long-lived subscriptions are removed here. The retrieval, icon and
                // install handlers detach themselves when they fire.
                m_deviceRepo.DeviceDetached -= OnDeviceDetached;
                m_deviceRepo.CurrentDeviceSwitched -= CurrentDeviceSwitched;
                m_deviceRepo.CurrentDevicePropertiesChanged -= CurrentDevicePropertiesChanged;

                m_coreService.SyncStatusChanged -= OnSyncStatusChanged;
                m_coreService.SyncComplete -= OnSyncComplete;

                base.Cleanup();

                GLog.Info("AppsManageViewModel unloaded.");
            }
        }

        #endregion

        #region First Screen Authentication

        /// <summary>
        /// Checks the cached device on any property change. Once it reports disconnected, the
        /// connection-required modal opens on the UI thread and the app returns to the first
        /// screen.
        /// </summary>
        private void CurrentDevicePropertiesChanged(object sender, KnownDeviceEventArgs e)
        {
            if (m_currentDevice.IsConnected == false)
            {
                // CheckBeginInvokeOnUI runs the call inline when already on the UI thread and
                // queues it otherwise, so a device event from another thread can still open the
                // modal.
                DispatcherHelper.CheckBeginInvokeOnUI(() => m_modalService.NavigateTo(new DeviceConnRequiredViewModel(m_modalService, m_deviceRepo)));
                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
            }
        }

        /// <summary>
        /// Checks the repository's current device rather than the cached one. It also clears the
        /// applying flag, which drops IsBusy unless a sync is running.
        /// </summary>
        private void OnDeviceDetached(object sender, KnownDeviceEventArgs e)
        {
            if (m_deviceRepo.CurrentDevice.IsConnected == false)
            {
                IsApplyingChanges = false;

                DispatcherHelper.CheckBeginInvokeOnUI(() => m_modalService.NavigateTo(new DeviceConnRequiredViewModel(m_modalService, m_deviceRepo)));
                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
            }
        }

        /// <summary>
        /// Any device switch leaves this screen, because all loaded lists belong to the previous
        /// device.
        /// </summary>
        private void CurrentDeviceSwitched(object sender, KnownDeviceEventArgs e)
        {
            ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
        }

        #endregion

        #region Content Refresh Methods

        /// <summary>
        ///     Method called to refresh the screen based on the current device.
        /// </summary>
        private void RefreshUpdates()
        {
            // Leaves for the first screen in three cases: no connected device, a device that needs
            // new authorization data or reauthentication, or a device exposing none of the four
            // app data types. Otherwise it resets the totals and lists and starts the load.
            m_currentDevice = m_deviceRepo.CurrentDevice;
            if (m_currentDevice == null || !m_currentDevice.IsConnected)
            {
                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
                return;
            }
            else if (m_currentDevice.NeedsNewOAuthData || m_currentDevice.NeedsReAuthentication)
            {
                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
                return;
            }

            // At least one of the four app data type keys must be present on the device for
            // anything to be managed.
            if (m_deviceRepo.CurrentDevice.DataTypes.Contains("IQWatchFaces") == false &&
                m_deviceRepo.CurrentDevice.DataTypes.Contains("IQWatchApps") == false &&
                m_deviceRepo.CurrentDevice.DataTypes.Contains("IQDataFields") == false &&
                m_deviceRepo.CurrentDevice.DataTypes.Contains("IQWidgets") == false)
            {
                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
                return;
            }

            // Resets the stored totals for the types that are not managed. The managed type's
            // total follows the emptied InstalledApps assigned next.
            ApplicationsSize = 0;
            DataFieldsSize = 0;
            WatchFacesSize = 0;
            WidgetsSize = 0;

            DownloadedApps = new ObservableList<AppItemModel>();
            InstalledApps = new ObservableList<AppItemModel>();
            IsLoadingContent = true;

            // GetInstalledApps queries the core service synchronously and ends by starting the
            // asynchronous server retrieval.
            GetInstalledApps();
        }

        /// <summary>
        /// Snapshots the user's pending choices before reloading: the apps queued to install, the
        /// apps queued to delete, and the store app ids present before the sync. The reload in
        /// GetInstalledApps and the server callback use them to put those apps back in the lists
        /// the user left them in.
        /// </summary>
        private void OnSyncComplete(long unitId)
        {
            // sync done
            GetAppsToInstallAndDelete(out m_appsToInstall, out m_appsToDelete);

            // This list acts only as a flag in GetInstalledApps. Together with m_appsToDelete, it
            // switches on placing store apps according to pending deletions.
            m_storeAppsBeforeSyncing = m_storeApps.Select(appItemModel => appItemModel.AppId).ToList();

            IsSyncing = false;

            // RefreshUpdates rebuilds both lists from the device, and that rebuild consumes the
            // snapshots taken above.
            RefreshUpdates();
        }

        private void OnSyncStatusChanged(long unitId, CoreSyncStatusDto syncStatus)
        {
            // Any state other than Finished marks a sync as running. Only OnSyncComplete clears
            // the flag.
            if (syncStatus.State != CoreSyncState.Finished)
            {
                IsSyncing = true;
            }
        }
        #endregion

        #region State of Check apps on device

        /// <summary>
        ///     This method makes an IO call to the device to determine the current apps that are installed
        ///     on the device.
        /// </summary>
        private void GetInstalledApps()
        {
            // Copies the device into a request DTO, flattening every data type out of its per-key
            // groups into one list.
            var deviceDto = new CoreDeviceDto(m_currentDevice);

            deviceDto.DataTypes = new List<CoreDeviceDataTypeDto>();

            foreach (DeviceDataType dataType in m_currentDevice.DataTypes.SelectMany(dataType => dataType.ToList()))
            {
                deviceDto.DataTypes.Add(new CoreDeviceDataTypeDto(dataType));
            }

            var request = new GetInstalledAppsRequest(deviceDto);
            AppsResponse appsResponse;

            // A thrown error or a null response sends the user back to the first screen and ends
            // loading.
            try
            {
                // Load up the installed apps for the device.
                appsResponse = CoreService.Instance.GetInstalledApps(request);
            }
            catch (Exception e)
            {
                GLog.Warning("Failed to retrieve installed apps space for device: {0} in Manage {1} Screen", m_currentDevice.UnitID, AppContentType.ToString());
                GLog.Warning(e.ToString());

                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
                IsLoadingContent = false;
                return;
            }

            if (appsResponse == null)
            {
                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
                IsLoadingContent = false;
                return;
            }

            // Both device lists hold every type, not just the managed one. NumberOfInstalledApps,
            // DeviceCapacity and ApplyChanges rely on the other types being present.
            m_preloadedApps = new List<IqPreloadedApp>();
            m_storeApps = new List<IqStoreApp>();

            InstalledApps = new ObservableList<AppItemModel>();
            DownloadedApps = new ObservableList<AppItemModel>();

            // Ids of managed-type apps in device order. CheckInstalledAppsChanges compares the
            // installed list against it position by position.
            m_initialInstalledListIds = new List<Guid>();

            // Walks the device's order, so both lists start in that order. An id that matches a
            // preloaded app is treated as preloaded even if a store app has the same id. An id
            // that matches neither is skipped.
            foreach (Guid id in appsResponse.OrderedAppIds)
            {
                var preload = appsResponse.PreloadedApps.FirstOrDefault(x => x.AppId == id);
                var store = appsResponse.StoreApps.FirstOrDefault(x => x.AppId == id);

                if (preload != null)
                {
                    m_preloadedApps.Add(preload);

                    // Only managed-type preloads are shown, and disabled ones start in the
                    // downloaded list.
                    if (preload.AppType == AppContentType)
                    {
                        // The id is recorded whether the preload lands in the installed list or
                        // the downloaded list.
                        m_initialInstalledListIds.Add(preload.AppId);
                        var iqPreload = new AppItemModel(preload.AppType, IqUtils.GetDataTypeName(preload), preload.AppId, preload.Name, preload.IsDisabled, preload.IsPreloaded);
                        if (preload.IsDisabled)
                        {
                            DownloadedApps.Add(iqPreload);
                        }
                        else
                        {
                            InstalledApps.Add(iqPreload);
                        }
                    }
                }
                else if (store != null)
                {
                    // The model gets a fixed author string plus the device file name, version and
                    // size. The server callback later overwrites the author.
                    var iqStore = new AppItemModel(store.AppType, IqUtils.GetDataTypeName(store), store.AppId, store.Name, "Dorleren", store.FileName, (uint)store.Version, store.FileSize);
                    // Store apps of every type are kept here for the size and slot totals.
                    m_storeApps.Add(store);

                    if (store.AppType == AppContentType)
                    {
                        m_initialInstalledListIds.Add(store.AppId);
                        // Both snapshots are set only after a sync. In that case store apps the
                        // user had queued for deletion go back to the downloaded list. On a normal
                        // load every managed store app starts as installed.
                        if (m_appsToDelete != null && m_storeAppsBeforeSyncing != null)
                        {
                            var result = m_appsToDelete.Any(appItemModel => store.AppId == appItemModel.AppId);
                            if (result == false)
                            {
                                InstalledApps.Add(iqStore);
                            }
                            else
                            {
                                DownloadedApps.Add(iqStore);
                            }
                        }
                        else
                        {
                            InstalledApps.Add(iqStore);
                        }
                    }
                }
            }

            // Keeps the device's original order. ApplyChanges builds its new order without it.
            m_currentOrderedAppIds = appsResponse.OrderedAppIds;

            // The snapshots are single-use, so clearing them makes the next load a fresh one.
            // m_appsToInstall stays set until the server callback.
            m_storeAppsBeforeSyncing = null;
            m_appsToDelete = null;

            this.RaisePropertyChanged(() => InstalledApps);
            this.RaisePropertyChanged(() => DownloadedApps);

            // get downloaded apps from server
            m_coreService.DownloadedAppsRetrievalFinished += OnDownloadedAppsRetrievalFinished;
            // The handler subscribed above runs when the server list for this device and content
            // type arrives.
            m_coreService.BeginRetrievingDownloadedAppsFromServer(m_currentDevice.UnitID, AppContentType);
        }

        /// <summary>
        ///     Method called when the downloaded Apps from the server have been retrieved
        /// </summary>
        /// <param name="unitId">Device Unit ID</param>
        /// <param name="result">Result List of Apps from server</param>
        /// <param name="error">Any error that might have occurred</param>
        private void OnDownloadedAppsRetrievalFinished(long unitId, List<AppItem> result, CoreException error)
        {
            // Detaches first, so the handler runs once per request.
            CoreService.Instance.DownloadedAppsRetrievalFinished -= OnDownloadedAppsRetrievalFinished;
            if (error != null)
            {
                GLog.Warning("Failed to retrieve downloaded apps for device: {0}", unitId);
                GLog.Warning(error);

                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
                IsLoadingContent = false;
                return;
            }

            // A device that disconnected during the request ends loading without touching the
            // lists.
            if (m_currentDevice.IsConnected == false)
            {
                IsLoadingContent = false;
                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
                return;
            }

            // The stored totals are rebuilt from m_storeApps further down.
            ApplicationsSize = 0;

            DataFieldsSize = 0;

            WatchFacesSize = 0;

            WidgetsSize = 0;

            // The comparison negates CompareTo, so the server list is sorted largest first and new
            // downloaded entries are appended in that order.
            result.Sort((p1, p2) => -p1.Size.CompareTo(p2.Size));

            foreach (AppItem appItem in result)
            {
                if (appItem.Type == AppContentType)
                {
                    var found = false;
                    // Spaces are stripped from the server's name, which is used only when a new
                    // entry is created below.
                    appItem.Name = appItem.Name.Replace(" ", string.Empty);

                    // Matches by comparing the server id string with Guid.ToString(), which gives
                    // lower-case hyphenated digits, so only ids sent in that form match. Matched
                    // entries gain an author and permissions instead of a duplicate entry.
                    foreach (AppItemModel installedApp in InstalledApps.Where(installedApp => appItem.AppId == installedApp.AppId.ToString()))
                    {
                        installedApp.AppId = new Guid(appItem.AppId);
                        installedApp.Author = appItem.DeveloperName;
                        installedApp.Permissions = appItem.Permissions;
                        found = true;
                    }

                    foreach (AppItemModel preloadedApp in DownloadedApps.Where(preloadedApp => preloadedApp.AppId.ToString() == appItem.AppId))
                    {
                        preloadedApp.AppId = new Guid(appItem.AppId);
                        preloadedApp.Author = appItem.DeveloperName;
                        preloadedApp.Permissions = appItem.Permissions;
                        found = true;
                    }

                    // A server app found in neither list is downloaded but not on the device. It
                    // gets a model with an empty file name.
                    if (!found)
                    {
                        var downloadedApp = new AppItemModel(appItem.Type, IqUtils.GetDataTypeName(appItem.Type), new Guid(appItem.AppId), appItem.Name, appItem.DeveloperName, string.Empty, appItem.LatestInternalVersionNumber, appItem.Size);
                        downloadedApp.Permissions = appItem.Permissions;

                        // After a sync, apps the user had queued for install go straight back to
                        // the installed list.
                        if (m_appsToInstall != null)
                        {
                            var result2 = m_appsToInstall.Any(appItemModel => downloadedApp.AppId == appItemModel.AppId);
                            if (result2)
                            {
                                InstalledApps.Add(downloadedApp);
                            }
                            else
                            {
                                DownloadedApps.Add(downloadedApp);
                            }
                        }
                        else
                        {
                            DownloadedApps.Add(downloadedApp);
                        }
                    }
                }
            }

            // Clearing it finishes using the post-sync snapshot.
            m_appsToInstall = null;

            // get sizes 
            foreach (IqStoreApp iqStoreApp in m_storeApps)
            {
                // Each += reads the getter first. For the managed type the getter returns the live
                // installed sum and never reads the stored value back, so these totals matter only
                // for the other three types.
                switch (iqStoreApp.AppType)
                {
                    case AppType.WatchFace:
                        WatchFacesSize += iqStoreApp.FileSize;
                        break;
                    case AppType.App:
                        ApplicationsSize += iqStoreApp.FileSize;
                        break;
                    case AppType.Widget:
                        WidgetsSize += iqStoreApp.FileSize;
                        break;
                    case AppType.DataField:
                        DataFieldsSize += iqStoreApp.FileSize;
                        break;
                }
            }

            // Refreshes the slot meter and every size figure now that the totals and lists are
            // final.
            UpdateSpaceMeter();

            // Icons are requested only for server apps of the managed type. If there are none,
            // loading ends here.
            var appIds = result.Where(app => app.Type == AppContentType).Select(appItem => appItem.AppId).ToList();
            if (appIds.Count == 0)
            {
                IsLoadingContent = false;
                return;
            }

            m_coreService.AppsIconsRetrievalFinished += AppIconsRetrievalFinished;
            m_coreService.BeginRetrievingAppsIconsFromServer(appIds);
        }

        /// <summary>
        ///     Method invoked when the download is completed
        /// </summary>
        /// <param name="appIds">List of AppIds for which we search icons</param>
        /// <param name="result">Icons List</param>
        /// <param name="error">Error</param>
        private void AppIconsRetrievalFinished(List<string> appIds, List<AppIcon> result, CoreException error)
        {
            // Detaches before handling, so each icon request is handled once.
            CoreService.Instance.AppsIconsRetrievalFinished -= AppIconsRetrievalFinished;
            if (error != null)
            {
                GLog.Warning("Failed to retrieve apps icons.");
                GLog.Warning(error);
                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
                IsLoadingContent = false;
                return;
            }

            // Compares each entry with every icon by id string. If several icons share an id, the
            // last one wins.
            foreach (AppItemModel installedApp in InstalledApps)
            {
                foreach (var appIcon in result)
                {
                    var id = installedApp.AppId;
                    if (id.ToString() == appIcon.AppId)
                    {
                        installedApp.ImagePath = appIcon.IconUrl;
                    }
                }
            }

            foreach (AppItemModel downloadedApps in DownloadedApps)
            {
                foreach (var appIcon in result)
                {
                    if (downloadedApps.AppId.ToString() == appIcon.AppId)
                    {
                        downloadedApps.ImagePath = appIcon.IconUrl;
                    }
                }
            }

            // Raised on the same instances, so views rebind to the new image paths.
            this.RaisePropertyChanged(() => InstalledApps);
            this.RaisePropertyChanged(() => DownloadedApps);

            IsLoadingContent = false;
        }
        #endregion

        #region Apply Changes

        /// <summary>
        ///     Check if old and new list changed
        /// </summary>
        /// <returns>Boolean true/false</returns>
        private bool CheckInstalledAppsChanges()
        {
            // Reports no change while disconnected, or before the lists and initial ids exist,
            // which also keeps Apply disabled.
            if (m_currentDevice.IsConnected == false)
            {
                return false;
            }

            var changes = false;

            if (InstalledApps == null || m_initialInstalledListIds == null)
            {
                return false;
            }

            lock (m_installedAppsLock)
            {
                // A different length means a change. Otherwise each installed item must sit at the
                // same position as in the initial list. Example: initial [A, B] with installed [B,
                // A] counts as changed, so a pure reorder enables Apply.
                if (m_installedApps.Count != m_initialInstalledListIds.Count)
                {
                    changes = true;
                }
                else
                {
                    int i = 0;
                    foreach (AppItemModel appItemModel in m_installedApps)
                    {
                        if (!appItemModel.AppId.Equals(m_initialInstalledListIds[i]))
                        {
                            changes = true;
                        }

                        i++;
                    }
                }
            }

            return changes;
        }

        /// <summary>
        ///     Method that is called when there's an attempt to navigate back, which triggers a switch
        ///     back to the main screen.
        /// </summary>
        private void BackButtonPressed()
        {
            // Check first if we have changes made
            var changes = CheckInstalledAppsChanges();

            // If we have changes, show the modal.
            if (changes)
            {
                // Pending changes go through the three-way modal. Choosing Apply runs the full
                // apply path, which itself ends on the first screen.
                var vm = new ApplyChangesViewModel(m_modalService);
                m_modalService.NavigateTo<ApplyChangesOptions>(vm, result =>
                {
                    switch (result)
                    {
                        case ApplyChangesOptions.Apply:
                        {
                            // Apply Changes.
                            ApplyChanges();
                            break;
                        }

                        case ApplyChangesOptions.DontApply:
                        {
                            // Navigate back to the main.
                            ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
                            break;
                        }

                        case ApplyChangesOptions.Cancel:
                        {
                            break;
                        }
                    }
                });
            }
            else
            {
                ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
            }
        }

        /// <summary>
        /// Post-sync snapshot of non-preloaded apps the user had moved to installed that were not
        /// on the device. OnDownloadedAppsRetrievalFinished consumes it.
        /// </summary>
        private List<AppItemModel> m_appsToInstall;
        /// <summary>
        /// Post-sync snapshot of store apps the user had moved to downloaded. GetInstalledApps
        /// consumes it.
        /// </summary>
        private List<AppItemModel> m_appsToDelete;
        /// <summary>
        /// Store app ids as they stood when the sync ended. GetInstalledApps only tests it for
        /// null.
        /// </summary>
        private List<Guid> m_storeAppsBeforeSyncing;

        /// <summary>
        /// Compares the current lists with the device's store apps. Install holds non-preloaded
        /// installed items absent from m_storeApps. Delete holds non-preloaded downloaded items
        /// present in m_storeApps. Preloads are handled elsewhere, by enabling and disabling them.
        /// Example: store {S1, S2}, installed {S1, N1} and downloaded {S2, N2} give install {N1}
        /// and delete {S2}.
        /// </summary>
        private void GetAppsToInstallAndDelete(out List<AppItemModel> appsToInstall, out List<AppItemModel> appsToDelete)
        {
            appsToDelete = new List<AppItemModel>();
            appsToInstall = new List<AppItemModel>();

            foreach (AppItemModel installedApp in InstalledApps.Where(installedApp => installedApp.IsPreloaded == false))
            {
                var result = m_storeApps.Any(iqStoreApp => installedApp.AppId == iqStoreApp.AppId);
                if (result == false)
                {
                    appsToInstall.Add(installedApp);
                }
            }

            foreach (IqStoreApp store in m_storeApps)
            {
                foreach (AppItemModel downloadedApp in DownloadedApps.Where(downloadedApp => downloadedApp.IsPreloaded == false))
                {
                    if (downloadedApp.AppId == store.AppId)
                    {
                        appsToDelete.Add(downloadedApp);
                        // Stops at the first match, so each store app adds at most one deletion.
                        break;
                    }
                }
            }
        }

        /// <summary>
        ///     Method invoked when an attempt to apply the changes was made. This involves sending
        ///     a request to the device to update the apps xml file based on the new data.
        /// </summary>
        private void ApplyChanges()
        {
            // Builds the new device state from the loaded one: store apps minus deletions,
            // preloads with a changed enable state, and an ordered id list. It then deletes files,
            // installs new apps, and hands off to AppsInstallFinished.
            IsApplyingChanges = true;

            // These three lists are fields because OnInstallAppsFinished trims them and
            // AppsInstallFinished sends them.
            m_newStoreApps = new List<IqStoreApp>();
            m_newPreloadedApps = new List<IqPreloadedApp>();
            m_newOrderedAppIds = new List<Guid>();

            foreach (IqStoreApp iqStoreApp in m_storeApps)
            {
                m_newStoreApps.Add(iqStoreApp);
            }

            List<AppItemModel> appsToInstall;
            List<AppItemModel> appsToDelete;
            GetAppsToInstallAndDelete(out appsToInstall, out appsToDelete);

            foreach (AppItemModel appToDelete in appsToDelete)
            {
                // Store apps of other types, and store apps not queued for deletion, are kept.
                m_newStoreApps.RemoveAll(app => app.AppId == appToDelete.AppId);
            }

            List<IqPreloadedApp> appPreloadsToModify = new List<IqPreloadedApp>();

            // A managed preload found among installed items becomes enabled. Otherwise, if it is
            // found among downloaded items, it becomes disabled. Preloads of other types match
            // neither list and stay as loaded.
            foreach (IqPreloadedApp iqPreloadedApp in m_preloadedApps)
            {
                var found = false;
                foreach (AppItemModel installedPreloadedApp in InstalledApps.Where(installedApp => installedApp.IsPreloaded))
                {
                    if (installedPreloadedApp.AppId == iqPreloadedApp.AppId)
                    {
                        appPreloadsToModify.Add(iqPreloadedApp.ToEnabled());
                        found = true;
                    }
                }

                if (!found)
                {
                    foreach (AppItemModel downloadedApp in DownloadedApps.Where(downloadedApp => downloadedApp.IsPreloaded))
                    {
                        if (downloadedApp.AppId == iqPreloadedApp.AppId)
                        {
                            appPreloadsToModify.Add(iqPreloadedApp.ToDisabled());
                        }
                    }
                }
            }

            // Modified preloads are removed and appended again, so they end up after the unchanged
            // preloads in the new list.
            foreach (var iqPreloadedApp in m_preloadedApps)
            {
                m_newPreloadedApps.Add(iqPreloadedApp);
            }

            foreach (IqPreloadedApp iqPreloadedApp in appPreloadsToModify)
            {
                m_newPreloadedApps.RemoveAll(app => app.AppId == iqPreloadedApp.AppId);
            }

            foreach (var iqPreloadedApp in appPreloadsToModify)
            {
                m_newPreloadedApps.Add(iqPreloadedApp);
            }

            // The new order is all preloads followed by all store apps. Newly installed apps are
            // not in it.
            foreach (IqPreloadedApp iqPreloadedApp in m_newPreloadedApps)
            {
                m_newOrderedAppIds.Add(iqPreloadedApp.AppId);
            }

            foreach (IqStoreApp iqStoreApp in m_newStoreApps)
            {
                m_newOrderedAppIds.Add(iqStoreApp.AppId);
            }

            // Installed items keep the order the user gave them, within the positions they take.
            var installedOrder = InstalledApps.Select(app => app.AppId).Where(id => m_newOrderedAppIds.Contains(id)).ToList();
            // Each position that holds an installed id takes the next id from the user's installed
            // order, so positions of ids that are not installed stay fixed. Example: new order
            // [P1, S1, S2] with S1 of another type and installed [S2, P1] gives installedOrder
            // [S2, P1] and the result [S2, S1, P1].
            var installedSlot = 0;
            for (int i = 0; i < m_newOrderedAppIds.Count; i++)
            {
                if (installedOrder.Contains(m_newOrderedAppIds[i]))
                {
                    m_newOrderedAppIds[i] = installedOrder[installedSlot++];
                }
            }

            // Deletions happen directly on the device, before any install request is sent.
            if (appsToDelete.Count > 0)
            {
                IsApplyingChanges = true;

                foreach (AppItemModel appToDelete in appsToDelete)
                {
                    // The path comes from the first device data type entry under the app's data
                    // type key: its folder, its base and the app's file name, with the data type's
                    // extension replacing the file's own.
                    var dataType = m_currentDevice.DataTypes[appToDelete.DataType].FirstOrDefault();
                    if (dataType != null)
                    {
                        var deviceFileName = GPath.SafeCombine(dataType.FilePath, dataType.FileBase, appToDelete.FileName);
                        deviceFileName = Path.ChangeExtension(deviceFileName, dataType.FileExtension);

                        // A missing file is skipped rather than treated as an error.
                        if (m_deviceIO.FileExistsInternal(m_currentDevice.MountPoint, deviceFileName))
                        {
                            m_deviceIO.DeleteFileInternal(m_currentDevice.MountPoint, deviceFileName);
                        }
                    }
                }
            }

            if (appsToInstall.Count > 0)
            {
                // Apps with no permissions go straight into the request. Apps with permissions
                // wait for the permissions modal.
                var appItemRequests = appsToInstall.Where(appItemModel => appItemModel.Permissions == null || appItemModel.Permissions.Count == 0).Select
                    (appItemModel => new AppItemRequest() { appId = appItemModel.AppId.ToString(), internalVersionNumber = appItemModel.Version }).ToList();

                List<AppItemModel> appsWithPermissions = appsToInstall.Where(appItemModel => appItemModel.Permissions != null && appItemModel.Permissions.Count > 0).ToList();

                if (appsWithPermissions.Count > 0)
                {
                    var permissoinsViewModel = new PermissionsViewModel(m_modalService, appsWithPermissions);

                    // The callback adds the apps the modal returns. If that leaves nothing to
                    // install, it skips the server and writes the state directly, and no sync
                    // starts.
                    m_modalService.NavigateTo<List<AppItemModel>>(permissoinsViewModel, result =>
                        {
                            appItemRequests.AddRange(result.Select(appItemModel => new AppItemRequest() { appId = appItemModel.AppId.ToString(), internalVersionNumber = appItemModel.Version }));

                            if (appItemRequests.Count > 0)
                            {
                                var installAppsRequest = new InstallAppsRequest()
                                {
                                    unitId = m_currentDevice.UnitID.ToString(),
                                    apps = appItemRequests.ToArray()
                                };

                                m_coreService.InstallAppsFinished += OnInstallAppsFinished;
                                m_coreService.BeginInstallApps(installAppsRequest);
                            }
                            else
                            {
                                AppsInstallFinished();
                            }
                        });
                }
                else
                {
                    // Send new store apps to the sync endpoint.
                    var installAppsRequest = new InstallAppsRequest()
                    {
                        unitId = m_currentDevice.UnitID.ToString(),
                        apps = appItemRequests.ToArray(),
                    };

                    // The handler subscribed here drops failed installs, writes the state and
                    // starts a sync.
                    m_coreService.InstallAppsFinished += OnInstallAppsFinished;
                    m_coreService.BeginInstallApps(installAppsRequest);
                }
            }
            else
            {
                // With nothing to install, the new state is written at once and no sync starts.
                AppsInstallFinished();
            }
        }

        private void OnInstallAppsFinished(InstallAppsRequest request, List<InstallAppsResponse> result, CoreException error)
        {
            // Detaches first, so each install request completes once.
            CoreService.Instance.InstallAppsFinished -= OnInstallAppsFinished;

            // Remove apps from state file sent to the server that can't be installed.
            foreach (InstallAppsResponse singleRequest in result)
            {
                // Any status other than 200 counts as a failure. A failed app that has an entry in
                // the new store list loses that entry and its place in the order.
                if (singleRequest.Status != 200)
                {
                    IqStoreApp appToRemove = m_newStoreApps.FirstOrDefault(app => app.AppId.ToString().Equals(singleRequest.AppId));
                    if (appToRemove != null)
                    {
                        m_newStoreApps.Remove(appToRemove);
                        m_newOrderedAppIds.RemoveAll(id => id == appToRemove.AppId);
                    }
                }
            }

            // The state is written and the sync started before the error is checked, and the error
            // is only logged. A failed install request therefore still leads to a write and a
            // sync.
            AppsInstallFinished();

            // start a sync
            m_coreService.StartSync(m_currentDevice.UnitID, true, false);

            if (error != null)
            {
                GLog.Warning("Failed install apps");
                GLog.Warning(error);
            }
        }

        /// <summary>
        ///     Method that is called when the apps have finished installing on
        ///     the device.
        /// </summary>
        public void AppsInstallFinished()
        {
            //Reload the installed apps.
            var deviceDto = new CoreDeviceDto(m_currentDevice);

            // The request carries the three lists built in ApplyChanges, so ApplyChanges must run
            // first.
            deviceDto.DataTypes = new List<CoreDeviceDataTypeDto>();

            foreach (DeviceDataType dataType in m_currentDevice.DataTypes.SelectMany(dataType => dataType.ToList()))
            {
                deviceDto.DataTypes.Add(new CoreDeviceDataTypeDto(dataType));
            }

            var request = new UpdateInstalledAppsRequest(deviceDto, m_newStoreApps, m_newPreloadedApps, m_newOrderedAppIds);

            // Call this method in the background thread 
            var task = new Task(() =>
            {
                CoreService.Instance.UpdateInstalledApps(request);
            });
            // Start followed by Wait runs the update on a pool thread but blocks this caller until
            // it returns. An exception from the update surfaces here wrapped in an
            // AggregateException.
            task.Start();
            task.Wait();

            // Reached only when the update returns without throwing. The apply state is then
            // re-evaluated and the screen closes.
            IsApplyingChanges = false;
            this.RaisePropertyChanged(() => DissableApply);
            ChangeScreenMessage.Send(ScreenType.FirstScreen, null);
        }

        /// <summary>
        ///     Method invoked when the Apps Xml file needs to be updated.
        /// </summary>
        /// <param name="iqCollection">Collection of Installed Apps</param>
        public void UpdateAppsXml(IqCollection iqCollection)
        {
            // Serializes the collection to XML in memory with DataContractSerializer and transfers
            // it to the device's internal storage as the apps file. Any failure is logged and
            // swallowed.
            try
            {
                var iqAppsData = new byte[0];
                // Serialize the object into a stream and read it out as bytes.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The writer is disposed before ToArray, so its buffered output reaches the
                    // stream first.
                    using (XmlWriter writer = XmlWriter.Create(memoryStream))
                    {
                        var dataContractSerializer = new DataContractSerializer(typeof(IqCollection));
                        dataContractSerializer.WriteObject(writer, iqCollection);
                    }

                    iqAppsData = memoryStream.ToArray();
                }

                // The target path is relative to internal storage under the device's mount point.
                var target = TransferObject.CreateDataTransferObject(iqAppsData, "Dorleren/Apps.xml", TransferObject.StorageLocation.Internal);
                m_deviceIO.TransferFileToDevice(m_currentDevice.MountPoint, target, null);
            }
            catch (Exception e)
            {
                GLog.Warning("Failed to update Apps.xml!");
                GLog.Warning(e);
            }
        }
        #endregion

        #region Methods to navigate between lists and get more apps

        /// <summary>
        ///     Update Space meter
        /// </summary>
        private void UpdateSpaceMeter()
        {
            // Creates the slot list if needed, then sets slot i true when i is below the used-slot
            // count. Example: 4 slots with 2 used gives [true, true, false, false].
            // NumberOfInstalledApps is computed again for every slot.
            if (NumberOfInstalledAppsList == null)
            {
                NumberOfInstalledAppsList = new ObservableList<bool>();

                for (int i = 0; i < m_currentDevice.MaxIqApps; i++)
                {
                    NumberOfInstalledAppsList.Add(i < NumberOfInstalledApps);
                }
            }
            else
            {
                for (int i = 0; i < m_currentDevice.MaxIqApps; i++)
                {
                    NumberOfInstalledAppsList[i] = i < NumberOfInstalledApps;
                }
            }


            // The size, capacity and counter properties are computed values, so they are announced
            // here after every list change.
            this.RaisePropertyChanged(() => DissableApply);
            this.RaisePropertyChanged(() => ApplicationsSize);
            this.RaisePropertyChanged(() => DataFieldsSize);
            this.RaisePropertyChanged(() => WatchFacesSize);
            this.RaisePropertyChanged(() => WidgetsSize);
            this.RaisePropertyChanged(() => DeviceCapacity);
            this.RaisePropertyChanged(() => FriendlyDeviceCapacity);
            this.RaisePropertyChanged(() => FriendlyApplicationsSize);
            this.RaisePropertyChanged(() => FriendlyDataFieldsSize);
            this.RaisePropertyChanged(() => FriendlyWatchFacesSize);
            this.RaisePropertyChanged(() => FriendlyWidgetsSize);
            this.RaisePropertyChanged(() => FriendlyFreeSpace);
            this.RaisePropertyChanged(() => AppCounter);
        }

        /// <summary>
        ///     Method that adds apps to the installed apps collection
        /// </summary>
        /// <param name="selectedItems">Selected items</param>
        private void AddApps(IList selectedItems)
        {
            // Rejects the whole selection if it would exceed the slot limit or the free space, and
            // nothing moves in that case. Example: a limit of 16 with 15 used and 2 selected gives
            // 17 > 16, so the slot error modal opens.
            if (selectedItems != null)
            {
                if (selectedItems.Count + NumberOfInstalledApps > m_currentDevice.MaxIqApps)
                {
                    var slotError = new SlotErrorViewModel(m_modalService, m_currentDevice.FriendlyName, m_currentDevice.MaxIqApps);
                    m_modalService.NavigateTo(slotError);
                    return;
                }

                // Checked against FreeSpace before the move, while the selection still counts as
                // downloaded.
                if (selectedItems.Cast<AppItemModel>().Sum(selectedItem => selectedItem.Size) > FreeSpace)
                {
                    var noSpaceDeviceVm = new NoSpaceDeviceViewModel(m_modalService, m_currentDevice.FriendlyName);
                    m_modalService.NavigateTo(noSpaceDeviceVm);
                    return;
                }

                // The selection is copied first, so items can move without the loop enumerating a
                // collection that changes underneath it.
                List<AppItemModel> items = new List<AppItemModel>(selectedItems.Cast<AppItemModel>());

                foreach (AppItemModel item in items)
                {
                    m_downloadedApps.Remove(item);
                    // Items are appended, so newly added apps go to the end of the installed
                    // order.
                    m_installedApps.Add(item);
                }

                UpdateSpaceMeter();
            }
        }

        /// <summary>
        ///     Method that removes apps from the installed apps collection
        /// </summary>
        /// <param name="selectedItems">Selected Items</param>
        private void RemoveApps(IList selectedItems)
        {
            // Removal has no limit checks. Removed items rejoin the downloaded list, which is then
            // sorted again.
            if (selectedItems != null)
            {
                List<AppItemModel> items = new List<AppItemModel>(selectedItems.Cast<AppItemModel>());

                foreach (AppItemModel item in items.ToList())
                {
                    m_installedApps.Remove(item);
                    m_downloadedApps.Add(item);
                }

                DownloadedApps.Sort((x => -x.Size));

                UpdateSpaceMeter();
            }

            // Announced even when the selection is null.
            this.RaisePropertyChanged(() => DissableApply);
        }

        /// <summary>
        ///     Method for the Shop Widget Now
        /// </summary>
        private void OpenIqStore()
        {
            // Opens the store page for this device and content type. App maps to the word
            // application and other types to their lower-case enum name, and the type is formatted
            // into the store URL constant with the firmware part number and unit id. Process.Start
            // hands the URL to the system's default handler, and a failure is only logged.
            GLog.Info("Going to connect IQ store website.");

            var type = m_appContentType == AppType.App ? "application" : m_appContentType.ToString().ToLower();

            var url = string.Format(Core.Constants.ConnectIqStoreForDeviceUrl, m_currentDevice.FirmwarePartNumber, m_currentDevice.UnitID, type);
            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                GLog.Error("Unable to open Dorleren Connect IQ Store");
                GLog.Error(e);
            }
        }
        #endregion

        #region IDragDropTarget methods
        /// <summary>
        /// Accepts any drag as a move when the default handler can take the data. Limits are
        /// checked only on drop.
        /// </summary>
        void IDropTarget.DragOver(DropInfo dropInfo)
        {
            if (DefaultDropHandler.CanAcceptData(dropInfo))
            {
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Moves first and validates afterwards. Both lists are snapshotted, the items are removed
        /// from wherever they are and inserted at the drop index. A drop onto the installed list
        /// that exceeds the slot limit or the free space is rolled back to the snapshots, and an
        /// error modal opens.
        /// </summary>
        void IDropTarget.Drop(DropInfo dropInfo)
        {
            var restoreInstalledAppsList = InstalledApps.ToList();
            var restoreDownloadedAppsList = DownloadedApps.ToList();

            var insertIndex = dropInfo.InsertIndex;
            var destinationList = DefaultDropHandler.GetList(dropInfo.TargetCollection);
            var data = DefaultDropHandler.ExtractData(dropInfo.Data);

            // Within one control, the items are removed from the source first, and the insert
            // index moves down by one for each removed item above it. Example: moving the item at
            // index 1 to insert index 4 in the same list leaves insert index 3.
            if (dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
            {
                var sourceList = DefaultDropHandler.GetList(dropInfo.DragInfo.SourceCollection);

                foreach (var o in data)
                {
                    var index = sourceList.IndexOf(o);
                    if (index != -1)
                    {
                        sourceList.RemoveAt(index);

                        if ((sourceList == destinationList) && (index < insertIndex))
                        {
                            insertIndex--;
                        }
                    }
                }
            }

            // Clears the items from both lists, so a move between lists leaves no copy in the
            // source.
            foreach (var o in data)
            {
                InstalledApps.Remove(o as AppItemModel);
                DownloadedApps.Remove(o as AppItemModel);
            }

            foreach (var o in data)
            {
                destinationList.Insert(insertIndex++, o);
            }

            // Only drops onto the control whose Uid is InstalledList are checked against the
            // limits. Drops anywhere else are not checked.
            if (string.Equals(dropInfo.VisualTarget.Uid, "InstalledList"))
            {
                if (NumberOfInstalledApps > m_currentDevice.MaxIqApps)
                {
                    // Restoring assigns new instances, so both list properties raise change events
                    // and the downloaded list is sorted again by its setter.
                    InstalledApps = new ObservableList<AppItemModel>(restoreInstalledAppsList);
                    DownloadedApps = new ObservableList<AppItemModel>(restoreDownloadedAppsList);
                    UpdateSpaceMeter();

                    var slotError = new SlotErrorViewModel(m_modalService, m_currentDevice.FriendlyName, m_currentDevice.MaxIqApps);
                    m_modalService.NavigateTo(slotError);
                    return;
                }

                // A negative FreeSpace means the planned totals now exceed device capacity.
                if (FreeSpace < 0)
                {
                    InstalledApps = new ObservableList<AppItemModel>(restoreInstalledAppsList);
                    DownloadedApps = new ObservableList<AppItemModel>(restoreDownloadedAppsList);
                    UpdateSpaceMeter();

                    var noSpace = new NoSpaceDeviceViewModel(m_modalService, m_currentDevice.FriendlyName);
                    m_modalService.NavigateTo(noSpace);
                    return;
                }
            }

            // The downloaded list is reordered by size after every drop, which overrides a drop
            // position within it.
            m_downloadedApps.Sort((x => -x.Size));

            UpdateSpaceMeter();
        }
        #endregion
    }
}
