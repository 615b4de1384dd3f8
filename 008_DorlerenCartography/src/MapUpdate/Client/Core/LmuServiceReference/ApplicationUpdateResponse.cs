/*
 * Reply shape for an application update check: a version string and a download URL, with nothing
 * parsed or checked here.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// A newer application version and where to download it.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ApplicationUpdateResponse", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class ApplicationUpdateResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// Holds elements of the reply that this class does not declare.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Kept as text; this class does no version parsing or comparison.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NewVersion { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Url { get; set; }
    }
}
