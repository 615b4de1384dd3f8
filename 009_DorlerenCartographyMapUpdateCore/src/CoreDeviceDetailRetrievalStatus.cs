using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// State of fetching a device's details from the server: whether it is running, and the error
    /// of the last attempt, if any.
    /// </summary>
    [DataContract]
    public class CoreDeviceDetailRetrievalStatus : IExtensibleDataObject
    {
        [DataMember]
        public long UnitId { get; private set; }

        [DataMember]
        public bool IsRetrieving { get; set; }

        [DataMember]
        public CoreException Error { get; set; }

        private ExtensionDataObject m_extensionDataObjectValue;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        public CoreDeviceDetailRetrievalStatus(long unitId)
        {
            UnitId = unitId;
            IsRetrieving = false;
            Error = null;
        }
    }
}
