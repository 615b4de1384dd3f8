using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.MapUpdate.CoreService.RemoteService
{
    /// <summary>
    /// Public field, serialized by Json.NET under the name basicUnit.
    /// </summary>
    public class ExampleRequestDto
    {
        /// <summary>
        /// All requests that involve device information must provide the originating device.
        /// </summary>
        public BasicUnitInfo basicUnit;
    }
}
