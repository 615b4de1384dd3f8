/*
 * Describes a software update for one part number as old and new version strings plus a display
 * name; ExpressUpdateStageEndedEvent holds it as SoftwareUpdateInfo.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExpressSoftwareUpdateInfo
    {
        [DataMember(Order = 1)]
        public string PartNumber { get; set; }

        [DataMember(Order = 2)]
        public string OldVersion { get; set; }

        [DataMember(Order = 3)]
        public string NewVersion { get; set; }

        [DataMember( Order = 4 )]
        public string DisplayName { get; set; }
    }
}
