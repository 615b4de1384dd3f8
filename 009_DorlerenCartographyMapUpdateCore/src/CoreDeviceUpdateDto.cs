/*
 * Abstract base for updates aimed at one device. It adds a unit id, display name, EULA URL and
 * reinstall flag to CoreUpdateDto and redeclares Type, Key and ContentKey abstract, so each
 * subclass still defines them. The KnownType entries let the serializer accept the map, software
 * and apps subclasses where this type is declared. Log writes the root fields, then a section
 * marker, then this level's fields.
 */
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    [KnownType(typeof(CoreMapUpdateDto))]
    [KnownType(typeof(CoreSoftwareUpdateDto))]
    [KnownType(typeof(CoreAppsUpdateDto))]
    public abstract class CoreDeviceUpdateDto : CoreUpdateDto, IGLoggable
    {
        #region Fields, Properties
        public abstract override CoreUpdateType Type { get; }
        public abstract override string Key { get; }
        public abstract override string ContentKey { get; }

        [DataMember]
        public long UnitId { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string EulaUrl { get; set; }
        [DataMember]
        public bool IsReinstall { get; set; }

        #endregion

        /// <summary>
        /// UnitId starts at -1 rather than 0, and subclasses that build keys from UnitId show that
        /// value until it is set.
        /// </summary>
        public CoreDeviceUpdateDto()
        {
            UnitId = -1;
            DisplayName = string.Empty;
            EulaUrl = string.Empty;
            IsReinstall = false;
        }
        /// <summary>
        /// Only this level's fields are copied; the root class has no copy constructor, so
        /// ExtensionData is not carried over.
        /// </summary>
        public CoreDeviceUpdateDto(CoreDeviceUpdateDto other)
        {
            UnitId = other.UnitId;
            DisplayName = other.DisplayName;
            EulaUrl = other.EulaUrl;
            IsReinstall = other.IsReinstall;

        }

        public override void Log(GLogWriter writer)
        {
            base.Log(writer);
            writer.Log("[CoreDeviceUpdateDto]");
            writer.Log(UnitId, "UnitId");
            writer.Log(DisplayName, "DisplayName");
            writer.Log(EulaUrl, "EulaUrl");
            writer.Log(IsReinstall, "IsReinstall");
        }
    }
}
