namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// The answer to CheckForLmuUpdate: what became of the request, the regions the device may
    /// take, the EULA, the computer install manifest, the map the device has, its product key and
    /// the recommended map.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="LmuUpdateResponse", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class LmuUpdateResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ActionCode { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public MapRegionInfo[] AllowableMapRegions { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EulaCode { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallOnComputerManifestUrl { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public LmuMap Map { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProductKey { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RecommendedMapPartNumber { get; set; }
    }
}
