using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    /// <summary>
    /// Activates a map update for a unit and asks for the unlocks of PartNumbersToInstall.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ActivateMapUpdateRequest : IFullUnitServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public FullUnitInfo FullUnitInfo { get; set; }

        [DataMember(Order = 3)]
        public MapUpdateInfo UpdateInfo { get; set; }

        [DataMember(Order = 4)]
        public List<string> PartNumbersToInstall { get; set; }
    }
}
