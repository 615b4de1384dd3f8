using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// State of the search for attached devices: whether it is running, whether it includes
    /// ignored devices, and the error that ended the last search, if any.
    /// </summary>
    [DataContract]
    public class CoreAttachedDevicesRefreshStatus : IExtensibleDataObject
    {
        [DataMember]
        public bool IsRefreshing { get; private set; }

        [DataMember]
        public bool IncludingIgnored { get; set; }

        [DataMember]
        public CoreException Error { get; private set; }

        private ExtensionDataObject m_extensionDataObjectValue;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        public CoreAttachedDevicesRefreshStatus(bool isRefreshing)
            : this(isRefreshing, false)
        {
        }

        public CoreAttachedDevicesRefreshStatus(bool isRefreshing, bool includingIgnored)
        {
            IsRefreshing = isRefreshing;
            IncludingIgnored = includingIgnored;
            Error = null;
        }

        public CoreAttachedDevicesRefreshStatus(bool isRefreshing, CoreException error)
            : this(isRefreshing, false)
        {
            Error = error;
        }
    }
}
