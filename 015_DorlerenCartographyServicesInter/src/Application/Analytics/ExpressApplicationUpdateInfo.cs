/*
 * Records a version change of one application component as old and new version strings;
 * ExpressUpdateStageEndedEvent carries it in AppUpdateInfo.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;
    [DataContract]
    public class ExpressApplicationUpdateInfo
    {
        [DataMember(Order = 1)]
        public string Component { get; set; }

        [DataMember(Order = 2)]
        public string OldVersion { get; set; }

        [DataMember(Order = 3)]
        public string NewVersion { get; set; }
    }
}
