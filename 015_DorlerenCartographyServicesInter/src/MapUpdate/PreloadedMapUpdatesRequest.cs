/*
 * Map update query that adds an IsUserInteractive flag to the client and basic unit fields of a
 * basic unit request, and implements IBasicUnitServiceRequest.
 */
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;
using ProtoBufDto = Dorleren.Cartography.Services.Interface.ProtoBufService.Dto;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    [DataContract(IsReference = true)]
    public class PreloadedMapUpdatesRequest : IBasicUnitServiceRequest
    {
        [DataMember(Order = 1)]
        public ProtoBufDto.Common.Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public ProtoBufDto.Common.BasicUnitInfo BasicUnitInfo { get; set; }
        
        /// <summary>
        /// As a plain bool, this flag defaults to false when the sender leaves it unset.
        /// </summary>
        [DataMember(Order = 3)]
        public bool IsUserInteractive { get; set; }
    }
}
