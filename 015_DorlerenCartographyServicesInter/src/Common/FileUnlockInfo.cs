/*
 * Holds a part number, an unlock string and a byte array named Gma, serialized in that order.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    [DataContract(IsReference = true)]
    public class FileUnlockInfo
    {
        [DataMember(Order = 1)]
        public string PartNumber { get; set; }

        [DataMember(Order = 2)]
        public string Unlock { get; set; }

        [DataMember(Order = 3)]
        public byte[] Gma { get; set; }
    }
}
