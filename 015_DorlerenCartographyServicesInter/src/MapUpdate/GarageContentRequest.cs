using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    /// <summary>
    /// Asks for the garage items (vehicles, voices, collections) offered to every client.
    /// </summary>
    [DataContract(IsReference = true)]
    public class GarageContentRequest : IClientServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }
    }
}
