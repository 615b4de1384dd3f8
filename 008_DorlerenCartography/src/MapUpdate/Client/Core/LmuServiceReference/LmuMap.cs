/*
 * Describes one unlocked map as the service reports it, read and written by the data contract
 * serializer with no checks.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// A map on a device: when it was unlocked, its region part number, version and year.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="LmuMap", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class LmuMap : object, System.Runtime.Serialization.IExtensibleDataObject {
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Not nullable, so a reply without this member leaves DateTime.MinValue.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DateUnlocked { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegionPartNumber { get; set; }

        /// <summary>
        /// Version and Year are plain ints and are 0 when absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Version { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Year { get; set; }
    }
}
