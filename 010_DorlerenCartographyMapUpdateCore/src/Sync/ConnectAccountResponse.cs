/*
 * Maps the account-connection reply, whose details sit in a nested "account" JSON object, onto
 * user id, name and email properties.
 */
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    public class ConnectAccountResponse
    {
        /// <summary>
        /// Stays null when the reply has no "account" object.
        /// </summary>
        [JsonProperty("account")]
        public ConnectAccountResponseDetails Account { get; set; }
    }

    public class ConnectAccountResponseDetails
    {
        [JsonProperty("userid")]
        public long UserId { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
