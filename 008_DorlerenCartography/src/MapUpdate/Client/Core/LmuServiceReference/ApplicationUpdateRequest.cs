namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// Asks whether a newer version of an application is out: its name and current version, whether
    /// optional updates count, and whether it runs on a PC.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ApplicationUpdateRequest", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class ApplicationUpdateRequest : object, System.Runtime.Serialization.IExtensibleDataObject {
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ApplicationName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrentVersion { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IncludeNonRequired { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsPc { get; set; }
    }
}
