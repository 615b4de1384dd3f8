namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="LmuUpdateRequest", Namespace="http://webservice.retailmapupdates.dorleren.com/")]
    public partial class LmuUpdateRequest : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LanguageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private long UnitIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UpdateAreaField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CurrentYearField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CurrentVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CurrentRegionPartNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool SupportsUnicodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] AdditionsPartNumbersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MapPartNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsBundledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ClientOsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ClientVersionField;
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Language {
            get {
                return this.LanguageField;
            }
            set {
                if ((object.ReferenceEquals(this.LanguageField, value) != true)) {
                    this.LanguageField = value;
                    this.RaisePropertyChanged("Language");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long UnitId {
            get {
                return this.UnitIdField;
            }
            set {
                if ((this.UnitIdField.Equals(value) != true)) {
                    this.UnitIdField = value;
                    this.RaisePropertyChanged("UnitId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UpdateArea {
            get {
                return this.UpdateAreaField;
            }
            set {
                if ((object.ReferenceEquals(this.UpdateAreaField, value) != true)) {
                    this.UpdateAreaField = value;
                    this.RaisePropertyChanged("UpdateArea");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int CurrentYear {
            get {
                return this.CurrentYearField;
            }
            set {
                if ((this.CurrentYearField.Equals(value) != true)) {
                    this.CurrentYearField = value;
                    this.RaisePropertyChanged("CurrentYear");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int CurrentVersion {
            get {
                return this.CurrentVersionField;
            }
            set {
                if ((this.CurrentVersionField.Equals(value) != true)) {
                    this.CurrentVersionField = value;
                    this.RaisePropertyChanged("CurrentVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public string CurrentRegionPartNumber {
            get {
                return this.CurrentRegionPartNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.CurrentRegionPartNumberField, value) != true)) {
                    this.CurrentRegionPartNumberField = value;
                    this.RaisePropertyChanged("CurrentRegionPartNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=6)]
        public bool SupportsUnicode {
            get {
                return this.SupportsUnicodeField;
            }
            set {
                if ((this.SupportsUnicodeField.Equals(value) != true)) {
                    this.SupportsUnicodeField = value;
                    this.RaisePropertyChanged("SupportsUnicode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=7)]
        public string[] AdditionsPartNumbers {
            get {
                return this.AdditionsPartNumbersField;
            }
            set {
                if ((object.ReferenceEquals(this.AdditionsPartNumbersField, value) != true)) {
                    this.AdditionsPartNumbersField = value;
                    this.RaisePropertyChanged("AdditionsPartNumbers");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=8)]
        public string MapPartNumber {
            get {
                return this.MapPartNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.MapPartNumberField, value) != true)) {
                    this.MapPartNumberField = value;
                    this.RaisePropertyChanged("MapPartNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=9)]
        public bool IsBundled {
            get {
                return this.IsBundledField;
            }
            set {
                if ((this.IsBundledField.Equals(value) != true)) {
                    this.IsBundledField = value;
                    this.RaisePropertyChanged("IsBundled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=10)]
        public int ClientOs {
            get {
                return this.ClientOsField;
            }
            set {
                if ((this.ClientOsField.Equals(value) != true)) {
                    this.ClientOsField = value;
                    this.RaisePropertyChanged("ClientOs");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=11)]
        public string ClientVersion {
            get {
                return this.ClientVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.ClientVersionField, value) != true)) {
                    this.ClientVersionField = value;
                    this.RaisePropertyChanged("ClientVersion");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler PropertyChanged2;
                System.ComponentModel.PropertyChangedEventHandler PropertyChanged1 = this.propertyChangedField;
                do {
                    PropertyChanged2 = PropertyChanged1;
                    System.ComponentModel.PropertyChangedEventHandler PropertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(PropertyChanged2, value)));
                    PropertyChanged1 = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, PropertyChanged3, PropertyChanged2);
                }
                    while ((object.ReferenceEquals(PropertyChanged1, PropertyChanged2) != true));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler PropertyChanged2;
                System.ComponentModel.PropertyChangedEventHandler PropertyChanged1 = this.propertyChangedField;
                do {
                    PropertyChanged2 = PropertyChanged1;
                    System.ComponentModel.PropertyChangedEventHandler PropertyChanged3 = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(PropertyChanged2, value)));
                    PropertyChanged1 = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, PropertyChanged3, PropertyChanged2);
                }
                    while ((object.ReferenceEquals(PropertyChanged1, PropertyChanged2) != true));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedField;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
