/*
 * Activation request read and written by XmlSerializer and derived from rmuRequest; its seventeen
 * members follow the Order values 0 to 16.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    /// <summary>
    /// Asks the service to activate a map update for a device (and the computer).
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class mapUpdateActivatorRequest : rmuRequest {
        /// <summary>
        /// Each array member carries XmlElement, so it is written as repeated elements of that name
        /// with no wrapper, and a null array writes nothing.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("additionsPartNumbers", Order=0)]
        public string[] additionsPartNumbers { get; set; }

        /// <summary>
        /// Nullable and IsNullable, so a missing card id is written with xsi:nil instead of being
        /// left out.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public long? cardId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("computerUnlockCodes", Order=2)]
        public string[] computerUnlockCodes { get; set; }

        /// <summary>
        /// DataType base64Binary makes these bytes travel as base64 text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=3)]
        public byte[] gma { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string ipAddress { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string language { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("mapPartNumbers", Order=6)]
        public string[] mapPartNumbers { get; set; }

        /// <summary>
        /// Value types such as osType, rmuVersion, supportsUnicode, unitId, version and year are
        /// always written, as their defaults when never set.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public int osType { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string osVersion { get; set; }

        /// <summary>
        /// Strings such as productKey are left out when null, since IsNullable is not set on them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string productKey { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public double rmuVersion { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public bool supportsUnicode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public long unitId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("unitUnlockCodes", Order=13)]
        public string[] unitUnlockCodes { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public string updateClientId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public int version { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public int year { get; set; }
    }
}
