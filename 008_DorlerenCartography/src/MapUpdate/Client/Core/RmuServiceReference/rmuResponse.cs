/*
 * Base class for the XmlSerializer replies: two elements, actionCode then errorMsg, stored in
 * backing fields whose setters raise PropertyChanged.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    /// <summary>
    /// Base of the map-update service's replies: actionCode tells what became of the request,
    /// errorMsg why it failed.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservice.mapcatalog.example/")]
    public class rmuResponse : object, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Backing fields, read and written only through the properties below.
        /// </summary>
        private int actionCodeField;

        private string errorMsgField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int actionCode {
            get {
                return this.actionCodeField;
            }
            // Raises the event on every set, even when the value does not change, including while
            // XmlSerializer fills a reply; with no subscribers that costs only the null check.
            set {
                this.actionCodeField = value;
                this.RaisePropertyChanged("actionCode");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string errorMsg {
            get {
                return this.errorMsgField;
            }
            set {
                this.errorMsgField = value;
                this.RaisePropertyChanged("errorMsg");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes a local copy of the handler, so the null check and the call see the same delegate.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
