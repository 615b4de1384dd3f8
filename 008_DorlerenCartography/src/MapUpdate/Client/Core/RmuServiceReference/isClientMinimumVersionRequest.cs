namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    /// <summary>
    /// Asks whether this client meets the service's minimum version.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class isClientMinimumVersionRequest : rmuRequest {
    }
}
