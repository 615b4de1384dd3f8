/*
 * Holds one app's details for data-contract serialization: id, developer, name, type, latest
 * internal version number and version name, size, and permission info. The default constructor
 * fills every field with an empty or zero value and sets the type to WatchApp. The copy
 * constructor takes each value from another instance. Log writes each field under its own name,
 * followed by the permissions.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    public class AppItem : IGLoggable
    {
        [DataMember]
        public string AppId { get; set; }
        [DataMember]
        public string DeveloperName { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public AppType Type { get; set; }
        [DataMember]
        public uint LatestInternalVersionNumber { get; set; }
        [DataMember]
        public string LatestVersionName { get; set; }
        [DataMember]
        public long Size { get; set; }
        [DataMember]
        public bool PermissionsChanged;
        [DataMember]
        public List<Permission> Permissions;

        /// <summary>
        /// Permissions is not initialized here. Log skips the permissions while the list is null.
        /// </summary>
        public AppItem()
        {
            AppId = string.Empty;
            DeveloperName = string.Empty;
            Name = string.Empty;
            Type = AppType.WatchApp;
            Size = 0;
            LatestInternalVersionNumber = 0;
            LatestVersionName = string.Empty;
            PermissionsChanged = false;
        }

        /// <summary>
        /// Copies field by field. Permissions is a List, so only the reference is copied and both
        /// instances share one list; a change to it shows in both. Passing null throws
        /// NullReferenceException.
        /// </summary>
        public AppItem(AppItem other)
        {
            AppId = other.AppId;
            DeveloperName = other.DeveloperName;
            Name = other.Name;
            Type = other.Type;
            Size = other.Size;
            LatestInternalVersionNumber = other.LatestInternalVersionNumber;
            LatestVersionName = other.LatestVersionName;
            PermissionsChanged = other.PermissionsChanged;
            Permissions = other.Permissions;
        }

        /// <summary>
        /// Each permission is written through ToString as its own "Permission" entry, in list
        /// order, after the scalar fields.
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
            if (Permissions != null)
            {
                foreach (Permission item in Permissions)
                {
                    writer.Log(item.ToString(), "Permission");
                }
            }
        }
    }
}
