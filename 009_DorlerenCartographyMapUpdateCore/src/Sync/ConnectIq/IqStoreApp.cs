using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq
{
    /// <summary>
    /// An app from the app store that is installed on a device, as listed in the device's apps
    /// file, with the size of its file on the device.
    /// </summary>
    [DataContract]
    public class IqStoreApp : IIqApp
    {
        [DataMember(Order = 0, Name = "AppId")]
        private readonly Guid m_appId;

        [DataMember(Order = 1, Name = "AppType")]
        private readonly AppType m_appType;

        [DataMember(Order = 2, Name = "Name")]
        private readonly String m_name;

        [DataMember(Order = 3, Name = "FileName")]
        private readonly String m_fileName;

        [DataMember(Order = 4, Name = "Version")]
        private readonly Int32 m_version;

        [DataMember(Order = 5, Name = "FileSize")]
        private readonly Int64 m_fileSize;

        public Guid AppId { get { return m_appId; } }

        public AppType AppType { get { return m_appType; } }

        public String Name { get { return m_name; } }

        /// <summary>
        /// Always false: store apps are the ones the user installed.
        /// </summary>
        public Boolean IsPreloaded { get { return false; } }

        /// <summary>
        /// Name of the app's file in its data type's folder on the device
        /// </summary>
        public String FileName { get { return m_fileName; } }

        /// <summary>
        /// Internal version number of the installed app
        /// </summary>
        public Int32 Version { get { return m_version; } }

        /// <summary>
        /// Size of the app's file on the device, in bytes
        /// </summary>
        public Int64 FileSize { get { return m_fileSize; } }

        public IqStoreApp(Guid appId, AppType appType, String name, String fileName, Int32 version, Int64 fileSize)
        {
            m_appId = appId;
            m_appType = appType;
            m_name = name;
            m_fileName = fileName;
            m_version = version;
            m_fileSize = fileSize;
        }
    }
}
