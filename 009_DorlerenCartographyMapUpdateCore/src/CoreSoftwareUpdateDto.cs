using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// A software (firmware) update for one device. The Key includes the unit, the ContentKey does
    /// not, so devices of one model share the downloaded file.
    /// </summary>
    [DataContract]
    public class CoreSoftwareUpdateDto : CoreDeviceUpdateDto, IGLoggable
    {
        public override CoreUpdateType Type
        {
            get { return CoreUpdateType.Software; }
        }

        public override string Key
        {
            get { return string.Format("{0}-{1}-{2}-{3}", Type.ShortString(), UnitId, PartNumber, Version); }
        }

        public override string ContentKey
        {
            get { return string.Format("{0}-{1}-{2}", Type.ShortString(), PartNumber, Version); }
        }

        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Locale { get; set; }

        [DataMember]
        public CoreSoftwareSeverity ChangeSeverity { get; set; }

        /// <summary>
        /// What the update changes, one entry per line of the release notes.
        /// </summary>
        [DataMember]
        public List<string> Changes { get; set; }

        /// <summary>
        /// Where the file goes on the device, relative to its root.
        /// </summary>
        [DataMember]
        public string FilePathOnDevice { get; set; }

        /// <summary>
        /// The device's main software, as opposed to a part such as a sensor or language file.
        /// </summary>
        [DataMember]
        public bool IsPrimaryFirmware { get; set; }

        [DataMember]
        public bool IsRecommended { get; set; }

        [DataMember]
        public bool IsRestartRequired { get; set; }

        [DataMember]
        public CoreFile SoftwareFile { get; set; }

        public CoreSoftwareUpdateDto()
        {
            PartNumber = string.Empty;
            Version = string.Empty;
            Locale = string.Empty;
            ChangeSeverity = CoreSoftwareSeverity.Unspecified;
            Changes = new List<string>();
            FilePathOnDevice = string.Empty;
            IsPrimaryFirmware = false;
            IsRecommended = false;
            IsRestartRequired = false;
            SoftwareFile = new CoreFile(CoreFileType.Deliverable);
        }

        public CoreSoftwareUpdateDto(CoreSoftwareUpdateDto other)
            : base(other)
        {
            PartNumber = other.PartNumber;
            Version = other.Version;
            Locale = other.Locale;
            ChangeSeverity = other.ChangeSeverity;
            Changes = other.Changes == null ? new List<string>() : new List<string>(other.Changes);
            FilePathOnDevice = other.FilePathOnDevice;
            IsPrimaryFirmware = other.IsPrimaryFirmware;
            IsRecommended = other.IsRecommended;
            IsRestartRequired = other.IsRestartRequired;
            SoftwareFile = other.SoftwareFile == null ? null : new CoreFile(other.SoftwareFile);
        }

        public override void Log(GLogWriter writer)
        {
            base.Log(writer);
            writer.Log("[CoreSoftwareUpdateDto]");
            writer.Log(PartNumber, "PartNumber");
            writer.Log(Version, "Version");
            writer.Log(Locale, "Locale");
            writer.Log(ChangeSeverity, "ChangeSeverity");
            writer.Log(Changes, "Changes");
            writer.Log(FilePathOnDevice, "FilePathOnDevice");
            writer.Log(IsPrimaryFirmware, "IsPrimaryFirmware");
            writer.Log(IsRecommended, "IsRecommended");
            writer.Log(IsRestartRequired, "IsRestartRequired");
            writer.Log(SoftwareFile, "SoftwareFile");
        }
    }
}
