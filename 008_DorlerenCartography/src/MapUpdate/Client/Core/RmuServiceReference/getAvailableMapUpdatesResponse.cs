namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class getAvailableMapUpdatesResponse : rmuResponse {
        
        private mapUpdateVersionRetrieverResponse[] mapUpdateVersionsField;
        
        [System.Xml.Serialization.XmlElementAttribute("mapUpdateVersions", Order=0)]
        public mapUpdateVersionRetrieverResponse[] mapUpdateVersions {
            get {
                return this.mapUpdateVersionsField;
            }
            set {
                this.mapUpdateVersionsField = value;
                this.RaisePropertyChanged("mapUpdateVersions");
            }
        }
    }
}
