namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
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
