/*
 * Plain IClientServiceRequest that holds only the client description and has no serialization
 * attributes.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    public class ClientServiceRequest : IClientServiceRequest
    {
        public Client ClientInfo { get; set; }
    }
}
