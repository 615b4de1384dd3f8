using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.ConnectIq
{
    /// <summary>
    /// Connect IQ apps of a device. The apps on the device are listed in its Apps.xml, which is
    /// read and written through the device IO. The store keeps what the account has downloaded,
    /// installs apps on a device at its next sync, keeps the auto-update setting and offers newer
    /// versions of the installed apps and their icons.
    /// The store API itself is not part of this code base: the paths below are this service's, so
    /// a store (or a stand-in) has to answer them under CoreOverride.ConnectIqStoreUrl.
    /// </summary>
    internal sealed class CoreAppsManager
    {
        /// <summary>
        /// The device lists its apps in this file beside its device XML.
        /// </summary>
        private const string AppsXmlPath = "Dorleren/Apps.xml";

        private static readonly CoreAppsManager s_instance = new CoreAppsManager();

        /// <summary>
        /// The app updates last offered by the store, per unit id.
        /// </summary>
        private readonly ConcurrentDictionary<long, List<CoreAppsUpdateDto>> m_appsUpdates = new ConcurrentDictionary<long, List<CoreAppsUpdateDto>>();

        internal static CoreAppsManager Instance
        {
            get { return s_instance; }
        }

        private CoreAppsManager()
        {
        }

        #region Store

        /// <summary>
        /// The apps of one type that the device's account has downloaded from the store.
        /// </summary>
        internal List<AppItem> GetDownloadedApps(long unitId, AppType appType)
        {
            using (var scope = new GLogScope())
            {
                scope.Log(unitId, "unitId");
                scope.Log(appType, "appType");
                string path = string.Format(CultureInfo.InvariantCulture, "devices/{0}/apps?appType={1}", unitId, ToStoreAppType(appType));
                var response = Request(new CoreAppStoreOAuthDelegate<List<AppItemResponse>>(unitId, GetOAuth(unitId), "GET", path));
                return (response ?? new List<AppItemResponse>()).Select(ToAppItem).ToList();
            }
        }

        /// <summary>
        /// The icon addresses of the given apps. Icons are public, so the request is not signed.
        /// </summary>
        internal List<AppIcon> GetAppsIcons(List<string> appIds)
        {
            using (var scope = new GLogScope())
            {
                scope.Log(appIds, "appIds");
                return Request(new CoreAppStoreDelegate<List<AppIcon>>("POST", "apps/icons", appIds)) ?? new List<AppIcon>();
            }
        }

        /// <summary>
        /// Asks the store to install the apps on the device; the device gets them at its next
        /// sync. The answer holds a status per app, 200 for an accepted one.
        /// </summary>
        internal List<InstallAppsResponse> InstallApps(InstallAppsRequest request)
        {
            using (var scope = new GLogScope())
            {
                scope.Log(request, "request");
                long unitId = long.Parse(request.unitId, CultureInfo.InvariantCulture);
                string path = string.Format(CultureInfo.InvariantCulture, "devices/{0}/apps/install", unitId);
                return Request(new CoreAppStoreOAuthDelegate<List<InstallAppsResponse>>(unitId, GetOAuth(unitId), "POST", path, request))
                    ?? new List<InstallAppsResponse>();
            }
        }

        internal bool GetAppsAutoUpdate(long unitId)
        {
            using (var scope = new GLogScope())
            {
                scope.Log(unitId, "unitId");
                return Request(new CoreAppStoreOAuthDelegate<bool>(unitId, GetOAuth(unitId), "GET", AutoUpdatePath(unitId)));
            }
        }

        /// <summary>
        /// Stores the setting with the store and returns the value the store now holds.
        /// </summary>
        internal bool SetAppsAutoUpdate(long unitId, bool autoUpdate)
        {
            using (var scope = new GLogScope())
            {
                scope.Log(unitId, "unitId");
                scope.Log(autoUpdate, "autoUpdate");
                return Request(new CoreAppStoreOAuthDelegate<bool>(unitId, GetOAuth(unitId), "PUT", AutoUpdatePath(unitId), autoUpdate));
            }
        }

        /// <summary>
        /// Asks the store for newer versions of the store apps installed on the device and keeps
        /// them as the device's app updates.
        /// </summary>
        internal List<CoreAppsUpdateDto> RetrieveAppsUpdates(long unitId)
        {
            using (var scope = new GLogScope())
            {
                scope.Log(unitId, "unitId");
                CoreDevice device = CoreDeviceManager.Instance.GetDevice(unitId);
                var body = new AppsUpdatesRequest
                {
                    apps = GetInstalledApps(unitId).StoreApps
                        .Select(x => new AppItemRequest { appId = x.AppId.ToString(), internalVersionNumber = (uint)x.Version })
                        .ToArray(),
                    deviceSKU = device.SoftwarePartNumber,
                    locale = Program.Instance.ClientLanguage
                };

                var response = Request(new CoreAppStoreOAuthDelegate<List<AppItemResponse>>(unitId, GetOAuth(unitId), "POST", "apps/updates", body));
                var updates = (response ?? new List<AppItemResponse>()).Select(x => ToAppsUpdate(unitId, x)).ToList();
                m_appsUpdates[unitId] = updates;
                scope.Log("{0} app updates for device {1}.", updates.Count, unitId);
                return updates;
            }
        }

        /// <summary>
        /// The app updates found by the last RetrieveAppsUpdates for the device.
        /// </summary>
        internal List<CoreAppsUpdateDto> GetAppsUpdates(long unitId)
        {
            List<CoreAppsUpdateDto> updates;
            return m_appsUpdates.TryGetValue(unitId, out updates) ? updates.ToList() : new List<CoreAppsUpdateDto>();
        }

        #endregion

        #region Device

        /// <summary>
        /// The apps the device lists in its Apps.xml, preloaded and store apps, in the file's order.
        /// </summary>
        internal AppsResponse GetInstalledApps(long unitId)
        {
            using (var scope = new GLogScope())
            {
                scope.Log(unitId, "unitId");
                CoreDevice device = GetConnectedDevice(unitId);
                IqCollection collection = ReadAppsXml(device.MountPoint);

                var storeApps = new List<IqStoreApp>();
                var preloadedApps = new List<IqPreloadedApp>();
                var orderedAppIds = new List<Guid>();
                foreach (var app in Entries(collection))
                {
                    if (app.Guid == Guid.Empty)
                    {
                        GLog.Warning("Skipping app with invalid id {0}.", app.AppId);
                        continue;
                    }

                    orderedAppIds.Add(app.Guid);
                    if (app.IsPreloaded)
                    {
                        preloadedApps.Add(new IqPreloadedApp(app.Guid, app.AppType, app.Name, app.IsDisabled));
                    }
                    else
                    {
                        long fileSize = AppFileSize(device, app.AppType, app.FileName);
                        storeApps.Add(new IqStoreApp(app.Guid, app.AppType, app.Name, app.FileName, app.Version, fileSize));
                    }
                }

                scope.Log("{0} store apps, {1} preloaded apps.", storeApps.Count, preloadedApps.Count);
                return new AppsResponse(storeApps, preloadedApps, orderedAppIds);
            }
        }

        /// <summary>
        /// Writes the device's Apps.xml with the given store and preloaded apps in the given order;
        /// the device applies it when it is next disconnected. Returns the apps as now listed.
        /// </summary>
        internal AppsResponse UpdateInstalledApps(UpdateInstalledAppsRequest request)
        {
            using (var scope = new GLogScope())
            {
                long unitId = request.Device.UnitId;
                scope.Log(unitId, "unitId");
                CoreDevice device = GetConnectedDevice(unitId);

                // Preloaded apps keep the file name and version the device gave them.
                var current = Entries(ReadAppsXml(device.MountPoint)).ToList();
                var entries = new List<AppEntry>();
                foreach (var app in request.StoreApps)
                {
                    entries.Add(new AppEntry(app.AppType, app.Name, DeviceAppId(app.AppId, current), app.FileName, app.Version, false, app.AppId, false));
                }

                foreach (var app in request.PreloadedApps)
                {
                    var known = current.FirstOrDefault(x => x.Guid == app.AppId);
                    entries.Add(new AppEntry(app.AppType, app.Name, DeviceAppId(app.AppId, current), known == null ? string.Empty : known.FileName, known == null ? 0 : known.Version, app.IsDisabled, app.AppId, true));
                }

                // Apps missing from the order go last, in the order given.
                var order = request.OrderedAppIds.ToList();
                var ordered = entries.OrderBy(x => order.Contains(x.Guid) ? order.IndexOf(x.Guid) : order.Count).ToList();

                var collection = new IqCollection(
                    ordered.Where(x => x.AppType == AppType.WatchApp).Select(x => new IqApp(x.Name, x.AppId, x.FileName, x.Version, x.IsDisabled)).ToList(),
                    ordered.Where(x => x.AppType == AppType.Widget).Select(x => new IqWidget(x.Name, x.AppId, x.FileName, x.Version, x.IsDisabled)).ToList(),
                    ordered.Where(x => x.AppType == AppType.DataField).Select(x => new IqDataField(x.Name, x.AppId, x.FileName, x.Version, x.IsDisabled)).ToList(),
                    ordered.Where(x => x.AppType == AppType.WatchFace).Select(x => new IqWatchFace(x.Name, x.AppId, x.FileName, x.Version, x.IsDisabled)).ToList());

                byte[] data;
                using (var stream = new MemoryStream())
                {
                    new DataContractSerializer(typeof(IqCollection)).WriteObject(stream, collection);
                    data = stream.ToArray();
                }

                var target = TransferObject.CreateDataTransferObject(data, AppsXmlPath, TransferObject.StorageLocation.Internal);
                CoreDeviceIO.Instance.TransferFileToDevice(device.MountPoint, target, null);
                scope.Log("Wrote {0} apps to the device.", ordered.Count);

                return GetInstalledApps(unitId);
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// One app as listed in Apps.xml, whatever its type.
        /// </summary>
        private sealed class AppEntry
        {
            public AppType AppType { get; private set; }
            public string Name { get; private set; }
            public string AppId { get; private set; }
            public string FileName { get; private set; }
            public int Version { get; private set; }
            public bool IsDisabled { get; private set; }
            public Guid Guid { get; private set; }
            public bool IsPreloaded { get; private set; }

            public AppEntry(AppType appType, string name, string appId, string fileName, int version, bool isDisabled, Guid guid, bool isPreloaded)
            {
                AppType = appType;
                Name = name;
                AppId = appId;
                FileName = fileName;
                Version = version;
                IsDisabled = isDisabled;
                Guid = guid;
                IsPreloaded = isPreloaded;
            }
        }

        private static IEnumerable<AppEntry> Entries(IqCollection collection)
        {
            return collection.Apps.Select(x => Entry(AppType.WatchApp, x.Name, x.AppId, x.FileName, x.Version, x.IsDisabled, x.IsPreloaded()))
                .Concat(collection.Widgets.Select(x => Entry(AppType.Widget, x.Name, x.AppId, x.FileName, x.Version, x.IsDisabled, x.IsPreloaded())))
                .Concat(collection.DataFields.Select(x => Entry(AppType.DataField, x.Name, x.AppId, x.FileName, x.Version, x.IsDisabled, x.IsPreloaded())))
                .Concat(collection.WatchFaces.Select(x => Entry(AppType.WatchFace, x.Name, x.AppId, x.FileName, x.Version, x.IsDisabled, x.IsPreloaded())));
        }

        /// <summary>
        /// An id that is no GUID gets Guid.Empty.
        /// </summary>
        private static AppEntry Entry(AppType appType, string name, string appId, string fileName, int version, bool isDisabled, bool isPreloaded)
        {
            Guid guid;
            Guid.TryParse(appId, out guid);
            return new AppEntry(appType, name, appId ?? string.Empty, fileName, version, isDisabled, guid, isPreloaded);
        }

        /// <summary>
        /// The id as the device wrote it, or in the device's form (32 upper-case hex digits) for
        /// an app the device does not list yet.
        /// </summary>
        private static string DeviceAppId(Guid appId, List<AppEntry> current)
        {
            var known = current.FirstOrDefault(x => x.Guid == appId);
            return known != null ? known.AppId : appId.ToString("N").ToUpperInvariant();
        }

        private static IqCollection ReadAppsXml(DeviceMountPoint mountPoint)
        {
            if (!CoreDeviceIO.Instance.FileExistsInternal(mountPoint, AppsXmlPath))
            {
                return IqCollection.Empty;
            }

            using (Stream stream = CoreDeviceIO.Instance.ReadFileInternal(mountPoint, AppsXmlPath))
            {
                return (IqCollection)new DataContractSerializer(typeof(IqCollection)).ReadObject(stream);
            }
        }

        /// <summary>
        /// The size of an app file on the device, found where the device keeps files of the app's
        /// data type; 0 when the device does not have it.
        /// </summary>
        private static long AppFileSize(CoreDevice device, AppType appType, string fileName)
        {
            var dataType = device.DataTypes.FirstOrDefault(x => x.Name == DataTypeName(appType));
            if (dataType == null || string.IsNullOrEmpty(fileName))
            {
                return 0;
            }

            string path = Path.ChangeExtension(GPath.SafeCombine(dataType.FilePath, dataType.FileBase, fileName), dataType.FileExtension);
            return CoreDeviceIO.Instance.FileExistsInternal(device.MountPoint, path) ? CoreDeviceIO.Instance.FileSizeInternal(device.MountPoint, path) : 0;
        }

        private static string DataTypeName(AppType appType)
        {
            switch (appType)
            {
                case AppType.Widget:
                    return DeviceDataType.IqWidget;
                case AppType.DataField:
                    return DeviceDataType.IqDataField;
                case AppType.WatchFace:
                    return DeviceDataType.IqWatchFace;
                default:
                    return DeviceDataType.IqWatchApp;
            }
        }

        /// <summary>
        /// The store's name of an app type: the type's name in lower case, "application" for a
        /// watch app (the reverse of AppItemResponse.ConvertAppType).
        /// </summary>
        private static string ToStoreAppType(AppType appType)
        {
            return appType == AppType.WatchApp ? "application" : appType.ToString().ToLowerInvariant();
        }

        private static AppItem ToAppItem(AppItemResponse response)
        {
            return new AppItem
            {
                AppId = response.AppId,
                DeveloperName = response.DeveloperName,
                Name = response.Name,
                Type = AppItemResponse.ConvertAppType(response.Type),
                LatestInternalVersionNumber = response.LatestInternalVersionNumber,
                LatestVersionName = response.LatestVersionName,
                Size = response.Size,
                PermissionsChanged = response.PermissionsChanged,
                Permissions = AppItemResponse.ConvertAppPermissions(response.Permissions ?? new string[0])
            };
        }

        private static CoreAppsUpdateDto ToAppsUpdate(long unitId, AppItemResponse response)
        {
            var update = new CoreAppsUpdateDto
            {
                UnitId = unitId,
                AppId = response.AppId,
                DeveloperName = response.DeveloperName,
                DisplayName = response.Name,
                AppType = AppItemResponse.ConvertAppType(response.Type),
                InternalVersionNumber = response.LatestInternalVersionNumber,
                Version = response.LatestVersionName,
                Size = response.Size,
                PermissionsChanged = response.PermissionsChanged,
                Permissions = AppItemResponse.ConvertAppPermissions(response.Permissions ?? new string[0])
            };

            // CoreAppsUpdateDto hides the update's DisplayName; both carry the app name.
            ((CoreDeviceUpdateDto)update).DisplayName = response.Name;
            return update;
        }

        private static string AutoUpdatePath(long unitId)
        {
            return string.Format(CultureInfo.InvariantCulture, "devices/{0}/settings/autoUpdate", unitId);
        }

        private static CoreDevice GetConnectedDevice(long unitId)
        {
            CoreDevice device = CoreDeviceManager.Instance.GetDevice(unitId);
            if (device.MountPoint == null)
            {
                throw new CoreException("device", string.Format(CultureInfo.InvariantCulture, "Device {0} is not connected.", unitId));
            }

            return device;
        }

        /// <summary>
        /// The device's stored OAuth token. Without one the device is marked as needing OAuth data,
        /// as the Connect operations do.
        /// </summary>
        private static CoreOAuthDto GetOAuth(long unitId)
        {
            CoreOAuthDto oauth;
            if (!OAuthUtilities.RetrieveOAuth(unitId, out oauth))
            {
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, true);
                throw new CoreException("device oauth", "No OAuth token stored for device");
            }

            return oauth;
        }

        private static TResult Request<TResult>(IServerRequestDelegate<TResult> requestDelegate)
        {
            return new CoreServerRequest<TResult>(requestDelegate).PerformRequest();
        }

        #endregion
    }
}
