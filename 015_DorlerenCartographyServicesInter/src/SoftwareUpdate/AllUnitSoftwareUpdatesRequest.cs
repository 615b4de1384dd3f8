using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.SoftwareUpdate
{
    /// <summary>
    /// Asks for every software update for a unit. The unit is described by its device XML text.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AllUnitSoftwareUpdatesRequest : IClientServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public string DorlerenDeviceXml { get; set; }
    }
}
