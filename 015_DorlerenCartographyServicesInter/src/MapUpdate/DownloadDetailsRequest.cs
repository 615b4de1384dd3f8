using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    /// <summary>
    /// Asks for the downloadable content of one map update, named by its PartNumber.
    /// </summary>
    [DataContract(IsReference = true)]
    public class DownloadDetailsRequest : IFullUnitServiceRequest
    {
        [DataMember(Order = 1)]
        public Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public FullUnitInfo FullUnitInfo { get; set; }

        [DataMember(Order = 3)]
        public string PartNumber { get; set; }
    }
}
