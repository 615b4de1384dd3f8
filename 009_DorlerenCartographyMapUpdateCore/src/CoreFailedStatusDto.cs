/*
 * Records a failed update stage: which stage failed, alongside the Exception inherited from the
 * stage status base. IsActive is always false. Log chains to the base first, and ToString gives a
 * short summary.
 */
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    public class CoreFailedStatusDto : CoreUpdateStageStatusDto, IGLoggable
    {
        [DataMember]
        public CoreUpdateStage FailedStage { get; set; }

        public override bool IsActive
        {
            get { return false; }
        }

        public CoreFailedStatusDto()
        {
            // Default failed stage is Available until set.
            FailedStage = CoreUpdateStage.Available;
        }
        public CoreFailedStatusDto(CoreFailedStatusDto other)
            : base(other)
        {
            FailedStage = other.FailedStage;
        }

        public override void Log(GLogWriter writer)
        {
            base.Log(writer);
            writer.Log("[CoreFailedStatusDto]");
            writer.Log(FailedStage, "FailedStage");
        }

        /// <summary>
        /// With no exception the message part is empty: "[FailedStage=Available, Exception=]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("[FailedStage={0}, Exception={1}]", FailedStage, Exception == null ? string.Empty : Exception.Message);
        }
    }
}
