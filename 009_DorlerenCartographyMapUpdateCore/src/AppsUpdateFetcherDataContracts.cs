/*
 * Defines the data contracts exchanged with an apps update service. AppItemRequest pairs an app id
 * with an internal version number. AppsUpdatesRequest batches these with a device SKU and locale,
 * and InstallAppsRequest batches them with a unit id. AppItemResponse carries an app as the
 * service sends it, with type and permissions as plain strings; its static helpers turn them into
 * AppType and Permission values for the typed app records. InstallAppsResponse and AppIcon hold
 * small per-app results, and every class implements Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    public class AppItemRequest : IGLoggable
    {
        /// <summary>
        /// With no Name on DataMember, the member name is the serialized name, so these lowercase
        /// names are the wire names and renaming them changes the contract.
        /// </summary>
        [DataMember]
        public string appId { get; set; }
        [DataMember]
        public uint internalVersionNumber { get; set; }

        public void Log(GLogWriter writer)
        {
            writer.Log(appId, "appId");
            writer.Log(internalVersionNumber, "internalVersionNumber");
        }
    }

    [DataContract]
    public class AppsUpdatesRequest : IGLoggable
    {
        [DataMember]
        public AppItemRequest[] apps { get; set; }
        [DataMember]
        public string deviceSKU { get; set; }
        [DataMember]
        public string locale { get; set; }

        public void Log(GLogWriter writer)
        {
            writer.Log(deviceSKU, "DeviceSKU");
            writer.Log(locale, "Locale");
            writer.Log(apps, "apps");
        }
    }

    [DataContract]
    public class InstallAppsRequest : IGLoggable
    {
        [DataMember]
        public AppItemRequest[] apps { get; set; }
        [DataMember]
        public string unitId { get; set; }

        public void Log(GLogWriter writer)
        {
            writer.Log(unitId, "unitId");
            writer.Log(apps, "apps");
        }
    }

    [DataContract]
    public class AppItemResponse : IGLoggable
    {
        [DataMember]
        public string AppId { get; set; }
        [DataMember]
        public string DeveloperName { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public long Size { get; set; }
        [DataMember]
        public uint LatestInternalVersionNumber { get; set; }
        [DataMember]
        public string LatestVersionName { get; set; }
        [DataMember]
        public bool PermissionsChanged { get; set; }
        [DataMember]
        public string[] Permissions { get; set; }

        /// <summary>
        /// Null or empty input logs a warning and throws ArgumentException; the throw sits before
        /// the try, so the catch below does not turn it into Unknown.
        /// </summary>
        public static AppType ConvertAppType(string input)
        {
            if (String.IsNullOrEmpty(input))
            {
                GLog.Warning("App type is empty");
                throw new ArgumentException();
            }

            try
            {
                // Server currently uses application instead of watchapp, handle that
                // as a special case
                if (input.Equals("application"))
                {
                    return AppType.WatchApp;
                }

                // Otherwise, server is matching the Name of the Device AppType, capitalize.
                String appType = input.First().ToString().ToUpper() + String.Join("", input.ToLower().Skip(1));
                return (AppType)Enum.Parse(typeof(AppType), appType, true); // ignore case
            }
            catch (Exception)
            {
                GLog.Warning("Unable to parse App type {0}", input);
                return AppType.Unknown;
            }
        }

        /// <summary>
        /// Parses each string in order and keeps the ones that parse, so the result can be shorter
        /// than the input: ["A", "bad", "B"] gives two entries if only A and B parse. Enum.Parse
        /// here is case-sensitive. An empty array gives an empty list; a null array throws at
        /// GetLength, outside the try.
        /// </summary>
        public static List<Permission> ConvertAppPermissions(string[] permissions)
        {
            List<Permission> appPermissions = new List<Permission>();

            for (int i = 0; i < permissions.GetLength(0); i++)
            {
                try
                {
                    Permission convertedPermission = (Permission)Enum.Parse(typeof(Permission), permissions[i]);
                    appPermissions.Add(convertedPermission);
                }
                catch (Exception)
                {
                    GLog.Warning("Unable to parse permission {0}", permissions[i]);
                }

            }

            return appPermissions;
        }

        /// <summary>
        /// Permissions must be non-null here, since the loop reads its length without a check; each
        /// entry is written as its own "Permission" line.
        /// </summary>
        public void Log(GLogWriter writer)
        {
            writer.Log(AppId, "AppId");
            writer.Log(DeveloperName, "DeveloperName");
            writer.Log(Name, "Name");
            writer.Log(Type, "Type");
            writer.Log(Size, "Size");
            writer.Log(LatestInternalVersionNumber, "LatestInternalVersionNumber");
            writer.Log(LatestVersionName, "LatestVersionName");
            writer.Log(PermissionsChanged, "PermissionsChanged");
            for (int i = 0; i < Permissions.GetLength(0); i++)
            {
                writer.Log(Permissions[i], "Permission");
            }
        }
    }

    [DataContract]
    public class InstallAppsResponse : IGLoggable
    {
        [DataMember]
        public string AppId { get; set; }
        [DataMember]
        public int Status { get; set; }

        public void Log(GLogWriter writer)
        {
            writer.Log(AppId, "AppId");
            writer.Log(Status, "Status");
        }
    }

    [DataContract]
    public class AppIcon : IGLoggable
    {
        [DataMember]
        public string AppId { get; set; }
        [DataMember]
        public string IconUrl { get; set; }

        public void Log(GLogWriter writer)
        {
            writer.Log(AppId, "AppId");
            writer.Log(IconUrl, "IconUrl");
        }
    }
}
