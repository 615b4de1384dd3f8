/*
 * Request for one map's details, carrying the map part number and the language as plain strings.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// Asks for a map's details, in a language.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="MapInfoRequest", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class MapInfoRequest : object, System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// Keeps undeclared elements across a round trip.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Sent as given; no format is checked here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Language { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MapPartNumber { get; set; }
    }
}
