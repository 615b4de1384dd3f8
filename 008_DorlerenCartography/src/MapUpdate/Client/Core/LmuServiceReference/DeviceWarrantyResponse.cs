/*
 * Warranty reply read by the data contract serializer; members missing from the reply keep their
 * defaults.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// Whether a device is under warranty (null when unknown).
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DeviceWarrantyResponse", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class DeviceWarrantyResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// 0 when the reply omits it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ActionCode { get; set; }

        /// <summary>
        /// Null when the reply carries no message.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Nullable, so an omitted or nil value stays null and is not mistaken for false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool? IsUnderWarranty { get; set; }
    }
}
