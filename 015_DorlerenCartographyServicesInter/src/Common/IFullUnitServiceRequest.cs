namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    /// <summary>
    /// Interface to mark request with FullUnitInfo present
    /// </summary>
    public interface IFullUnitServiceRequest : IClientServiceRequest
    {
        /// <summary>
        /// Gets the FullUnitInfo
        /// </summary>
        FullUnitInfo FullUnitInfo { get; }
    }
}
