/*
 * Request contract with no declared members; only ExtensionData, which is null on a new instance,
 * gets serialized.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// A client log sent to ProcessLogFile.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="LogFileRequest", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class LogFileRequest : object, System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// Holds elements the contract does not name.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
}
