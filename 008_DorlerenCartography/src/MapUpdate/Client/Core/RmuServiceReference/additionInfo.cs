namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    /// <summary>
    /// An add-on file of a map region: its identifier, checksum, size in bytes, unlock code and
    /// download URL.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class additionInfo {
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string identifier { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string md5 { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public long size { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string unlockCode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string url { get; set; }
    }
}
