/*
 * Shows which kinds of IQ content the current device accepts and loads icons for them. The
 * constructor keeps the repository, device I/O and core service and listens for device attachment.
 * SetApps calls RefreshApps, which builds one AppBoxViewModel per supported data type. When the
 * device is connected and authenticated, GetInstalledApps fetches the installed apps in their
 * listed order and starts an icon download. AppIconsRetrievalFinished then gives each box the icon
 * of the first installed app of its type that has one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Manages the view of a pod that can contain apps, data fields and widgets
    /// </summary>
    public class AppsPodViewModel : ScreenViewModel
    {
     #region Constructor

        /// <summary>
        /// The default constructor
        /// </summary>
        public AppsPodViewModel(IDeviceIO deviceIO, IDeviceRepository deviceRepo, CoreService coreService)
        {
            GLog.Info("Apps pod loaded");

            // Checked before the first use of deviceRepo below, so a null repository fails here
            // and not with a null reference on the event subscription.
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");

            m_deviceRepo = deviceRepo;
            // Only attachment is subscribed here. The device-switched handler is added later by
            // RefreshApps, and only for a device that can be refreshed.
            m_deviceRepo.DeviceAttached += DeviceRepo_DeviceAttached;

            // Initialize device to be the current device, which should be null
            m_device = deviceRepo.CurrentDevice;
            m_deviceIO = deviceIO;
            m_coreService = coreService;
        }

     #endregion // Constructor

     #region Presentation Properties

        /// <summary>
        /// The list of apps to show.
        /// </summary>
        public List<AppBoxViewModel> AppsList
        {
            get { return m_appsList; }
            private set
            {
                // Raises the notification only when a different list reference is assigned.
                // RefreshApps writes the field directly and raises the notification itself.
                var changed = false;
                if (m_appsList != value)
                {
                    m_appsList = value;
                    changed = true;
                }

                if (changed)
                {
                    RaisePropertyChanged(() => AppsList);
                }
            }
        }

     #endregion // Presentation Properties

     #region Public Methods

        /// <summary>
        /// Does nothing without a current device. Otherwise it rebuilds the boxes and, where
        /// possible, reloads the installed apps.
        /// </summary>
        public void SetApps(IOperationQueue queue)
        {
            if (m_deviceRepo.CurrentDevice == null)
            {
                // No device is connected. I don't know how this would be possible, but just in case.
                return;
            }

            RefreshApps();
        }

     #endregion // Public Methods

     #region Private Helpers
        protected IDeviceRepository m_deviceRepo;
        private IClientDevice m_device;
        private IDeviceIO m_deviceIO;
        private CoreService m_coreService;
        private List<IqStoreApp> m_storeApps;
        private List<AppBoxViewModel> m_appsList;
        public AppBoxViewModel WatchFacesBox { get; set; }
        public AppBoxViewModel WatchAppsBox { get; set; }
        public AppBoxViewModel WidgetsBox { get; set; }
        public AppBoxViewModel DataFieldsBox { get; set; }

        public bool IsVisible
        {
            get
            {
                // The null check short-circuits before SupportsApps, which reads CurrentDevice
                // without checking it.
                return m_deviceRepo.CurrentDevice != null && SupportsApps;
            }
        }

        private bool SupportsApps
        {
            get
            {
                // True when the device reports at least one of the four IQ data types. Callers
                // must make sure CurrentDevice is not null.
                return (m_deviceRepo.CurrentDevice.DataTypes.Contains("IQWatchFaces") ||
                    m_deviceRepo.CurrentDevice.DataTypes.Contains("IQWatchApps") ||
                    m_deviceRepo.CurrentDevice.DataTypes.Contains("IQDataFields") ||
                    m_deviceRepo.CurrentDevice.DataTypes.Contains("IQWidgets"));
            }
        }

        private bool CanRefresApps
        {
            get
            {
                // Refreshing needs a connected device that needs neither new OAuth data nor
                // reauthentication and that supports at least one IQ type. The null check comes
                // first so that SupportsApps is safe to call.
                return (m_deviceRepo.CurrentDevice != null &&
                    m_deviceRepo.CurrentDevice.IsConnected &&
                    !m_deviceRepo.CurrentDevice.NeedsNewOAuthData &&
                    !m_deviceRepo.CurrentDevice.NeedsReAuthentication &&
                    SupportsApps);
            }
        }

        private void RefreshApps()
        {
            RaisePropertyChanged(() => IsVisible);
            // Keeps a snapshot of the current device, which GetInstalledApps uses to build its
            // request.
            m_device = m_deviceRepo.CurrentDevice;

            // A new list is built on every refresh. The boxes are added in a fixed order: watch
            // faces, watch apps, widgets, then data fields. A device with only IQWidgets and
            // IQDataFields gets two boxes.
            m_appsList = new List<AppBoxViewModel>();

            if (m_deviceRepo.CurrentDevice.DataTypes.Contains("IQWatchFaces"))
            {
                WatchFacesBox = new AppBoxViewModel(AppType.Watchface, m_deviceRepo, m_deviceIO, m_coreService);
                m_appsList.Add(WatchFacesBox);
            }

            if (m_deviceRepo.CurrentDevice.DataTypes.Contains("IQWatchApps"))
            {
                WatchAppsBox = new AppBoxViewModel(AppType.Watchapp, m_deviceRepo, m_deviceIO, m_coreService);
                m_appsList.Add(WatchAppsBox);
            }

            if (m_deviceRepo.CurrentDevice.DataTypes.Contains("IQWidgets"))
            {
                WidgetsBox = new AppBoxViewModel(AppType.Widget, m_deviceRepo, m_deviceIO, m_coreService);
                m_appsList.Add(WidgetsBox);
            }

            if (m_deviceRepo.CurrentDevice.DataTypes.Contains("IQDataFields"))
            {
                DataFieldsBox = new AppBoxViewModel(AppType.Datafield, m_deviceRepo, m_deviceIO, m_coreService);
                m_appsList.Add(DataFieldsBox);
            }
            
            // Raised before the refresh check so that the boxes appear even when the device cannot
            // be queried for installed apps.
            RaisePropertyChanged(() => AppsList);
            
            if (!CanRefresApps)
            {
                // The device does not support IQ Apps
                return;
            }

            // NOTE: Remove this event subscription whenever this item is Cleaned Up or you will get multiple events
            m_deviceRepo.CurrentDeviceSwitched += DeviceRepo_CurrentDeviceChanged;

            GetInstalledApps();
        }
        private void GetInstalledApps()
        {
            // Copies the snapshot device into a transfer object and replaces its data types with a
            // flattened list. Each entry of each data type becomes its own CoreDeviceDataTypeDto.
            var device = new CoreDeviceDto(m_device);
            device.DataTypes = new List<CoreDeviceDataTypeDto>();
            foreach (var deviceDataType in m_device.DataTypes.SelectMany(dataType => dataType.ToList()))
            {
                device.DataTypes.Add(new CoreDeviceDataTypeDto(deviceDataType));
            }

            var request = new GetInstalledAppsRequest(device);
            AppsResponse installedAppsResponse;
            try
            {
                // Uses the static CoreService.Instance for this request, while the icon download
                // below goes through the injected m_coreService.
                installedAppsResponse = CoreService.Instance.GetInstalledApps(request);
            }
            catch (Exception ex)
            {
                // Any failure is logged with the device's unit ID and ends the refresh, leaving
                // m_storeApps as it was.
                GLog.Warning("Failed to retrieve installed apps space for device: {0} in Apps Pod", m_deviceRepo.CurrentDevice.UnitID);
                GLog.Warning(ex.ToString());
                return;
            }

            if (installedAppsResponse == null)
            {
                return;
            }

            m_storeApps = new List<IqStoreApp>();
            var appsNeedingIcons = new List<string>();
            // OrderedAppIds sets the order. An ID with no matching store app is skipped, and if
            // several store apps share an ID, only the first is used.
            foreach (var appId in installedAppsResponse.OrderedAppIds)
            {
                var matchingApp = installedAppsResponse.StoreApps.FirstOrDefault(x => x.AppId == appId);
                if (matchingApp != null)
                {
                    m_storeApps.Add(matchingApp);
                    appsNeedingIcons.Add(matchingApp.AppId.ToString());
                }
            }

            // The handler is attached before the download starts so that a completion raised
            // during the call is not missed. The handler removes itself when it runs.
            m_coreService.AppsIconsRetrievalFinished += AppIconsRetrievalFinished;
            m_coreService.BeginRetrievingAppsIconsFromServer(appsNeedingIcons);

            RaisePropertyChanged("IsVisible");
        }

        private void AppIconsRetrievalFinished(List<string> appIds, List<AppIcon> result, CoreException error)
        {
            // Detaches first, so each download is handled once even if it ended with an error.
            m_coreService.AppsIconsRetrievalFinished -= AppIconsRetrievalFinished;
            if (error != null)
            {
                GLog.Warning("Failed to retrieve apps icons.");
                GLog.Warning(error);
                return;
            }

            m_device = m_deviceRepo.CurrentDevice;
            // Still null if the installed-apps request failed or returned nothing.
            if (m_storeApps == null)
            {
                return;
            }

            // Walks the data-field apps in installed order and stops at the first one that has an
            // icon in the result. For example, if data field A has no icon and B has one, B's URL
            // is used. DataFieldsBox must have been created by RefreshApps.
            foreach (var iqStoreApp in m_storeApps.Where(iqStoreApp => iqStoreApp.AppType == AppType.Datafield))
            {
                var found = false;
                foreach (var appIcon in result.Where(appIcon => Equals(appIcon.AppId, iqStoreApp.AppId.ToString())))
                {
                    DataFieldsBox.AppIconUrl = appIcon.IconUrl;
                    RaisePropertyChanged(() => DataFieldsBox);
                    found = true;
                    break;
                }
                if (found)
                {
                    break;
                }
            }

            // Same first-match rule for watch apps, applied to WatchAppsBox.
            foreach (var iqStoreApp in m_storeApps.Where(iqStoreApp => iqStoreApp.AppType == AppType.Watchapp))
            {
                var found = false;
                foreach (var appIcon in result.Where(appIcon => Equals(appIcon.AppId, iqStoreApp.AppId.ToString())))
                {
                    WatchAppsBox.AppIconUrl = appIcon.IconUrl;
                    RaisePropertyChanged(() => WatchAppsBox);
                    found = true;
                    break;
                }
                if (found)
                {
                    break;
                }
            }

            // Same first-match rule for watch faces, applied to WatchFacesBox.
            foreach (var iqStoreApp in m_storeApps.Where(iqStoreApp => iqStoreApp.AppType == AppType.Watchface))
            {
                var found = false;
                foreach (var appIcon in result.Where(appIcon => Equals(appIcon.AppId, iqStoreApp.AppId.ToString())))
                {
                    WatchFacesBox.AppIconUrl = appIcon.IconUrl;
                    RaisePropertyChanged(() => WatchFacesBox);
                    found = true;
                    break;
                }
                if (found)
                {
                    break;
                }
            }

            // Same first-match rule for widgets, applied to WidgetsBox.
            foreach (var iqStoreApp in m_storeApps.Where(iqStoreApp => iqStoreApp.AppType == AppType.Widget))
            {
                var found = false;
                foreach (var appIcon in result.Where(appIcon => Equals(appIcon.AppId, iqStoreApp.AppId.ToString())))
                {
                    WidgetsBox.AppIconUrl = appIcon.IconUrl;
                    RaisePropertyChanged(() => WidgetsBox);
                    found = true;
                    break;
                }
                if (found)
                {
                    break;
                }
            }

        }

     #endregion // Private Helpers

     #region Base Class Overrides
        /// <summary>
	    /// Called when the view model is being disposed
	    /// </summary>
	    public override void Cleanup()
	    {
            // Removes the three repository handlers so that the repository no longer calls into
            // this view model after it is disposed. The base cleanup runs last.
            m_deviceRepo.DeviceAttached -= DeviceRepo_DeviceAttached;
            m_deviceRepo.DeviceDetached -= OnDeviceDetached;
            m_deviceRepo.CurrentDeviceSwitched -= DeviceRepo_CurrentDeviceChanged;
	        base.Cleanup();
	    }

	    #endregion // Overrides

     #region Event Handlers
        /// <summary>
        /// Handles when a device is attached.
        /// </summary>
        private void DeviceRepo_DeviceAttached(object sender, KnownDeviceEventArgs e)
        {
            // Attaching a device can change whether the pod is shown, so the view re-reads
            // IsVisible.
            RaisePropertyChanged(() => IsVisible);
        }

        /// <summary>
        /// Occurs when a device is detached
        /// </summary>
        private void OnDeviceDetached(object sender, KnownDeviceEventArgs e)
        {
            // Detachment can leave no current device, which makes IsVisible false.
            RaisePropertyChanged(() => IsVisible);
        }

        /// <summary>
        /// Occurs when a new device is selected
        /// </summary>
        private void DeviceRepo_CurrentDeviceChanged(object sender, KnownDeviceEventArgs e)
        {
            // The newly selected device may support different IQ types, so visibility is evaluated
            // again.
            RaisePropertyChanged(() => IsVisible);
        }
     #endregion // Event Handlers

    }
}
