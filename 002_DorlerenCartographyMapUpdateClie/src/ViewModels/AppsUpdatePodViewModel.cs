/*
 * Builds the pod that lists app updates for the current device. SetUpModels keeps each of the
 * repository's app updates that is not already installed on the device, wraps it in an UpdateModel
 * and assigns the list to Updates, whose base-class setter refreshes the header bindings. The
 * header, subtitle, visibility and up-to-date flags depend only on how many updates that list
 * holds, while the running flag, phase, barriers and up-to-date text are fixed values. The
 * constructor subscribes to the update repository and to its current queue progress, and these
 * handlers stay attached until Cleanup removes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class AppsUpdatePodViewModel : UpdatePodViewModel
    {
        public override string HeaderPath
        {
            get
            {
                return ExpressConstants.AppsHeaderGraphic;
            }
        }

        public override string HeaderText
        {
            get
            {
                var updateCount = Updates.Count;
                // Only a count of exactly one gives the singular text; zero and two or more both
                // use the plural resource.
                return updateCount == 1 ? Resources.AppsUpdateSingle : Resources.AppsUpdateMultiple;
            }
        }

        public override string HeaderSubtitleText
        {
            get
            {
                var updateCount = Updates.Count;
                // With zero updates the subtitle is empty, with one it names that update, and with
                // three it formats the number 3 into the plural resource.
                if (updateCount == 0)
                {
                    return String.Empty;
                }
                else if (updateCount == 1)
                {
                    // First() cannot throw here because the count was just checked to be 1.
                    return String.Format(Resources.UpdateReadySingle, Updates.First().DisplayName);
                }
                else
                {
                    return String.Format(Resources.UpdateReadyMultiple, updateCount);
                }
            }
        }

        public override bool IsPodUpToDate
        {
            get
            {
                // Reads the same list as IsPodVisible and returns the opposite, so the pod is
                // hidden exactly when it is up to date.
                return !Updates.Any();
            }
        }

        public override bool IsPodUpdateRunning
        {
            get
            {
                // App updates report no progress through this pod, so it is never shown as running
                // and its phase and barriers below are constants.
                return false;
            }
        }

        public override OperationBarrier OverallUpdateBarriers
        {
            get
            {
                return OperationBarrier.None;
            }
        }

        public override OperationPhase OverallUpdatePhase
        {
            get
            {
                return OperationPhase.NotStarted;
            }
        }

        public override string UpToDateText
        {
            get
            {
                return String.Empty;
            }
        }

        public override bool IsPodVisible
        {
            get
            {
                return Updates.Any();
            }
        }

        #region constructor

        public AppsUpdatePodViewModel(IDeviceRepository deviceRepo, IUpdateRepository updateRepo, IOperationQueueRepository queueRepo, IModalService modalService)
        {
            GLog.Info("Application update pod loaded");
            // The log line is written before the checks, so it appears even when a null argument
            // makes construction fail.
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");
            GAssert.ArgumentIsNotNull(() => queueRepo, "queueRepo");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            DeviceRepo = deviceRepo;
            m_updateRepo = updateRepo;
            m_operationQueueRepo = queueRepo;
            m_modalService = modalService;

            m_updateRepo.PropertyChanged += UpdateRepoOnPropertyChanged;
            // Only the progress object present at construction is subscribed here; if the
            // repository later replaces it, the base UpdateRepoOnPropertyChanged moves the
            // subscription.
            m_queueProgress = m_updateRepo.CurrentQueueProgress;
            if (m_queueProgress != null)
            {
                m_queueProgress.PropertyChanged += CurrentQueueProgressPropertyChanged;
            }

            CancelUpdateCommand = new RelayCommand<UpdateModel>(CancelUpdate);
        }

        #endregion

        public override void Cleanup()
        {
            // Removing a handler that is not attached does nothing in .NET events, so the second
            // removal of the progress handler in base.Cleanup is harmless.
            m_updateRepo.PropertyChanged -= UpdateRepoOnPropertyChanged;
            if (m_queueProgress != null)
            {
                m_queueProgress.PropertyChanged -= CurrentQueueProgressPropertyChanged;
            }
            base.Cleanup();
        }

        public override void SetUpModels(IOperationQueue queue)
        {
            IClientDevice device = DeviceRepo.CurrentDevice;

            // Without a device, Updates is left untouched, so the previous list and header stay as
            // they were.
            if (device == null)
            {
                return;
            }

            var updateModels = new List<UpdateModel>();

            // do we need an apps update?
            bool appsProtocolAvailable = device.DataTypes.Contains("IQWatchFaces") ||
                                         device.DataTypes.Contains("IQWatchApps") ||
                                         device.DataTypes.Contains("IQDataFields") ||
                                         device.DataTypes.Contains("IQWidgets");

            // Apps are considered only if the device reports at least one of the four IQ data
            // types and the repository holds an app update list.
            if (appsProtocolAvailable && m_updateRepo.AppsUpdates != null)
            {
                // Pull all IQ updates from the repo.  Could be multiple.
                var appUpdates = m_updateRepo.AppsUpdates;
                if (appUpdates != null)
                {
                    foreach (CoreAppsUpdateDto appUpdate in appUpdates)
                    {
                        // Each candidate update costs one blocking service call inside
                        // IsAppUpdateOnDevice.
                        if (!IsAppUpdateOnDevice(appUpdate, device))
                        {
                            UpdateModel update = new UpdateModel(appUpdate, DeviceRepo, queue, m_updateRepo, m_modalService, CoreInstallLocations.Unit, null);
                            updateModels.Add(update);
                        }
                    }
                }
            }

            // Assigning through the property rather than the field re-registers the display name
            // listeners and raises the header notifications.
            Updates = updateModels;
            if (!updateModels.Any())
            {
                // No updates available, go ahead and send request to collapse all pods
                OnCollapsePods();
            }

            // The header is refreshed again after the collapse request, so the bindings read the
            // final state.
            UpdatePodHeader();
        }

        protected override void UpdateOnDisplayNameChanged(object sender, EventArgs e)
        {
            UpdateModel update = sender as UpdateModel;

            if (update == null)
            {
                return;
            }

            // Only app-type models trigger a refresh, and raising Updates makes the bound list
            // redraw the new name.
            if (update.UpdateType == CoreUpdateType.Apps)
            {
                RaisePropertyChanged(() => Updates);
            }
        }

        /// <summary>
        /// Queue progress changes have no effect on this pod; the empty handler only meets the base
        /// class contract.
        /// </summary>
        protected override void CurrentQueueProgressPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private Boolean IsAppUpdateOnDevice(CoreAppsUpdateDto appUpdate, IClientDevice device)
        {
            // Builds a device DTO for the request by flattening each device data type's ToList
            // entries into a single list of data type DTOs.
            var coreDevice = new CoreDeviceDto(device);
            coreDevice.DataTypes = new List<CoreDeviceDataTypeDto>();
            foreach (var dataType in device.DataTypes.SelectMany(dataType => dataType.ToList()))
            {
                coreDevice.DataTypes.Add(new CoreDeviceDataTypeDto(dataType));
            }

            var request = new GetInstalledAppsRequest(coreDevice);
            var installedAppsTask = new System.Threading.Tasks.Task<AppsResponse>(() => CoreService.Instance.GetInstalledApps(request));
            installedAppsTask.Start();
            // Result blocks the calling thread until the service replies, and an exception from
            // the call comes back wrapped in an AggregateException.
            var response = installedAppsTask.Result;

            // Installed and offered apps are matched by comparing the installed AppId as a string;
            // if an installed copy has version 5 and the update is 5, the update is skipped, but
            // version 4 leaves it offered.
            if (response.StoreApps.FirstOrDefault(x => x.AppId.ToString().Equals(appUpdate.AppId) && x.Version >= appUpdate.InternalVersionNumber) != null)
            {
                // App is already present, skip the update.
                return true;
            }

            return false;
        }
    }
}
