/*
 * Pairs the reply to a device-retired-status request with the body sent in that request.
 */
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Dtos
{
    /// <summary>
    /// response for SetDeviceRetiredStatus request.
    /// </summary>
    public class SetDeviceRetiredStatusResponse
    {
        /// <summary>
        /// Returned alongside the echoed device status.
        /// </summary>
        [JsonProperty("activeInd")]
        public int ActiveInd { get; set; }

        [JsonProperty("deviceStatus")]
        public string DeviceStatus { get; set; }
    }

    /// <summary>
    /// Request body that sends only the new status under "deviceStatus".
    /// </summary>
    public class SetDeviceRetiredBody
    {
        [JsonProperty("deviceStatus")]
        public string DeviceStatus { get; set; }
    }

}
