/*
 * XmlSerializer request that adds four elements, written in the Order shown, to what rmuRequest
 * declares.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    /// <summary>
    /// Asks which map updates a device can get.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class getAvailableMapUpdatesRequest : rmuRequest {
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string clientId { get; set; }

        /// <summary>
        /// With IsNullable and long?, a missing value is written as an element marked xsi:nil
        /// rather than left out.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public long? ifix { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string language { get; set; }

        /// <summary>
        /// Not nullable, so it is always written, as 0 if never set.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public long unitId { get; set; }
    }
}
