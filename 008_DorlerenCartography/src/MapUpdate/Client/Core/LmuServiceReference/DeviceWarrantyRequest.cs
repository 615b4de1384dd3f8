/*
 * Declares no data members, so serializing it writes only what ExtensionData holds, which is
 * nothing on a new instance.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// Asks whether a device is under warranty.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DeviceWarrantyRequest", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class DeviceWarrantyRequest : object, System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// Null until set or filled by deserialization.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
}
