namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal class RmuMapUpdateServiceClient : System.ServiceModel.ClientBase<IRmuMapUpdateService>, IRmuMapUpdateService {
        public RmuMapUpdateServiceClient() {
        }

        public RmuMapUpdateServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName) {
        }

        public RmuMapUpdateServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress) {
        }

        public RmuMapUpdateServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress) {
        }

        public RmuMapUpdateServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress) {
        }

        public Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.mapUpdateActivatorResponse activateMapUpdate(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.mapUpdateActivatorRequest request) {
            return base.Channel.activateMapUpdate(request);
        }

        public Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.mapUpdateVersionRetrieverResponse getMapUpdateVersion(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.mapUpdateVersionRetrieverRequest request) {
            return base.Channel.getMapUpdateVersion(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsServiceAliveResponse Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IRmuMapUpdateService.IsServiceAlive(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsServiceAliveRequest request) {
            return base.Channel.IsServiceAlive(request);
        }

        public string IsServiceAlive() {
            Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsServiceAliveRequest inValue = new Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsServiceAliveRequest();
            Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsServiceAliveResponse retVal = ((Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IRmuMapUpdateService)(this)).IsServiceAlive(inValue);
            return retVal.IsServiceAliveResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsClientUpToDateResponse Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IRmuMapUpdateService.IsClientUpToDate(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsClientUpToDateRequest request) {
            return base.Channel.IsClientUpToDate(request);
        }

        public string IsClientUpToDate(float version, bool isPcClient, string region) {
            Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsClientUpToDateRequest inValue = new Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsClientUpToDateRequest();
            inValue.version = version;
            inValue.isPcClient = isPcClient;
            inValue.region = region;
            Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsClientUpToDateResponse retVal = ((Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IRmuMapUpdateService)(this)).IsClientUpToDate(inValue);
            return retVal.IsClientUpToDateResult;
        }

        public Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.isClientMinimumVersionResponse IsClientMinimumVersion(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.isClientMinimumVersionRequest request) {
            return base.Channel.IsClientMinimumVersion(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.ProcessLogFileResponse Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IRmuMapUpdateService.ProcessLogFile(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.ProcessLogFileRequest request) {
            return base.Channel.ProcessLogFile(request);
        }

        public void ProcessLogFile(byte[] clientLog, long unitId, bool containsError, bool isPc) {
            Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.ProcessLogFileRequest inValue = new Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.ProcessLogFileRequest();
            inValue.clientLog = clientLog;
            inValue.unitId = unitId;
            inValue.containsError = containsError;
            inValue.isPc = isPc;
            ((Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IRmuMapUpdateService)(this)).ProcessLogFile(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.GetClientHelpTextResponse Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IRmuMapUpdateService.GetClientHelpText(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.GetClientHelpTextRequest request) {
            return base.Channel.GetClientHelpText(request);
        }

        public string GetClientHelpText(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.ClientScreen currentScreen, string language) {
            Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.GetClientHelpTextRequest inValue = new Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.GetClientHelpTextRequest();
            inValue.currentScreen = currentScreen;
            inValue.language = language;
            Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.GetClientHelpTextResponse retVal = ((Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IRmuMapUpdateService)(this)).GetClientHelpText(inValue);
            return retVal.GetClientHelpTextResult;
        }

        public Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.getAvailableMapUpdatesResponse getAvailableMapUpdates(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.getAvailableMapUpdatesRequest request) {
            return base.Channel.getAvailableMapUpdates(request);
        }

        public Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.getDeviceDetailsResponse getDeviceDetails(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.getDeviceDetailsRequest request) {
            return base.Channel.getDeviceDetails(request);
        }

        public Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.registrationCodeResponse validateRegistrationCode(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.registrationCodeRequest request) {
            return base.Channel.validateRegistrationCode(request);
        }
    }
}
