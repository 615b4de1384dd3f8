using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    /// <summary>
    /// Reply to a device registration: the OAuth consumer and token the device uses on its own
    /// (wifi), the device's status, and the error when the registration was refused.
    /// </summary>
    public class RegisterDeviceResponse
    {
        [JsonProperty("consumer")]
        public string Consumer { get; set; }

        [JsonProperty("secret")]
        public string Secret { get; set; }

        [JsonProperty("oauthToken")]
        public string OAuthToken { get; set; }

        [JsonProperty("oauthTokenSecret")]
        public string OAuthTokenSecret { get; set; }

        /// <summary>
        /// For example "retired".
        /// </summary>
        [JsonProperty("deviceStatus")]
        public string DeviceStatus { get; set; }

        [JsonProperty("hybrid")]
        public bool IsHybrid { get; set; }

        /// <summary>
        /// Null when the registration went through.
        /// </summary>
        [JsonProperty("error")]
        public RegisterDeviceErrorResponse Error { get; set; }
    }
}
