namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="IsServiceAlive", WrapperNamespace="http://webservice.mapcatalog.example/", IsWrapped=true)]
    internal class IsServiceAliveRequest {
        
        public IsServiceAliveRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="IsServiceAliveResponse", WrapperNamespace="http://webservice.mapcatalog.example/", IsWrapped=true)]
    internal class IsServiceAliveResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string IsServiceAliveResult;
        
        public IsServiceAliveResponse() {
        }
        
        public IsServiceAliveResponse(string IsServiceAliveResult) {
            this.IsServiceAliveResult = IsServiceAliveResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="IsClientUpToDate", WrapperNamespace="http://webservice.mapcatalog.example/", IsWrapped=true)]
    internal class IsClientUpToDateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=0)]
        public float version;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=1)]
        public bool isPcClient;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string region;
        
        public IsClientUpToDateRequest() {
        }
        
        public IsClientUpToDateRequest(float version, bool isPcClient, string region) {
            this.version = version;
            this.isPcClient = isPcClient;
            this.region = region;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="IsClientUpToDateResponse", WrapperNamespace="http://webservice.mapcatalog.example/", IsWrapped=true)]
    internal class IsClientUpToDateResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string IsClientUpToDateResult;
        
        public IsClientUpToDateResponse() {
        }
        
        public IsClientUpToDateResponse(string IsClientUpToDateResult) {
            this.IsClientUpToDateResult = IsClientUpToDateResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ProcessLogFile", WrapperNamespace="http://webservice.mapcatalog.example/", IsWrapped=true)]
    internal class ProcessLogFileRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        public byte[] clientLog;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=1)]
        public long unitId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=2)]
        public bool containsError;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=3)]
        public bool isPc;
        
        public ProcessLogFileRequest() {
        }
        
        public ProcessLogFileRequest(byte[] clientLog, long unitId, bool containsError, bool isPc) {
            this.clientLog = clientLog;
            this.unitId = unitId;
            this.containsError = containsError;
            this.isPc = isPc;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ProcessLogFileResponse", WrapperNamespace="http://webservice.mapcatalog.example/", IsWrapped=true)]
    internal class ProcessLogFileResponse {
        
        public ProcessLogFileResponse() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetClientHelpText", WrapperNamespace="http://webservice.mapcatalog.example/", IsWrapped=true)]
    internal class GetClientHelpTextRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=0)]
        public Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.ClientScreen currentScreen;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string language;
        
        public GetClientHelpTextRequest() {
        }
        
        public GetClientHelpTextRequest(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.ClientScreen currentScreen, string language) {
            this.currentScreen = currentScreen;
            this.language = language;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetClientHelpTextResponse", WrapperNamespace="http://webservice.mapcatalog.example/", IsWrapped=true)]
    internal class GetClientHelpTextResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://webservice.mapcatalog.example/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string GetClientHelpTextResult;
        
        public GetClientHelpTextResponse() {
        }
        
        public GetClientHelpTextResponse(string GetClientHelpTextResult) {
            this.GetClientHelpTextResult = GetClientHelpTextResult;
        }
    }
}
