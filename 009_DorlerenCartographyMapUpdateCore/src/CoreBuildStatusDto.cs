/*
 * Records the state of an update's build stage for data contract transfer, and logs it after its
 * base stage status. A new status starts as Queued. Only Building and Verifying count as active,
 * so Queued and every other state give IsActive false.
 */
using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Status of an update's build stage.
    /// </summary>
    [DataContract]
    public class CoreBuildStatusDto : CoreUpdateStageStatusDto, IGLoggable
    {
        [DataMember]
        public CoreBuildState State { get; set; }

        /// <summary>
        /// Building and verifying are active.
        /// </summary>
        public override bool IsActive
        {
            get { return State == CoreBuildState.Building || State == CoreBuildState.Verifying; }
        }

        public CoreBuildStatusDto()
        {
            State = CoreBuildState.Queued;
        }

        public override void Log(GLogWriter writer)
        {
            base.Log(writer);
            writer.Log("[CoreBuildStatusDto]");
            writer.Log(State, "State");
        }
    }
}
