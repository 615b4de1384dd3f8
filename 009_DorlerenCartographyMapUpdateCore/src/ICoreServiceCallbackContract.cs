/*
 * Declares the callback contract of the duplex service: the service calls these methods on each
 * registered client to push device, update, sync, ANT stick and app store events. Every operation
 * is one-way, so the service never waits for an answer and a client cannot return a value or a
 * fault through them. Results and errors travel as arguments, usually a result beside a
 * CoreException that is null on success. Operation names and signatures are the wire contract, so
 * renaming one or changing its parameters breaks clients built against the current shape.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Messages;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Events the service sends back to every client registered through RegisterForCoreEvents.
    /// All are one-way, so a slow or vanished client never holds up the service.
    /// </summary>
    public interface ICoreServiceCallbackContract
    {
        [OperationContract(IsOneWay = true)]
        void OnAttachedDevicesRefreshFinished(CoreException error);

        [OperationContract(IsOneWay = true)]
        void OnDevicesAttached(List<CoreDeviceDto> knownDevicesJustAttached, List<CoreDeviceDto> newDevicesJustAttached);

        [OperationContract(IsOneWay = true)]
        void OnDevicesAttachedV2(List<CoreDeviceDto> knownDevices, List<CoreDeviceDto> newDevices);

        [OperationContract(IsOneWay = true)]
        void OnUnsupportedDevicesAttached(List<CoreDeviceDto> devicesJustAttached);

        [OperationContract(IsOneWay = true)]
        void OnDevicesDetached(List<CoreDeviceDto> devicesJustDetached);

        [OperationContract(IsOneWay = true)]
        void OnDevicesDetachedV2(List<CoreDeviceDto> known, List<CoreDeviceDto> unknown);

        [OperationContract(IsOneWay = true)]
        void OnDevicesUpdated(List<CoreDeviceDto> devicesJustUpdated, List<CoreDeviceDetailRetrievalStatus> statuses);

        /// <summary>
        /// errors holds the retrieval's recorded errors; an empty list means it succeeded. The app
        /// update retrieval reports through this same event, so a client hears it once for device
        /// updates and once for app updates.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnDeviceUpdateRetrievalFinished(long unitId, List<CoreException> errors);

        /// <summary>
        /// error is null when the garage retrieval succeeded; otherwise it is the first error the
        /// retrieval recorded or the exception it threw.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnGarageContentRetrievalFinished(CoreException error);

        [OperationContract(IsOneWay = true)]
        void OnUpdateStatusChanged(CoreUpdateDto update, CoreUpdateStatusDto status);

        [OperationContract(IsOneWay = true)]
        void OnDownloadProgress(CoreUpdateDto update, CoreDownloadStatusDto status);

        [OperationContract(IsOneWay = true)]
        void OnMessageReceived(CoreMessage message);

        /// <summary>
        /// bandwidth is passed as a plain double; the unit is set by the code that measures it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnBandwidthCalculated(double bandwidth);

        [OperationContract(IsOneWay = true)]
        void OnAuthenticationFail(CoreException error);

        [OperationContract(IsOneWay = true)]
        void OnRegisterDeviceFinished(long unitId, CoreSyncDeviceRegistrationDto result, CoreException error);

        [OperationContract(IsOneWay = true)]
        void OnSocialProfileRetrievalFinished(long unitId, CoreSocialProfileDto result, CoreException error);

        [OperationContract(IsOneWay = true)]
        void OnSyncStatusChanged(long unitId, CoreSyncStatusDto syncStatus);

        [OperationContract(IsOneWay = true)]
        void OnSyncComplete(long unitId);

        [OperationContract(IsOneWay = true)]
        void OnSyncAuthenticationFail(long unitId);

        /// <summary>
        /// Spelt as the service calls it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnAntSickConnectionChanged(AntStickStatus status);

        /// <summary>
        /// Every client receives this event, not only the one that asked, so the request is sent
        /// back for a client to match the answer to its own install; result is null when the
        /// install threw.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnInstallAppsFinished(InstallAppsRequest request, List<InstallAppsResponse> result, CoreException error);

        [OperationContract(IsOneWay = true)]
        void OnDownloadedAppsRetrievalFinished(long unitId, List<AppItem> result, CoreException error);

        /// <summary>
        /// result is false both when auto-update is off and when the retrieval failed, so error
        /// must be checked first.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnAppsAutoUpdateRetrievalFinished(long unitId, bool result, CoreException error);

        /// <summary>
        /// appIds repeats the ids that were asked for, since several icon requests can be running
        /// at once and every client receives every answer.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnAppsIconsRetrievalFinished(List<string> appIds, List<AppIcon> result, CoreException error);
    }
}
