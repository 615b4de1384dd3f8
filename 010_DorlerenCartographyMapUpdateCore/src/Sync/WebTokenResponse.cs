/*
 * Maps the reply to a web token exchange. Numeric fields are nullable, so an absent or null JSON
 * value stays null rather than zero, and the three dates are kept as unparsed strings.
 */
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    /// <summary>
    /// response from the web token exchange request.
    /// </summary>
    public class WebTokenResponse
    {
        [JsonProperty("webToken")]
        public string WebToken { get; set; }
        [JsonProperty("consumerId")]
        public long? ConsumerId { get; set; }
        [JsonProperty("userProfileId")]
        public long? UserProfileId { get; set; }
        /// <summary>
        /// Date strings are not parsed here.
        /// </summary>
        [JsonProperty("createDate")]
        public string CreateDate { get; set; }
        [JsonProperty("expireDate")]
        public string ExpireDate { get; set; }
        [JsonProperty("lastUsedDate")]
        public string LastUsedDate { get; set; }
        [JsonProperty("usageCount")]
        public long? UsageCount { get; set; }
    }
}
