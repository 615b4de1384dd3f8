using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq
{
    /// <summary>
    /// Arguments for UpdateInstalledAppsAndOrder.
    /// Could include many parameters
    /// </summary>
    [DataContract]
    public class UpdateInstalledAppsRequest
    {
        /// <summary>
        /// The wire names are fixed here, so renaming these fields does not change the contract.
        /// Order keeps the member sequence stable.
        /// </summary>
        [DataMember(Order = 0, Name = "Device")]
        private readonly CoreDeviceDto m_device;

        [DataMember(Order = 1, Name = "StoreApps")]
        private readonly List<IqStoreApp> m_storeApps;

        [DataMember(Order = 2, Name = "PreloadedApps")]
        private readonly List<IqPreloadedApp> m_preloadedApps;

        [DataMember(Order = 3, Name = "OrderedAppIds")]
        private readonly List<Guid> m_orderedAppIds;

        /// <summary>
        /// Device to update
        /// </summary>
        public CoreDeviceDto Device { get { return m_device; } }

        /// <summary>
        /// Store apps to install and update
        /// </summary>
        public ReadOnlyCollection<IqStoreApp> StoreApps { get { return m_storeApps.AsReadOnly(); } }

        /// <summary>
        /// Preloaded apps to keep on the device
        /// </summary>
        public ReadOnlyCollection<IqPreloadedApp> PreloadedApps { get { return m_preloadedApps.AsReadOnly(); } }

        /// <summary>
        /// Order to post apps in
        /// </summary>
        public ReadOnlyCollection<Guid> OrderedAppIds { get { return m_orderedAppIds.AsReadOnly(); } }

        /// <summary>
        /// Constructs an instance with the given parameters
        /// </summary>
        /// <param name="device">Value for Device property</param>
        /// <param name="storeApps">Value for StoreApps property</param>
        /// <param name="preloadedApps">Value for PreloadedApps property</param>
        /// <param name="orderedAppIds">Value for OrderedAppIds property</param>
        public UpdateInstalledAppsRequest(CoreDeviceDto device, IEnumerable<IqStoreApp> storeApps, IEnumerable<IqPreloadedApp> preloadedApps, IEnumerable<Guid> orderedAppIds)
        {
            // A device is required. The app collections are optional.
            if (device == null) { throw new ArgumentNullException("device"); }

            m_device = device;
            // Null collections become empty lists, so the read-only views never see null. ToList
            // copies the sequence, so later changes by the caller do not reach this request.
            m_storeApps = storeApps != null ? storeApps.ToList() : new List<IqStoreApp>();
            m_preloadedApps = preloadedApps != null ? preloadedApps.ToList() : new List<IqPreloadedApp>();
            m_orderedAppIds = orderedAppIds != null ? orderedAppIds.ToList() : new List<Guid>();
        }
    }
}
