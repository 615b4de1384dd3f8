/*
 * Request DTO that sends the client description with an application name and its current version
 * string, and satisfies IClientServiceRequest through ClientInfo.
 */
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;
using ProtoBufDto = Dorleren.Cartography.Services.Interface.ProtoBufService.Dto;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    [DataContract(IsReference = true)]
    public class ApplicationUpdateRequest : IClientServiceRequest
    {
        /// <summary>
        /// The Order values fix each member's place in the serialized contract, so renumbering them
        /// changes what existing peers read.
        /// </summary>
        [DataMember(Order = 1)]
        public ProtoBufDto.Common.Client ClientInfo { get; set; }

        [DataMember(Order = 2)]
        public string ApplicationName { get; set; }

        [DataMember(Order = 3)]
        public string CurrentVersion { get; set; }
    }
}
