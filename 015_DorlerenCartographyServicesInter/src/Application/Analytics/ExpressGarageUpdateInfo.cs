/*
 * Identifies a garage content item in an update stage by numeric id, content type string, featured
 * flag and display name.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExpressGarageUpdateInfo
    {
        [DataMember(Order = 1)]
        public int Id { get; set; }

        [DataMember(Order = 2)]
        public string ContentType { get; set; }

        [DataMember(Order = 3)]
        public bool IsFeatured { get; set; }

        [DataMember(Order = 4)]
        public string DisplayName { get; set; }
    }
}
