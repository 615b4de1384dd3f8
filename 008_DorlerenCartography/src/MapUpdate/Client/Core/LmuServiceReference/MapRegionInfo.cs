/*
 * Data contract form of a map region offer, filled by the data contract serializer; its add-on
 * list holds AdditionInfo records from this same namespace.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// A map region the service offers: its graphic, download manifest, part number, name, size in
    /// bytes and add-on files.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="MapRegionInfo", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class MapRegionInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// Keeps undeclared elements across a round trip.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Null when the reply has no add-ons element, so check it before iterating.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AdditionInfo[] AdditionsFiles { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GraphicUrl { get; set; }

        /// <summary>
        /// Stored as text; nothing here fetches or checks the manifest.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ManifestUrl { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PartNumber { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegionName { get; set; }

        /// <summary>
        /// Declared as a long, so regions over 2 GB fit; the value is 0 when absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Size { get; set; }
    }
}
