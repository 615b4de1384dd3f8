// Stand-in for the maker's app store (CoreOverride.ConnectIqStoreUrl, here <base>/appstore/).
// Answers the paths the service's CoreAppsManager asks for, from apps.json (the store's apps and
// their versions) and the account and unit state: the apps an account has, installing apps on a
// unit (queued as a message that the unit's next sync downloads), the auto-update setting, newer
// versions of installed apps and their icons. The client's store page (express?…) lists the apps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dorleren.Cartography.Stubs.WebServices
{
    internal sealed class AppStoreApi
    {
        private readonly DataStore m_store;
        private readonly AccountApi m_accounts;
        private readonly DeviceApi m_devices;

        public AppStoreApi(DataStore store, AccountApi accounts, DeviceApi devices)
        {
            m_store = store;
            m_accounts = accounts;
            m_devices = devices;
        }

        /// <summary>path is the part below /appstore/.</summary>
        public HttpResponse Handle(HttpRequest request, string path)
        {
            var segments = path.Trim('/').Split('/');
            var catalog = m_store.Read<List<StoreAppData>>("apps.json");

            if (path == "apps/icons" && request.Method == "POST")
            {
                var ids = JsonConvert.DeserializeObject<List<string>>(request.BodyText) ?? new List<string>();
                return HttpResponse.Json(ids.Select(id => catalog.FirstOrDefault(x => SameId(x.AppId, id)))
                    .Where(x => x != null && !string.IsNullOrEmpty(x.Icon))
                    .Select(x => new AppIcon { AppId = x.AppId, IconUrl = m_store.FileUrl(x.Icon) }).ToList());
            }

            if (path == "apps/updates" && request.Method == "POST")
            {
                var body = JsonConvert.DeserializeObject<AppsUpdatesRequest>(request.BodyText);
                return m_accounts.WithAccount(request, (accounts, account) => HttpResponse.Json(
                    (body.apps ?? new AppItemRequest[0])
                        .Select(x => new { Asked = x, App = catalog.FirstOrDefault(a => SameId(a.AppId, x.appId)) })
                        .Where(x => x.App != null && Latest(x.App) != null && Latest(x.App).InternalVersionNumber > x.Asked.internalVersionNumber)
                        .Select(x => ItemOf(x.App, x.Asked.internalVersionNumber)).ToList()));
            }

            if (path == "express")
            {
                var type = request.Query["appType"];
                var html = new StringBuilder("<html><body><ul>");
                foreach (var app in catalog.Where(x => string.IsNullOrEmpty(type) || string.Equals(x.Type, type, StringComparison.OrdinalIgnoreCase)))
                {
                    html.AppendFormat("<li id=\"{0}\">{1} ({2})</li>", WebUtility.HtmlEncode(app.AppId), WebUtility.HtmlEncode(app.Name), WebUtility.HtmlEncode(app.Type));
                }

                return HttpResponse.Text(200, html.Append("</ul></body></html>").ToString(), "text/html; charset=utf-8");
            }

            long unitId;
            if (segments.Length < 3 || segments[0] != "devices" || !long.TryParse(segments[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out unitId))
            {
                return null;
            }

            var rest = string.Join("/", segments.Skip(2));
            return m_accounts.WithAccount(request, (accounts, account) =>
            {
                var device = m_store.Device(unitId);
                if (device.OwnerUserId.HasValue && device.OwnerUserId != account.UserId)
                {
                    return HttpResponse.Text(403, "The unit belongs to another account.");
                }

                HttpResponse response;
                if (rest == "apps" && request.Method == "GET")
                {
                    var type = request.Query["appType"];
                    response = HttpResponse.Json(catalog
                        .Where(x => account.Apps.Any(id => SameId(id, x.AppId)) && (type == null || string.Equals(x.Type, type, StringComparison.OrdinalIgnoreCase)))
                        .Select(x => ItemOf(x, null)).ToList());
                }
                else if (rest == "apps/install" && request.Method == "POST")
                {
                    var body = JsonConvert.DeserializeObject<InstallAppsRequest>(request.BodyText);
                    response = HttpResponse.Json((body.apps ?? new AppItemRequest[0]).Select(x => Install(catalog, account, device, x)).ToList());
                }
                else if (rest == "settings/autoUpdate" && request.Method == "PUT")
                {
                    device.AppsAutoUpdate = JsonConvert.DeserializeObject<bool>(request.BodyText);
                    response = HttpResponse.Json(device.AppsAutoUpdate);
                }
                else if (rest == "settings/autoUpdate")
                {
                    response = HttpResponse.Json(device.AppsAutoUpdate);
                }
                else
                {
                    return HttpResponse.NotFound("Store path " + path);
                }

                m_store.Save(device);
                return response;
            });
        }

        private static bool SameId(string a, string b)
        {
            Guid x, y;
            return Guid.TryParse(a, out x) && Guid.TryParse(b, out y) ? x == y : string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static StoreAppVersionData Latest(StoreAppData app)
        {
            return app.Versions.OrderByDescending(x => x.InternalVersionNumber).FirstOrDefault();
        }

        /// <summary>The app at its latest version; PermissionsChanged against the version the unit has, when given.</summary>
        private AppItemResponse ItemOf(StoreAppData app, uint? installedVersion)
        {
            var latest = Latest(app) ?? new StoreAppVersionData();
            var installed = installedVersion.HasValue ? app.Versions.FirstOrDefault(x => x.InternalVersionNumber == installedVersion.Value) : null;
            var facts = string.IsNullOrEmpty(latest.File) ? Tuple.Create(0L, string.Empty) : m_store.FileFacts(latest.File);
            return new AppItemResponse
            {
                AppId = app.AppId,
                DeveloperName = app.DeveloperName,
                Name = app.Name,
                Type = app.Type,
                Size = facts.Item1,
                LatestInternalVersionNumber = latest.InternalVersionNumber,
                LatestVersionName = latest.VersionName,
                PermissionsChanged = installed != null && !new HashSet<string>(installed.Permissions).SetEquals(latest.Permissions),
                Permissions = latest.Permissions.ToArray(),
            };
        }

        /// <summary>
        /// Adds the app to the account and queues its file for the unit (message type install_app
        /// into the data type of the app's kind). Status 200, or 404 for an unknown app or version.
        /// </summary>
        private InstallAppsResponse Install(List<StoreAppData> catalog, AccountData account, DeviceState device, AppItemRequest item)
        {
            var app = catalog.FirstOrDefault(x => SameId(x.AppId, item.appId));
            var version = app == null ? null : item.internalVersionNumber == 0 ? Latest(app) : app.Versions.FirstOrDefault(x => x.InternalVersionNumber == item.internalVersionNumber);
            if (version == null || m_store.ServedFile(version.File) == null)
            {
                return new InstallAppsResponse { AppId = item.appId, Status = 404 };
            }

            if (!account.Apps.Any(x => SameId(x, app.AppId)))
            {
                account.Apps.Add(app.AppId);
            }

            m_devices.AddMessage(device, new MessageData
            {
                MessageType = "install_app",
                MessageName = app.Name,
                DeviceXmlDataType = DataTypeOf(app.Type),
                FileType = "PRG",
                GroupName = "apps",
                File = version.File,
            });
            return new InstallAppsResponse { AppId = app.AppId, Status = 200 };
        }

        private static string DataTypeOf(string storeType)
        {
            switch ((storeType ?? string.Empty).ToLowerInvariant())
            {
                case "widget":
                    return "IQWidgets";
                case "datafield":
                    return "IQDataFields";
                case "watchface":
                    return "IQWatchFaces";
                default:
                    return "IQWatchApps";
            }
        }
    }
}
