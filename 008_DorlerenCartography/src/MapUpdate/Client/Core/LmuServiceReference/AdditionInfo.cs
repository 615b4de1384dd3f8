/*
 * Carries one add-on file record between client and service through the data contract serializer;
 * every member is a plain auto-property with no checks.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// An add-on file of a map region: its identifier, checksum, size in bytes, unlock code and
    /// download URL.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AdditionInfo", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class AdditionInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// Keeps elements this class does not declare, so they survive reading and writing the
        /// object again.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Identifier { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Md5 { get; set; }

        /// <summary>
        /// Declared as a long, so sizes past 2 GB fit; the value is 0 when the reply omits it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Size { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UnlockCode { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Url { get; set; }
    }
}
