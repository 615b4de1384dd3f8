using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Data Transfer Object that intentionally mirrors the functionality of SyncStatus. This
    /// exists so that services can easily communicate this type of information in a serializable way.
    /// </summary>
    [DataContract]
    public class CoreSyncStatusDto : IGLoggable, IExtensibleDataObject
    {
        /// <summary>
        /// Holds members from a newer contract version so they survive a round trip through this
        /// older type.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        /// <summary>
        /// The Dorleren unit ID for that status.
        /// </summary>
        [DataMember]
        public long UnitID { get; set; }

        /// <summary>
        /// Type of upload (being pushed to unit or pulled from the unit)
        /// </summary>
        [DataMember]
        public CoreSyncType Type { get; set; }

        /// <summary>
        /// Total progress of transferring the files in this sync.
        /// </summary>
        [DataMember]
        public double TotalProgress { get; set; }

        /// <summary>
        /// Get and set the FileStatusDtos for the files associated with this sync.
        /// </summary>
        [DataMember]
        public List<CoreSyncFileStatusDto> Files { get; set; }

        /// <summary>
        /// The error code of the sync operation.
        /// </summary>
        [DataMember]
        public CoreSyncErrorCode ErrorCode { get; set; }

        /// <summary>
        /// Is this sync operation finished? There are two cases in which this can be false;
        ///   Transfer is still ongoing
        ///   Sync operation encountered a recoverable issue, and is wating for user action to complete
        /// </summary>
        [DataMember]
        public bool Finished { get; set; }

        /// <summary>
        /// Get the overall state of the sync operation.
        /// </summary>
        [DataMember]
        public CoreSyncState State { get; set; }

        /// <summary>
        /// This key can be used to uniquely identify the sync in concurrent in memory dictionaries
        /// </summary>
        public string Key
        {
            // Built fresh on every read from UnitID, Type and OperationKey, so changing any of
            // them changes the key. Example: unit 42, SyncDownload and no operation key give
            // "SYNC-42-SyncDownload".
            get { return MakeKey(UnitID, Type, OperationKey); }
        }

        /// <summary>
        /// This key can be used to uniquely identify the sync in concurrent in memory dictionaries
        /// </summary>
        [DataMember]
        public string OperationKey { get; set; }

        /// <summary>
        /// Get or set the unhandled exception that caused the failure.
        /// </summary>
        public Exception Error { get; set; }
        #region IExtensibleDataObject Interface Support

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }
        #endregion


        #region Public methods

        /// <summary>
        /// Generate a new key for this status object.
        /// </summary>
        /// <param name="unitID">The id of the unit being synced with.</param>
        /// <param name="type">The type of the sync operation.</param>
        /// <returns>A new key derrived from UnitId and type</returns>
        public static string MakeKey(long unitID, CoreSyncType type, string opKey)
        {
            // Only null drops the third segment. An empty operation key still adds a trailing "-",
            // as in "SYNC-42-SyncDownload-".
            if (opKey == null)
            {
                return string.Format("SYNC-{0}-{1}", unitID, type);
            }

            return string.Format("SYNC-{0}-{1}-{2}", unitID, type, opKey);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the CoreSyncStatusDto class with defaults.
        /// </summary>
        public CoreSyncStatusDto()
        {
            UnitID = 0;
            Type = CoreSyncType.SyncDownload;
            TotalProgress = 0.0;
            // Starts with an empty list so callers can add files without a null check. A
            // deserialized instance skips this constructor, so its list comes only from the wire.
            Files = new List<CoreSyncFileStatusDto>();
            Finished = false;
            ErrorCode = CoreSyncErrorCode.None;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="other">The instance to copy.</param>
        public CoreSyncStatusDto(CoreSyncStatusDto other)
        {
            UnitID = other.UnitID;
            Type = other.Type;
            TotalProgress = other.TotalProgress;
            // Makes a new list, but it holds the same file status objects as the source.
            Files = new List<CoreSyncFileStatusDto>(other.Files);
            Finished = other.Finished;
            ErrorCode = other.ErrorCode;
            State = other.State;
            OperationKey = other.OperationKey;
        }

        #endregion

        /// <summary>
        /// Log the contents of this class using GLogger
        /// </summary>
        public void Log(GLogWriter writer)
        {
            // Error and OperationKey are not written to the log.
            writer.Log(UnitID, "UnitID");
            writer.Log(Type, "SyncType");
            writer.Log(TotalProgress, "State");
            writer.Log(Files, "Files");
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append("[UnitID=").Append(UnitID).Append(", ");
            sb.Append("SyncType=").Append(Type).Append(", ");
            sb.Append("TotalProgress=").Append(TotalProgress).Append(", ");
            // A List has no ToString override, so this prints its type name and not its contents.
            sb.Append("Files=").Append(Files).Append("]");

            return sb.ToString();
        }
    }

}
