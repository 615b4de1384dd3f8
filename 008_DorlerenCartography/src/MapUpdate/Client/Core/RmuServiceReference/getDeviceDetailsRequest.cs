namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    /// <summary>
    /// Asks for a device's details (its serial number and description).
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class getDeviceDetailsRequest : rmuRequest {
    }
}
