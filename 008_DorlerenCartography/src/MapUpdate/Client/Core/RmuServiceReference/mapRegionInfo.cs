/*
 * XmlSerializer form of a map region; unlike the data-contract MapRegionInfo it has an md5 member
 * and no base class besides object.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    /// <summary>
    /// A map region the service offers: its graphic, download manifest, checksum, part number,
    /// name, size in bytes and add-on files.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class mapRegionInfo {
        /// <summary>
        /// Elements are read and written in the Order values given, 0 through 6.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string graphicUrl { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string manifestUrl { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string md5 { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string partNumber { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string regionName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public long size { get; set; }

        /// <summary>
        /// XmlElement on an array writes one additionsFiles element per entry, with no wrapper
        /// element around them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("additionsFiles", Order=6)]
        public additionInfo[] additionsFiles { get; set; }
    }
}
