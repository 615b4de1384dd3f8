/*
 * Contract for a queue of device operations. The Queue methods add a map, garage,
 * computer-install, firmware, file-transfer, language-pack or prepare-updates operation for a
 * device. Events report each completion, changes to the queue and the end of all operations.
 * Several calls come in pairs: a Get method reads data for an operation by key, and its matching
 * On or Continue method takes no key and hands back a decision. Operations can be cancelled by key
 * or by type.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.Core.Services;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using System;
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    public interface IOperationQueue
    {
        event EventHandler OperationsFinished;
        event EventHandler QueueChanged;
        event EventHandler<OperationCompleteArgs> OperationComplete;

        IDeviceOpProgress CurrentOperation { get; }
        IOperationQueueProgress QueueProgress { get; }
        bool HasCompletedUpdates { get; }

        /// <summary>
        /// installedSoftware and backupPath are optional and default to null.
        /// </summary>
        void QueueMapUpdate(IClientDevice device, CoreMapUpdateDto dto, string partNumber, IEnumerable<CoreSoftwareUpdateDto> installedSoftware = null, string backupPath = null);
        void QueueGarageUpdate(IClientDevice device, CoreGarageUpdateDto update, IUpdateRepository updateRepository);
        void QueueComputerInstall(IClientDevice device, CoreMapUpdateDto update, string installPath);
        void QueueFirmwareUpdate(IClientDevice device, CoreSoftwareUpdateDto update);
        void QueueDeviceFileTransfer(IClientDevice device, DeviceFileTransferType type, string path, bool isAutomatic);
        void QueueLanguagePackOperation(IClientDevice device, LanguagePack languagePack);
        /// <summary>
        /// Takes two update lists, those chosen for install and those available, along with both
        /// repositories, the EULA agent, a download path and an optional backup path.
        /// </summary>
        void QueuePrepareUpdatesOperation(IClientDevice device, IOperationQueueRepository opQueueRepo, IUpdateRepository updateRepo, IEulaServiceAgent eulaService, List<UpdateModel> updatesToInstall, List<UpdateModel> availableUpdates, string downloadPath, string backupPath = null);

        /// <summary>
        /// Pairs with ContinueMapInstall: the options are read by update key, while the chosen
        /// strategy is passed back without one.
        /// </summary>
        IMapInstallOptions GetMapInstallOptions(string updateKey);
        void ContinueMapInstall(MapInstallStrategy installStrategy);

        /// <summary>
        /// Each Get method here takes an operation key, but none of the On result methods that
        /// answer them do.
        /// </summary>
        List<string> GetPrepareUpdatesEulas(string operationKey);
        void OnPrepareUpdatesEulasResult(bool didAccept);
        long GetPrepareUpdatesInstallSize(string operationKey);
        void OnPrepareUpdatesDriveSpaceResult(bool isOkay);
        void OnPrepareUpdatesUserConfirmationResult(bool isOkay);
        List<UpdateModel> GetAvailableGolfMaps(string operationKey);
        void OnGolfMapsChoiceResult(List<UpdateModel> chosenMaps, List<UpdateModel> mapsToDelete, bool didCancel);
        void OnFirmwareContinuePrompt(bool cancel);

        /// <summary>
        /// Cancelling a single key returns a bool; cancelling by type returns nothing.
        /// </summary>
        bool CancelOperation(string key);
        void CancelOperationsByType(DeviceOpType type);
        void ResetQueue();

        IEnumerable<IDeviceOpProgress> GetDeviceOpProgresses();
        void UpdateDevice(IClientDevice device);
        long UnitID { get; }
    }
}
