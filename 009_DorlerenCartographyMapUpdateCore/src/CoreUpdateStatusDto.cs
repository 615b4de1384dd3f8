using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Data Transfer Object that intentionally mirrors the functionallity o UpdateStatus. This
    /// exists so that services can easily communicate this type of information in a serializable way 
    /// The dedicated sync client also holds a reference to a dto we can use to really use, but here
    /// we avoid Equals, ToString and GetHashCode, since they just add noise.
    /// </summary>
    [DataContract]
    public class CoreUpdateStatusDto : IGLoggable, IExtensibleDataObject
    {
        /// <summary>
        /// Holds members from a newer contract version so they survive a round trip through this
        /// older type.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        #region Public properties
        /// <summary>
        /// Get the stage of the currently executing operation.
        /// </summary>
        [DataMember]
        public CoreUpdateStage Stage { get; set; }

        /// <summary>
        /// Get a value indicating additional steps taken to qualify the status of a given <see cref="CoreUpdateStage"/>
        /// </summary>
        [DataMember]
        public CoreUpdateStageStatusDto StageStatus { get; set; }

        /// <summary>
        /// Indicates whether a status indicates a current operation is still active
        /// </summary>
        public bool IsActive 
        {
            get
            {
                // Only Downloading and Building count as active. Complete and Failed do not.
                return (Stage == CoreUpdateStage.Downloading || Stage == CoreUpdateStage.Building);
            }
        }

        /// <summary>
        /// Indicates the operation has been initiated once it reaches complete or failed
        /// </summary>
        public bool HasStarted
        {
            get
            {
                // True for the active stages and for both end stages. Available is false.
                return (Stage == CoreUpdateStage.Downloading
                        || Stage == CoreUpdateStage.Building
                        || Stage == CoreUpdateStage.Complete
                        || Stage == CoreUpdateStage.Failed);
            }
        }

        #endregion

        #region IExtensibleDataObject Interface Support 

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the UpdateStatusDto class with defaults.
        /// </summary> 
        public CoreUpdateStatusDto()
        {
            // A new status is Available, with no stage status.
            Stage = CoreUpdateStage.Available;
            StageStatus = null;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">The instance to copy</param>
        public CoreUpdateStatusDto(CoreUpdateStatusDto other)
        {
            Stage = other.Stage;
            // The stage status object is shared with the source, not cloned.
            StageStatus = other.StageStatus;
        }

        /// <summary>
        /// Log the info about the given instance.
        /// </summary>
        /// <param name="writer">The writer to use to log this instance.</param>
        public virtual void Log(GLogWriter writer)
        {
            writer.Log(Stage, "Stage");
            writer.Log(StageStatus, "StageStatus");
            // IsActive is derived from Stage, so it is logged for reading convenience, not as
            // separate state.
            writer.Log(IsActive, "IsActive");
        }
    }
}
