/*
 * Describes one application update so that it can cross the data contract serializer and be
 * written to the log. Type is always Application, and Key and ContentKey are the same text, built
 * from the type's short string, the application name and the new version. Two updates of one
 * application therefore differ in key only when their versions differ. A new update has empty
 * strings, false flags and an empty package file. The copy constructor takes the five members
 * declared here and builds its own CoreFile.
 */
using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// A newer version of an application of this product, with its installer file. The Key holds
    /// the application and the version, so each new version is a new update.
    /// </summary>
    [DataContract]
    public class CoreApplicationUpdateDto : CoreUpdateDto, IGLoggable
    {
        public override CoreUpdateType Type
        {
            get { return CoreUpdateType.Application; }
        }

        public override string Key
        {
            // With ApplicationName Maps and NewVersionNumber 2.1, the key is the type's short
            // string followed by -Maps-2.1. An empty name or version leaves an empty part between
            // the dashes.
            get { return string.Format("{0}-{1}-{2}", Type.ShortString(), ApplicationName, NewVersionNumber); }
        }

        public override string ContentKey
        {
            get { return Key; }
        }

        [DataMember]
        public string ApplicationName { get; set; }

        [DataMember]
        public string NewVersionNumber { get; set; }

        /// <summary>
        /// The application must be updated before it can be used.
        /// </summary>
        [DataMember]
        public bool IsRequiredUpdate { get; set; }

        [DataMember]
        public bool CanInstallSilently { get; set; }

        [DataMember]
        public CoreFile InstallationFile { get; set; }

        public CoreApplicationUpdateDto()
        {
            ApplicationName = string.Empty;
            NewVersionNumber = string.Empty;
            IsRequiredUpdate = false;
            CanInstallSilently = false;
            InstallationFile = new CoreFile(CoreFileType.Package);
        }

        public CoreApplicationUpdateDto(CoreApplicationUpdateDto other)
        {
            ApplicationName = other.ApplicationName;
            NewVersionNumber = other.NewVersionNumber;
            IsRequiredUpdate = other.IsRequiredUpdate;
            CanInstallSilently = other.CanInstallSilently;
            // A new CoreFile keeps edits to the copy's file out of the source. A null source file
            // stays null and does not become a new package file.
            InstallationFile = other.InstallationFile == null ? null : new CoreFile(other.InstallationFile);
        }

        public override void Log(GLogWriter writer)
        {
            // Base members are written first, then a marker line, then the members of this class.
            base.Log(writer);
            writer.Log("[CoreApplicationUpdateDto]");
            writer.Log(ApplicationName, "ApplicationName");
            writer.Log(NewVersionNumber, "NewVersionNumber");
            writer.Log(IsRequiredUpdate, "IsRequiredUpdate");
            writer.Log(CanInstallSilently, "CanInstallSilently");
            writer.Log(InstallationFile, "InstallationFile");
        }
    }
}
