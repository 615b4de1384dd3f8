/*
 * Reports the download stage of an update to clients. It adds download state, progress, speed and
 * KB counts to the common stage status, and all of these are serialized as data members. A new
 * status starts queued with all numbers at zero. The copy constructor passes the other status to
 * the base first, then copies these fields, and Log writes in the same order.
 */
using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Status of an update's download stage. Progress runs from 0 to 1; sizes are in KB, SpeedKB
    /// in KB per second. ValidKB counts the files found complete without downloading them again.
    /// </summary>
    [DataContract]
    public class CoreDownloadStatusDto : CoreUpdateStageStatusDto, IGLoggable
    {
        [DataMember]
        public CoreDownloadState State { get; set; }
        [DataMember]
        public double Progress { get; set; }
        [DataMember]
        public double SpeedKB { get; set; }
        [DataMember]
        public long TotalKB { get; set; }
        [DataMember]
        public long TransferredKB { get; set; }
        [DataMember]
        public long ValidKB { get; set; }
        [DataMember]
        public bool HasConnection { get; set; }

        /// <summary>
        /// Preparing, downloading and verifying are active; queued, complete and failed are not.
        /// </summary>
        public override bool IsActive
        {
            get
            {
                // Only State decides this, so a status with Progress 1 still counts as active
                // while State is Downloading.
                return State == CoreDownloadState.Preparing
                    || State == CoreDownloadState.Downloading
                    || State == CoreDownloadState.Verifying;
            }
        }

        public CoreDownloadStatusDto()
        {
            State = CoreDownloadState.Queued;
            Progress = 0;
            SpeedKB = 0;
            TotalKB = 0;
            TransferredKB = 0;
            ValidKB = 0;
            // A fresh status does not report a lost connection until something sets this to false.
            HasConnection = true;
        }

        /// <summary>
        /// Other must not be null, since its fields are read directly.
        /// </summary>
        public CoreDownloadStatusDto(CoreDownloadStatusDto other)
            : base(other)
        {
            State = other.State;
            Progress = other.Progress;
            SpeedKB = other.SpeedKB;
            TotalKB = other.TotalKB;
            TransferredKB = other.TransferredKB;
            ValidKB = other.ValidKB;
            HasConnection = other.HasConnection;
        }

        public override void Log(GLogWriter writer)
        {
            base.Log(writer);
            // This header marks where the base fields end and the download fields begin in the
            // log.
            writer.Log("[CoreDownloadStatusDto]");
            writer.Log(State, "State");
            writer.Log(Progress, "Progress");
            writer.Log(SpeedKB, "SpeedKB");
            writer.Log(TotalKB, "TotalKB");
            writer.Log(TransferredKB, "TransferredKB");
            writer.Log(ValidKB, "ValidKB");
            writer.Log(HasConnection, "HasConnection");
        }
    }
}
