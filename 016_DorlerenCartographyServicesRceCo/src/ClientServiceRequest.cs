/*
 * Plain IClientServiceRequest holder that has no data contract attributes.
 */
using Dorleren.Cartography.Services.Rce.Core.Dto.Common;

namespace Dorleren.Cartography.Services.Rce.Core.Dto
{
    public class ClientServiceRequest : IClientServiceRequest
    {
        public Client ClientInfo { get; set; }
    }
}
