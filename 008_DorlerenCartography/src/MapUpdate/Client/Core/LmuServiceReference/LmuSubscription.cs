namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <summary>
    /// One map subscription of a device: where it may be installed, whether it came with the
    /// device, its current map, part number, name and update area.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="LmuSubscription", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class LmuSubscription : object, System.Runtime.Serialization.IExtensibleDataObject {
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CanInstallOnComputer { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CanInstallOnUnit { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsBundled { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public LmuMap CurrentMap { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MapPartNumber { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SubscriptionName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UpdateArea { get; set; }
    }
}
