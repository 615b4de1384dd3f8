/*
 * Reports the end of one stage of one update. UpdateKey and UpdateType identify the update, one of
 * four detail slots (application, software, map, garage) describes what was updated, and Stage
 * says which stage ended. DownloadInfo, BuildInfo and InstallInfo hold per-stage detail alongside
 * shared timing, result, error and unit info.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExpressUpdateStageEndedEvent
    {
        [DataMember(Order=1)]
        public string UpdateKey { get; set; }

        /// <summary>
        /// Nothing in this class ties UpdateType to which detail slot is filled; slots that are not
        /// used stay null.
        /// </summary>
        [DataMember(Order=2)]
        public ExpressUpdateType UpdateType { get; set; }

        [DataMember(Order=3)]
        public ExpressApplicationUpdateInfo AppUpdateInfo { get; set; }

        [DataMember(Order=4)]
        public ExpressSoftwareUpdateInfo SoftwareUpdateInfo { get; set; }

        [DataMember(Order=5)]
        public ExpressMapUpdateInfo MapUpdateInfo { get; set; }

        [DataMember(Order=6)]
        public ExpressGarageUpdateInfo GarageUpdateInfo { get; set; }

        [DataMember(Order=7)]
        public AnalyticUnitInfo UnitInfo { get; set; }

        [DataMember(Order=8)]
        public Duration Duration { get; set; }

        [DataMember(Order=9)]
        public ExpressActionResult Result { get; set; }

        [DataMember(Order=10)]
        public ErrorInfo Error { get; set; }

        /// <summary>
        /// The class does not require that only the InfO matching this stage, out of DownloadInfo,
        /// BuildInfo and InstallInfo, be set; the sender decides which to fill.
        /// </summary>
        [DataMember(Order=11)]
        public ExpressUpdateStage Stage { get; set; }

        [DataMember(Order=12)]
        public ExpressDownloadInfo DownloadInfo { get; set; }

        [DataMember(Order=13)]
        public ExpressBuildInfo BuildInfo { get; set; }

        [DataMember(Order=14)]
        public ExpressInstallInfo InstallInfo { get; set; }

        [DataMember(Order=15)]
        public string ComponentName { get; set; }

        [DataMember(Order=16)]
        public string ComponentVersion { get; set; }
    }
}
