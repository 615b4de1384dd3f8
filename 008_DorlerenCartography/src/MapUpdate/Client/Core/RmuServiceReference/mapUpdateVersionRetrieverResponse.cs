namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class mapUpdateVersionRetrieverResponse : rmuResponse {
        
        private bool reInstallField;
        
        private int versionField;
        
        private int yearField;
        
        private bool isLifetimeField;
        
        private string eulaCodeField;
        
        private int spaceRequiredInMBField;
        
        private string minimumPcVersionField;
        
        private string currentPcClientUrlField;
        
        private string productKeyField;
        
        private string nameField;
        
        private string updateAreaField;
        
        private bool isNuMapsGuaranteeField;
        
        private bool isNewerMapAvailableField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool reInstall {
            get {
                return this.reInstallField;
            }
            set {
                this.reInstallField = value;
                this.RaisePropertyChanged("reInstall");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
                this.RaisePropertyChanged("version");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int year {
            get {
                return this.yearField;
            }
            set {
                this.yearField = value;
                this.RaisePropertyChanged("year");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool isLifetime {
            get {
                return this.isLifetimeField;
            }
            set {
                this.isLifetimeField = value;
                this.RaisePropertyChanged("isLifetime");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string eulaCode {
            get {
                return this.eulaCodeField;
            }
            set {
                this.eulaCodeField = value;
                this.RaisePropertyChanged("eulaCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int spaceRequiredInMB {
            get {
                return this.spaceRequiredInMBField;
            }
            set {
                this.spaceRequiredInMBField = value;
                this.RaisePropertyChanged("spaceRequiredInMB");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string minimumPcVersion {
            get {
                return this.minimumPcVersionField;
            }
            set {
                this.minimumPcVersionField = value;
                this.RaisePropertyChanged("minimumPcVersion");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string currentPcClientUrl {
            get {
                return this.currentPcClientUrlField;
            }
            set {
                this.currentPcClientUrlField = value;
                this.RaisePropertyChanged("currentPcClientUrl");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string productKey {
            get {
                return this.productKeyField;
            }
            set {
                this.productKeyField = value;
                this.RaisePropertyChanged("productKey");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public string updateArea {
            get {
                return this.updateAreaField;
            }
            set {
                this.updateAreaField = value;
                this.RaisePropertyChanged("updateArea");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public bool isNuMapsGuarantee {
            get {
                return this.isNuMapsGuaranteeField;
            }
            set {
                this.isNuMapsGuaranteeField = value;
                this.RaisePropertyChanged("isNuMapsGuarantee");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool isNewerMapAvailable {
            get {
                return this.isNewerMapAvailableField;
            }
            set {
                this.isNewerMapAvailableField = value;
                this.RaisePropertyChanged("isNewerMapAvailable");
            }
        }
    }
}
