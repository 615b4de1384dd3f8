/*
 * Reports a computer's capabilities as a list of key/value pairs, sent together with the client
 * info.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    [DataContract]
    public class ComputerCapabilityRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo ClientInfo { get; set; }

        /// <summary>
        /// Order jumps from 1 to 10, leaving 2 to 9 free; existing numbers must stay as they are to
        /// keep serialized data readable.
        /// </summary>
        [DataMember(Order = 10)]
        public List<ComputerCapability> ComputerCapabilities { get; set; }
    }
}
