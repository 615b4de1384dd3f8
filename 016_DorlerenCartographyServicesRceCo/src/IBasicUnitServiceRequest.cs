using Dorleren.Cartography.Services.Rce.Core.Dto.Common;

namespace Dorleren.Cartography.Services.Rce.Core.Dto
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
