/*
 * A chunk of file content: a byte array paired with the Offset it is associated with.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common
{
    [DataContract(IsReference = true)]
    public class FileSegment
    {
        public FileSegment()
        {
            // Because Data starts as an empty array rather than null, a freshly constructed
            // segment can be read without a null check.
            Data = new byte[0];
        }

        [DataMember(Order = 1)]
        public long Offset { get; set; }

        [DataMember(Order = 2)]
        public byte[] Data { get; set; }
    }
}
