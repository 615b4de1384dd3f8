/*
 * Names a file to remove by Identifier, uses IsFileName to flag whether Identifier is a file name,
 * and records the file's size in bytes.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    [DataContract(IsReference = true)]
    public class FileToRemove
    {
        [DataMember(Order = 1)]
        public string Identifier { get; set; }

        [DataMember(Order = 2)]
        public bool IsFileName { get; set; }

        [DataMember(Order = 3)]
        public long SizeInBytes { get; set; }
    }
}
