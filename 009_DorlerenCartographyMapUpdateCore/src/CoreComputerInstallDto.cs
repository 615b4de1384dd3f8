using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// What an install of a map bundle to the computer needs: the downloaded MSI and TDB files,
    /// the bundle's name, where to install it and in which language. RestorePath is the bundle's
    /// earlier install path, put back in the registry when the install is done.
    /// </summary>
    [DataContract]
    public class CoreComputerInstallDto : IGLoggable, IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionDataObjectValue;

        [DataMember]
        public string BundleName { get; set; }

        [DataMember]
        public string MsiPath { get; set; }

        [DataMember]
        public string TdbPath { get; set; }

        [DataMember]
        public string InstallPath { get; set; }

        [DataMember]
        public string RestorePath { get; set; }

        [DataMember]
        public string Language { get; set; }

        /// <summary>
        /// Size of the files to download for the install, in KB.
        /// </summary>
        [DataMember]
        public long TotalDownloadKB { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        public CoreComputerInstallDto()
        {
            BundleName = string.Empty;
            MsiPath = string.Empty;
            TdbPath = string.Empty;
            InstallPath = string.Empty;
            RestorePath = string.Empty;
            Language = string.Empty;
            TotalDownloadKB = 0;
        }

        public CoreComputerInstallDto(CoreComputerInstallDto other)
        {
            BundleName = other.BundleName;
            MsiPath = other.MsiPath;
            TdbPath = other.TdbPath;
            InstallPath = other.InstallPath;
            RestorePath = other.RestorePath;
            Language = other.Language;
            TotalDownloadKB = other.TotalDownloadKB;
        }

        public void Log(GLogWriter writer)
        {
            writer.Log(BundleName, "BundleName");
            writer.Log(MsiPath, "MsiPath");
            writer.Log(TdbPath, "TdbPath");
            writer.Log(InstallPath, "InstallPath");
            writer.Log(RestorePath, "RestorePath");
            writer.Log(Language, "Language");
            writer.Log(TotalDownloadKB, "TotalDownloadKB");
        }
    }
}
