using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq
{
    /// <summary>
    /// An app that came with the device. It can't be removed, only disabled; a disabled app stays
    /// in the device's apps file but is not shown on the device.
    /// </summary>
    [DataContract]
    public class IqPreloadedApp : IIqApp
    {
        [DataMember(Order = 0, Name = "AppId")]
        private readonly Guid m_appId;

        [DataMember(Order = 1, Name = "AppType")]
        private readonly AppType m_appType;

        [DataMember(Order = 2, Name = "Name")]
        private readonly String m_name;

        [DataMember(Order = 3, Name = "IsDisabled")]
        private readonly Boolean m_isDisabled;

        public Guid AppId { get { return m_appId; } }

        public AppType AppType { get { return m_appType; } }

        public String Name { get { return m_name; } }

        /// <summary>
        /// Always true.
        /// </summary>
        public Boolean IsPreloaded { get { return true; } }

        public Boolean IsDisabled { get { return m_isDisabled; } }

        public IqPreloadedApp(Guid appId, AppType appType, String name, Boolean isDisabled)
        {
            m_appId = appId;
            m_appType = appType;
            m_name = name;
            m_isDisabled = isDisabled;
        }

        /// <summary>
        /// A copy of this app that is enabled
        /// </summary>
        public IqPreloadedApp ToEnabled()
        {
            return new IqPreloadedApp(m_appId, m_appType, m_name, false);
        }

        /// <summary>
        /// A copy of this app that is disabled
        /// </summary>
        public IqPreloadedApp ToDisabled()
        {
            return new IqPreloadedApp(m_appId, m_appType, m_name, true);
        }
    }
}
