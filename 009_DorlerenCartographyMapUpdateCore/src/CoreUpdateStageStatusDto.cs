/*
 * Abstract base for the status of one update stage, holding an optional CoreException. The
 * download, build and failed subclasses each define IsActive. ExtensionData keeps undeclared
 * members across serialization. Log writes the Exception, and subclass overrides call it before
 * adding their own fields.
 */
using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    [KnownType(typeof(CoreDownloadStatusDto))]
    [KnownType(typeof(CoreBuildStatusDto))]
    [KnownType(typeof(CoreFailedStatusDto))]
    [KnownType(typeof (Exception))]
    public abstract class CoreUpdateStageStatusDto : IGLoggable, IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionDataObjectValue;

        [DataMember]
        public CoreException Exception { get; set; }

        public abstract bool IsActive { get; }

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        public CoreUpdateStageStatusDto()
        {
            Exception = null;
        }

        /// <summary>
        /// Copies only Exception; ExtensionData is not carried over to the new instance.
        /// </summary>
        public CoreUpdateStageStatusDto(CoreUpdateStageStatusDto other)
        {
            Exception = other.Exception;
        }

        public virtual void Log(GLogWriter writer)
        {
            writer.Log(Exception, "Exception");
        }
    }
}
