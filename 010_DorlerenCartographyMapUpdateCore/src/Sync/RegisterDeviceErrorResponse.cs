using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    /// <summary>
    /// Description: This object represents a 419 response that a client would receive when an error has occurred during registration.
    /// </summary>
    /// <example>{"code":psu-10001,"message":"PSU specific validation error message"}</example>
    public class RegisterDeviceErrorResponse
    {
        /// <summary>
        /// Required. The unsigned 16-bit code of the 419 response.
        /// </summary>
        [JsonProperty("code")]
        public long Code { get; set; }

        /// <summary>
        /// Required. The textual description of the error sent back to client.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Required. Type of error type (device_conflict/username_conflict)
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Required. Additional actions, overrides, the client can take to complete the registration.
        /// </summary>
        [JsonProperty("overrides")]
        public Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.RegistrationOverrideOptions[] Overrides { get; set; }

        /// <summary>
        /// Optional. The device that the device conflicts with if deviceConflict error has been returned. 
        /// </summary>
        [JsonProperty("device")]
        public CurrentTrackerRegisterErrorResponse CurrentTracker { get; set; }
    }

    /// <summary>
    /// Description: This object represents the device information of response that a client would receive when an error has occurred during registration.
    /// </summary>
    /// <example>{"deviceId":3245,"displayName":" smells of originality"}</example>
    public class CurrentTrackerRegisterErrorResponse
    {
        /// <summary>
        /// Required. Long that is the devices unique id from Basecamp.
        /// </summary>
        [JsonProperty("deviceId")]
        public long UnitId { get; set; }

        /// <summary>
        /// Required. Onscreen string that has limited special chractors in it. Displayed in Basecamp.
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }
}
