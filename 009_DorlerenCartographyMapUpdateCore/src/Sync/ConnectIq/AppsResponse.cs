using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq
{
    /// <summary>
    /// The apps installed on a device: its store apps, its preloaded apps, and the order the
    /// device lists them in.
    /// </summary>
    [DataContract]
    public class AppsResponse
    {
        [DataMember(Order = 0, Name = "StoreApps")]
        private readonly List<IqStoreApp> m_storeApps;

        [DataMember(Order = 1, Name = "PreloadedApps")]
        private readonly List<IqPreloadedApp> m_preloadedApps;

        [DataMember(Order = 2, Name = "OrderedAppIds")]
        private readonly List<Guid> m_orderedAppIds;

        /// <summary>
        /// Store apps on the device
        /// </summary>
        public ReadOnlyCollection<IqStoreApp> StoreApps { get { return m_storeApps.AsReadOnly(); } }

        /// <summary>
        /// Preloaded apps on the device
        /// </summary>
        public ReadOnlyCollection<IqPreloadedApp> PreloadedApps { get { return m_preloadedApps.AsReadOnly(); } }

        /// <summary>
        /// Ids of all the apps, in the device's order
        /// </summary>
        public ReadOnlyCollection<Guid> OrderedAppIds { get { return m_orderedAppIds.AsReadOnly(); } }

        /// <summary>
        /// Null collections become empty lists; the sequences are copied.
        /// </summary>
        public AppsResponse(IEnumerable<IqStoreApp> storeApps, IEnumerable<IqPreloadedApp> preloadedApps, IEnumerable<Guid> orderedAppIds)
        {
            m_storeApps = storeApps != null ? storeApps.ToList() : new List<IqStoreApp>();
            m_preloadedApps = preloadedApps != null ? preloadedApps.ToList() : new List<IqPreloadedApp>();
            m_orderedAppIds = orderedAppIds != null ? orderedAppIds.ToList() : new List<Guid>();
        }
    }
}
