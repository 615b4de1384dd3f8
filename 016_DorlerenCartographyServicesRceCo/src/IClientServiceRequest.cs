using Dorleren.Cartography.Services.Rce.Core.Dto.Common;

namespace Dorleren.Cartography.Services.Rce.Core.Dto
{
    /// <summary>
    /// Interface to mark request with client data present
    /// </summary>
    public interface IClientServiceRequest
    {
        /// <summary>
        /// Gets the client info
        /// </summary>
        Client ClientInfo { get; }
    }
}
