/*
 * Reply contract with no declared members, so everything the service sends lands in ExtensionData.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// The answer to GetMapInfo.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="MapInfoResponse", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class MapInfoResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// Null when nothing was read into it.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
}
