using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    /// <summary>
    /// response for device message request.
    /// </summary>
    public class GetDeviceMessagesResponse : IJsonMetaObject
    {
        /// <summary>
        /// Service host of the messages.
        /// </summary>
        [JsonProperty("serviceHost")]
        public string ServiceHost { get; set; }

        /// <summary>
        /// Messages for device.
        /// </summary>
        [JsonProperty("messages")]
        public List<DeviceMessage> Messages { get; set; }

        /// <summary>
        /// Converts meta-object to concrete types.
        /// </summary>
        public object ConvertToConcrete()
        {
            var newMessages = new List<DeviceMessage>();
            // Messages must not be null, because a reply without the messages array throws here.
            // Each converted item must be a DeviceMessage.
            foreach (var item in Messages)
            {
                newMessages.Add((DeviceMessage)item.ConvertToConcrete());
            }
            Messages = newMessages;

            // Returns itself so CoreJsonDelegate can cast the result back to the response type.
            return this;
        }
    }
}
