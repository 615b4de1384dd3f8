using System;
using System.Runtime.Serialization;
using System.Text;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Data Transfer Object that intentionally mirrors the functionality of SyncFileStatus. This
    /// exists so that services can easily communicate this type of information in a serializable way.
    /// </summary>
    [DataContract]
    public class CoreSyncFileStatusDto : IGLoggable, IExtensibleDataObject
    {
        /// <summary>
        /// Holds members from a newer contract version so they survive a round trip through this
        /// older type.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        #region Public properties

        /// <summary>
        /// Get a name to display for this file.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Get the FitDataType for this file.
        /// </summary>
        [DataMember]
        public FitDataType Type { get; set; }

        /// <summary>
        /// Get the state of this update.
        /// </summary>
        [DataMember]
        public CoreSyncFileState State { get; set; }

        /// <summary>
        /// Gets the current phase of this file transfer.
        /// </summary>
        [DataMember]
        public CoreSyncFilePhase Phase { get; set; }

        /// <summary>
        /// Get the progress of transferring this file.
        /// </summary>
        [DataMember]
        public double Progress { get; set; }

        /// <summary>
        /// Gets the total filesize of a file in KB.
        /// </summary>
        [DataMember]
        public long TotalKB { get; set; }

        /// <summary>
        /// Get the speed of the transfer (in KB/s)
        /// </summary>
        [DataMember]
        public double SpeedKBPS { get; set; }

        /// <summary>
        /// Get the exception that caused the file status error
        /// </summary>
        [DataMember]
        public CoreException Error { get; set; }

        /// <summary>
        /// Get the key that uniquely identifies this syncfile
        /// This should always be the catalog key, not the file name.
        /// </summary>
        [DataMember]
        public string UpdateKey { get; set; }

        /// <summary>
        /// Get or set the operation key that this file is a part of
        /// </summary>
        public string OperationKey { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the FileStatusDto class defaults.
        /// </summary>
        public CoreSyncFileStatusDto()
        {
            // Empty strings rather than null, so logging and ToString can use these fields
            // straight away.
            DisplayName = String.Empty;
            // A new status starts as not transferable, waiting, in the download phase, with no
            // progress and no error.
            Type = FitDataType.Invalid;
            State = CoreSyncFileState.Waiting;
            Phase = CoreSyncFilePhase.Download;
            Progress = 0.0;
            TotalKB = 0;
            SpeedKBPS = 0.0;
            Error = null;
            // OperationKey has no DataMember, so a deserialized instance never runs this
            // constructor and gets null instead.
            OperationKey = String.Empty;
            UpdateKey = String.Empty;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="other">The instance to copy.</param>
        public CoreSyncFileStatusDto(CoreSyncFileStatusDto other)
        {
            DisplayName = other.DisplayName;
            Type = other.Type;
            State = other.State;
            Phase = other.Phase;
            Progress = other.Progress;
            TotalKB = other.TotalKB;
            SpeedKBPS = other.SpeedKBPS;
            // Error is shared with the source instance, not cloned.
            Error = other.Error;
            OperationKey = other.OperationKey;
            UpdateKey = other.UpdateKey;
        }

        #endregion

        #region IExtensibleDataObject Interface Support

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Log the contents of this class using GLogger
        /// </summary>
        public void Log(GLogWriter writer)
        {
            // Writes every field, including OperationKey, even though OperationKey is not
            // serialized.
            writer.Log(DisplayName, "Name");
            writer.Log(Type, "Type");
            writer.Log(State, "State");
            writer.Log(Phase, "Phase");
            writer.Log(Progress, "Progress");
            writer.Log(TotalKB, "TotalKB");
            writer.Log(SpeedKBPS, "SpeedKBPS");
            writer.Log(Error, "Error");
            writer.Log(OperationKey, "OperationKey");
            writer.Log(UpdateKey, "UpdateKey");
        }

        /// <summary>
        /// String representation of this class.
        /// </summary>
        public override string ToString()
        {
            // Only name, type, state and phase appear here. Progress, size, speed and the keys are
            // left out to keep the text short.
            var sb = new StringBuilder();

            sb.Append("[Name=").Append(DisplayName).Append(", ");
            sb.Append("Type=").Append(Type).Append(", ");
            sb.Append("State=").Append(State).Append(", ");
            sb.Append("Phase=").Append(Phase).Append("]");

            return sb.ToString();
        }

        #endregion
    }

}
