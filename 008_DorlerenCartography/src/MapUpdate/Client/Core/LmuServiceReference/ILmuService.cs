namespace Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://webservice.mapupdates.example/", ConfigurationName="LmuServiceReference.ILmuService")]
    public interface ILmuService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/ILmuService/CheckForLmuUpdate", ReplyAction="http://webservice.mapupdates.example/ILmuService/CheckForLmuUpdateResponse")]
        Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.LmuUpdateResponse CheckForLmuUpdate(Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.LmuUpdateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/ILmuService/GetLmuSubscriptions", ReplyAction="http://webservice.mapupdates.example/ILmuService/GetLmuSubscriptionsResponse")]
        Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.LmuSubscriptionsResponse GetLmuSubscriptions(Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.LmuSubscriptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/ILmuService/GetMapInfo", ReplyAction="http://webservice.mapupdates.example/ILmuService/GetMapInfoResponse")]
        Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.MapInfoResponse GetMapInfo(Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.MapInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/ILmuService/IsServiceAlive", ReplyAction="http://webservice.mapupdates.example/ILmuService/IsServiceAliveResponse")]
        string IsServiceAlive(string clientId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/ILmuService/ProcessLogFile", ReplyAction="http://webservice.mapupdates.example/ILmuService/ProcessLogFileResponse")]
        void ProcessLogFile(Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.LogFileRequest logFile);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservice.mapupdates.example/ILmuService/CheckForApplicationUpdate", ReplyAction="http://webservice.mapupdates.example/ILmuService/CheckForApplicationUpdateResponse")]
        Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.ApplicationUpdateResponse CheckForApplicationUpdate(Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.ApplicationUpdateRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://webservice.mapupdates.example/ILmuService/GetDeviceWarrantyStatus", ReplyAction = "http://webservice.mapupdates.example/ILmuService/GetDeviceWarrantyStatusResponse")]
        Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.DeviceWarrantyResponse GetDeviceWarrantyStatus(Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference.DeviceWarrantyRequest request);
    }
}
