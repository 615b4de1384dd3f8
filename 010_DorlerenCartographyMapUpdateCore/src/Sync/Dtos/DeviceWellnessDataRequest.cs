/*
 * Defines the JSON request body that sends a device's wellness display settings. The body carries
 * two copies of the same screen-flag shape, one for visible screens and one for enabled screens.
 * JsonProperty names set the wire keys, so C# names can differ.
 */
using System;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Dtos
{
    public class DeviceWellnessDataRequest 
    {
        /// <summary>
        /// Serialized as "deviceId", not "UnitId".
        /// </summary>
        [JsonProperty("deviceId")]
        public long UnitId { get; set; }
        [JsonProperty("timeFormat")]
        public long TimeFormat { get; set; }
        [JsonProperty("measurementUnits")]
        public long MeasurementUnits { get; set; }
        [JsonProperty("visibleScreens")]
        public DeviceWellnessScreens VisibleScreens { get; set; }
        [JsonProperty("enabledScreens")]
        public DeviceWellnessScreens EnabledScreens { get; set; }
    }

    /// <summary>
    /// Each property maps to one "page_" key.
    /// </summary>
    public class DeviceWellnessScreens 
    {
        [JsonProperty("page_distance")]
        public bool Distance { get; set; }
        [JsonProperty("page_time")]
        public float Time { get; set; }
        [JsonProperty("page_heartrate")]
        public float HeartRate { get; set; }
        [JsonProperty("page_steps_goal")]
        public bool StepsGoal { get; set; }
        [JsonProperty("page_calories")]
        public DateTime Calories { get; set; }
        [JsonProperty("page_steps")]
        public bool Steps { get; set; }
    }

}
