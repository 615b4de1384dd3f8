/*
 * Subscription reply read by the data contract serializer: an action code and error text beside
 * the device details and the subscription list.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// A device's map subscriptions, with its graphic and serial number.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="LmuSubscriptionsResponse", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class LmuSubscriptionsResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// 0 when the reply omits it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ActionCode { get; set; }

        /// <summary>
        /// Kept as a string; nothing here checks that it is a valid URL.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceGraphicUrl { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceSerialNumber { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Null, not empty, when the reply leaves the list out, so check it before iterating.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LmuSubscription[] LmuSubscriptions { get; set; }
    }
}
