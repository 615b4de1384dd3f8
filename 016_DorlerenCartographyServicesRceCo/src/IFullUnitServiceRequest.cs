using Dorleren.Cartography.Services.Rce.Core.Dto.Common;

namespace Dorleren.Cartography.Services.Rce.Core.Dto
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
