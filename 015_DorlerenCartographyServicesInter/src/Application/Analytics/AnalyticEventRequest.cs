/*
 * Analytics event request that carries only the client info that describes the sender, with no
 * event payload.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;
    [DataContract]
    public class AnalyticEventRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo ClientInfo { get; set; }
    }
}
