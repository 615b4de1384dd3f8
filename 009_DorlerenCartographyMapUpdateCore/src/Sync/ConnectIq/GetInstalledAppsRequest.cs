/*
 * Carries the device argument for GetInstalledApps as a data contract. The constructor rejects a
 * null device, and the private readonly field is what gets serialized, under the member name
 * Device; data-contract deserialization does not run constructors, so a received request is not
 * checked that way.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq
{
    /// <summary>
    /// Arguments for GetInstalledApps.
    /// </summary>
    [DataContract]
    public class GetInstalledAppsRequest
    {
        [DataMember(Order = 0, Name = "Device")]
        private readonly CoreDeviceDto m_device;

        /// <summary>
        /// Device whose apps are wanted
        /// </summary>
        public CoreDeviceDto Device { get { return m_device; } }

        public GetInstalledAppsRequest(CoreDeviceDto device)
        {
            if (device == null) { throw new ArgumentNullException("device"); }

            m_device = device;
        }
    }
}
