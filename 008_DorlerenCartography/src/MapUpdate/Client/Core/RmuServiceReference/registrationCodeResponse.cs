namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    /// <summary>
    /// The answer to a registration code: banner, map activation data, unlock code and the map
    /// update the code is for.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class registrationCodeResponse : rmuResponse {
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string bannerUrl { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] gma { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string unlockCode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public mapUpdateVersionRetrieverResponse mapUpdateVersion { get; set; }
    }
}
