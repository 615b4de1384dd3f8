using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Dto for exposing all update details to consumers.
    /// </summary>
    [DataContract]
    public class CoreUpdateDetailsDto : IGLoggable, IExtensibleDataObject
    {
        #region Properties
        /// <summary>
        /// Gettor: The update
        /// </summary>
        [DataMember]
        public CoreUpdateDto Update { get; set; }

        /// <summary>
        /// Gettor: Progress and status details
        /// </summary>
        [DataMember]
        public CoreUpdateStatusDto Status { get; set; }

        /// <summary>
        /// Gettor: Options the caller would like to use for further actions
        /// </summary>
        [DataMember]
        public CoreUpdateOptionsDto Options { get; set; }
        #endregion

        #region IExtensibleDataObject
        /// <summary>
        /// Holds members from a newer contract version so they survive a round trip through this
        /// older type.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        /// <summary>
        /// Used by WCF data to add serializable objects
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        #endregion

        #region IGLoggable Implementation

        /// <summary>
        /// Serializes all members in an order that supports diagnostic troubleshooting
        /// </summary>
        /// <param name="writer">The GLogWriter</param>
        public void Log(GLogWriter writer)
        {
            // The update comes first, then its status, then the caller's options. Any of them may
            // be null because no constructor sets them.
            writer.Log(Update, "Update");
            writer.Log(Status, "Status");
            writer.Log(Options, "Options");
        }

        #endregion
    }
}
