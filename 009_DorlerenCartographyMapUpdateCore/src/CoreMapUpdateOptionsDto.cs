using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Options of a map update: where to install it, which of its contents, and, when the white
    /// list is not empty, only the files whose remote paths it lists.
    /// </summary>
    [DataContract]
    public class CoreMapUpdateOptionsDto : CoreUpdateOptionsDto, IGLoggable
    {
        [DataMember]
        public CoreInstallLocations InstallLocations { get; set; }

        [DataMember]
        public string SelectedContentPartNumber { get; set; }

        [DataMember]
        public List<string> ManifestWhiteList { get; set; }

        public CoreMapUpdateOptionsDto()
        {
            InstallLocations = CoreInstallLocations.None;
            SelectedContentPartNumber = string.Empty;
            ManifestWhiteList = new List<string>();
        }

        public CoreMapUpdateOptionsDto(CoreMapUpdateOptionsDto other)
            : base(other)
        {
            InstallLocations = other.InstallLocations;
            SelectedContentPartNumber = other.SelectedContentPartNumber;
            ManifestWhiteList = other.ManifestWhiteList == null ? new List<string>() : new List<string>(other.ManifestWhiteList);
        }

        public override void Log(GLogWriter writer)
        {
            base.Log(writer);
            writer.Log("[CoreMapUpdateOptionsDto]");
            writer.Log(InstallLocations, "InstallLocations");
            writer.Log(SelectedContentPartNumber, "SelectedContentPartNumber");
            writer.Log(ManifestWhiteList, "ManifestWhiteList");
        }
    }
}
