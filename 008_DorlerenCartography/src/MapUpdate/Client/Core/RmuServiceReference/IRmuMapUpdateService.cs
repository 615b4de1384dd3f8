namespace Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Dorleren.Cartography.MapUpdate.Service.Onetim" +
        "e")]
    public enum ClientScreen {
        Configuring,
        DeviceFreeSpace,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://webservice.mapupdates.example/", ConfigurationName="RmuServiceReference.IRmuMapUpdateService")]
    internal interface IRmuMapUpdateService {
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/IRmuMapUpdateService/activateMapUpdate", ReplyAction="http://webservice.mapupdates.example/IRmuMapUpdateService/activateMapUpdateResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuResponse))]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.mapUpdateActivatorResponse activateMapUpdate(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.mapUpdateActivatorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="http://webservice.mapupdates.example/IRmuMapUpdateService/getMapUpdateVersionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuResponse))]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.mapUpdateVersionRetrieverResponse getMapUpdateVersion(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.mapUpdateVersionRetrieverRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/IRmuMapUpdateService/IsServiceAlive", ReplyAction="http://webservice.mapupdates.example/IRmuMapUpdateService/IsServiceAliveResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuRequest))]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsServiceAliveResponse IsServiceAlive(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsServiceAliveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/IRmuMapUpdateService/IsClientUpToDate", ReplyAction="http://webservice.mapupdates.example/IRmuMapUpdateService/IsClientUpToDateResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuResponse))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsClientUpToDateResponse IsClientUpToDate(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.IsClientUpToDateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/IRmuMapUpdateService/IsClientMinimumVersion", ReplyAction="http://webservice.mapupdates.example/IRmuMapUpdateService/IsClientMinimumVersionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuResponse))]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.isClientMinimumVersionResponse IsClientMinimumVersion(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.isClientMinimumVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/IRmuMapUpdateService/ProcessLogFile", ReplyAction="http://webservice.mapupdates.example/IRmuMapUpdateService/ProcessLogFileResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuResponse))]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.ProcessLogFileResponse ProcessLogFile(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.ProcessLogFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/IRmuMapUpdateService/GetClientHelpText", ReplyAction="http://webservice.mapupdates.example/IRmuMapUpdateService/GetClientHelpTextResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuResponse))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.GetClientHelpTextResponse GetClientHelpText(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.GetClientHelpTextRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/IRmuMapUpdateService/getAvailableMapUpdates", ReplyAction="http://webservice.mapupdates.example/IRmuMapUpdateService/getAvailableMapUpdatesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuResponse))]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.getAvailableMapUpdatesResponse getAvailableMapUpdates(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.getAvailableMapUpdatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/IRmuMapUpdateService/getDeviceDetails", ReplyAction="http://webservice.mapupdates.example/IRmuMapUpdateService/getDeviceDetailsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuResponse))]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.getDeviceDetailsResponse getDeviceDetails(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.getDeviceDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/IRmuMapUpdateService/validateRegistrationCode", ReplyAction="http://webservice.mapupdates.example/IRmuMapUpdateService/validateRegistrationCodeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(rmuResponse))]
        Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.registrationCodeResponse validateRegistrationCode(Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference.registrationCodeRequest request);
    }
}
