/*
 * One key/value string pair describing a computer capability, sent as a list by
 * ComputerCapabilityRequest.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;
    [DataContract]
    public class ComputerCapability
    {
        [DataMember(Order = 1)]
        public string Key { get; set; }
        [DataMember(Order = 2)]
        public string Value { get; set; }
    }
}
