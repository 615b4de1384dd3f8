/*
 * Holds the settings an update starts with, which is only its priority for now, and serializes as
 * a data contract that may arrive as the derived map-update options type.
 */
using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Options a caller starts an update with. Map updates take CoreMapUpdateOptionsDto.
    /// </summary>
    [DataContract]
    [KnownType(typeof(CoreMapUpdateOptionsDto))]
    public class CoreUpdateOptionsDto : IGLoggable, IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionDataObjectValue;

        [DataMember]
        public CoreUpdatePriority Priority { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        public CoreUpdateOptionsDto()
        {
            // A new instance asks for automatic priority unless the caller sets one.
            Priority = CoreUpdatePriority.Auto;
        }

        public CoreUpdateOptionsDto(CoreUpdateOptionsDto other)
        {
            // Only Priority is copied; the copy's ExtensionData starts unset.
            Priority = other.Priority;
        }

        public virtual void Log(GLogWriter writer)
        {
            writer.Log(Priority, "Priority");
        }
    }
}
