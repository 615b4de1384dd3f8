using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Carries one app update for one device. It adds app id, names, type, internal version number,
    /// version string, size and permission info to the device-level fields. Type is always Apps.
    /// Key includes UnitId and InternalVersionNumber, so the base class's Key-based equality treats
    /// updates for the same unit, app and internal version as equal. ContentKey leaves out the unit
    /// and uses the version string, so it names the same app content across devices.
    /// </summary>
    [DataContract]
    public class CoreAppsUpdateDto : CoreDeviceUpdateDto, IGLoggable
    {


        [DataMember]
        public string AppId { get; set; }

        [DataMember]
        public string DeveloperName { get; set; }

        /// <summary>
        /// This DisplayName hides the one in CoreDeviceUpdateDto; code holding a base-typed
        /// reference reads and writes the base property, which is a separate value.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public AppType AppType { get; set; }

        [DataMember]
        public uint InternalVersionNumber { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public bool PermissionsChanged;

        [DataMember]
        public List<Permission> Permissions;

        public override CoreUpdateType Type
        {
            get { return CoreUpdateType.Apps; }
        }

        /// <summary>
        /// Short string of the type, unit, app id and internal version joined by dashes: UnitId 5,
        /// AppId "abc", InternalVersionNumber 12 gives "&lt;short&gt;-5-abc-12".
        /// </summary>
        public override string Key
        {
            get
            {
                return string.Format(
                    "{0}-{1}-{2}-{3}",
                    Type.ShortString(),
                    UnitId,
                    AppId,
                    InternalVersionNumber);
            }
        }

        /// <summary>
        /// Same form without the unit and using the version string: AppId "abc", Version "1.2.0"
        /// gives "&lt;short&gt;-abc-1.2.0".
        /// </summary>
        public override string ContentKey
        {
            get
            {
                return string.Format(
                    "{0}-{1}-{2}",
                    Type.ShortString(),
                    AppId,
                    Version);
            }
        }

        #region Constructors

        /// <summary>
        /// The base constructor runs first and sets UnitId to -1, so a default-built instance's Key
        /// contains "-1" until UnitId is assigned.
        /// </summary>
        public CoreAppsUpdateDto()
        {
            AppId = string.Empty;
            Version = string.Empty;
            DisplayName = string.Empty;
            DeveloperName = string.Empty;
            InternalVersionNumber = 0;
            AppType = AppType.WatchApp;
            Size = 0;
            PermissionsChanged = false;
        }

        /// <summary>
        /// Base fields come from the base copy constructor. Permissions is copied by reference, so
        /// both DTOs share one list.
        /// </summary>
        public CoreAppsUpdateDto(CoreAppsUpdateDto other)
            : base(other)
        {
            AppId = other.AppId;
            Version = other.Version;
            DisplayName = other.DisplayName;
            DeveloperName = other.DeveloperName;
            AppType = other.AppType;
            Size = other.Size;
            PermissionsChanged = other.PermissionsChanged;
            Permissions = other.Permissions;
            InternalVersionNumber = other.InternalVersionNumber;
        }
        #endregion

        /// <summary>
        /// Not an override of the base Log, so a call through a base reference runs the base
        /// version instead. Skips the permissions when Permissions is null.
        /// </summary>
        public void Log(GLogWriter writer)
        {
            // Because base.Log is not called, UnitId, EulaUrl, IsReinstall, Key and ContentKey are
            // not written here.
            writer.Log(AppId, "AppId");
            writer.Log(AppType, "AppType");
            writer.Log(DeveloperName, "DeveloperName");
            writer.Log(DisplayName, "DisplayName");
            writer.Log(Type, "Type");
            writer.Log(Size, "Size");
            writer.Log(InternalVersionNumber, "InternalVersionNumber");
            writer.Log(Version, "Version");
            writer.Log(PermissionsChanged, "PermissionsChanged");
            if (Permissions != null)
                for (int i = 0; i < Permissions.Count; i++)
                    writer.Log(Permissions[i], "Permission");
        }
    }
}
