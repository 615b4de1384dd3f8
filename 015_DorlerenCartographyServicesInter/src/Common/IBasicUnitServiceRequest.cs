namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    /// <summary>
    /// Interface to mark request with BasicUnitInfo present
    /// </summary>
    public interface IBasicUnitServiceRequest : IClientServiceRequest
    {
        /// <summary>
        /// Gets the BasicUnitInfo
        /// </summary>
        BasicUnitInfo BasicUnitInfo { get; }
    }
}
