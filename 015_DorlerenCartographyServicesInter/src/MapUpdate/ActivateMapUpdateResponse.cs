using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    /// <summary>
    /// The unlock for the selected content, plus one FileUnlockInfo per additional content part
    /// number. Either the unlock code or the Gma may be null.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ActivateMapUpdateResponse
    {
        [DataMember(Order = 1)]
        public string PrimaryUnlock { get; set; }

        [DataMember(Order = 2)]
        public byte[] PrimaryGma { get; set; }

        [DataMember(Order = 3)]
        public List<FileUnlockInfo> FileUnlocks { get; set; }
    }
}
