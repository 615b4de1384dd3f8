/*
 * Holds a collected log payload as raw bytes plus a flag saying whether any logs were found,
 * exchanged through the data contract serializer.
 */
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    public class CoreLogCollectorResults : IExtensibleDataObject
    {
        [DataMember]
        public byte[] LogData { get; set; }
        [DataMember]
        public bool HasLogs { get; set; }
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        private ExtensionDataObject m_extensionDataObjectValue;

        #endregion

        /// <summary>
        /// The data contract serializer does not run this constructor when deserializing, so these
        /// defaults apply only to instances built with new.
        /// </summary>
        public CoreLogCollectorResults()
        {
            LogData = new byte[0];
            HasLogs = false;
        }
    }
}
