namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class mapUpdateActivatorResponse : rmuResponse {
        
        private mapRegionInfo[] allowableMapRegionsField;
        
        private string bannerUrlField;
        
        private bool installOnComputerField;
        
        private bool installOnUnitField;
        
        private string mapPartNumToReplaceField;
        
        private string recommendedMapPartNumField;
        
        private string unlockCodeField;
        
        private byte[] gmaField;
        
        private string installOnComputerManifestUrlField;
        
        private string[] additionsPartNumbersToRemoveField;
        
        private string filesToRemoveManifestUrlField;
        
        [System.Xml.Serialization.XmlElementAttribute("allowableMapRegions", IsNullable=true, Order=0)]
        public mapRegionInfo[] allowableMapRegions {
            get {
                return this.allowableMapRegionsField;
            }
            set {
                this.allowableMapRegionsField = value;
                this.RaisePropertyChanged("allowableMapRegions");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string bannerUrl {
            get {
                return this.bannerUrlField;
            }
            set {
                this.bannerUrlField = value;
                this.RaisePropertyChanged("bannerUrl");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool installOnComputer {
            get {
                return this.installOnComputerField;
            }
            set {
                this.installOnComputerField = value;
                this.RaisePropertyChanged("installOnComputer");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool installOnUnit {
            get {
                return this.installOnUnitField;
            }
            set {
                this.installOnUnitField = value;
                this.RaisePropertyChanged("installOnUnit");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string mapPartNumToReplace {
            get {
                return this.mapPartNumToReplaceField;
            }
            set {
                this.mapPartNumToReplaceField = value;
                this.RaisePropertyChanged("mapPartNumToReplace");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string recommendedMapPartNum {
            get {
                return this.recommendedMapPartNumField;
            }
            set {
                this.recommendedMapPartNumField = value;
                this.RaisePropertyChanged("recommendedMapPartNum");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string unlockCode {
            get {
                return this.unlockCodeField;
            }
            set {
                this.unlockCodeField = value;
                this.RaisePropertyChanged("unlockCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=7)]
        public byte[] gma {
            get {
                return this.gmaField;
            }
            set {
                this.gmaField = value;
                this.RaisePropertyChanged("gma");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string installOnComputerManifestUrl {
            get {
                return this.installOnComputerManifestUrlField;
            }
            set {
                this.installOnComputerManifestUrlField = value;
                this.RaisePropertyChanged("installOnComputerManifestUrl");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("additionsPartNumbersToRemove", IsNullable=true, Order=9)]
        public string[] additionsPartNumbersToRemove {
            get {
                return this.additionsPartNumbersToRemoveField;
            }
            set {
                this.additionsPartNumbersToRemoveField = value;
                this.RaisePropertyChanged("additionsPartNumbersToRemove");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public string filesToRemoveManifestUrl {
            get {
                return this.filesToRemoveManifestUrlField;
            }
            set {
                this.filesToRemoveManifestUrlField = value;
                this.RaisePropertyChanged("filesToRemoveManifestUrl");
            }
        }
    }
}
