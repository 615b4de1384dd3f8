/*
 * Builds UpdateModel entries for the current device from the update repository's reinstallable and
 * rejected maps, leaving out any map whose key matches a running operation. The list is rebuilt on
 * activation, on a device switch and on changes to those three repository properties, and
 * replacing it first cleans up the previous models. Reinstall queues a prepare-updates operation
 * for the chosen map on the device's queue. It then sends a screen change to the main update
 * screen that asks it to expand the map pod.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.Core.Services;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// The reinstall section of the device screen: lists the maps that can be installed again on
    /// the current device (its reinstallable and its rejected maps, less those already running)
    /// and reinstalls one through a prepare-updates operation, whose questions the updates screen
    /// asks; that screen is then shown with the map pod open.
    /// </summary>
    public class ReinstallViewModel : ScreenViewModel
    {
        private readonly IDeviceRepository m_deviceRepo;
        private readonly IUpdateRepository m_updateRepo;
        private readonly IOperationQueueRepository m_queueRepo;
        private readonly IModalService m_modalService;
        private readonly IEulaServiceAgent m_eulaService;
        /// <summary>
        /// Starts empty so that the Maps setter's cleanup loop has a list to walk on the first
        /// load.
        /// </summary>
        private List<UpdateModel> m_maps = new List<UpdateModel>();

        public ReinstallViewModel(IDeviceRepository deviceRepo, IUpdateRepository updateRepo, IOperationQueueRepository queueRepo,
                                  IModalService modalService, IEulaServiceAgent eulaService)
        {
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");
            GAssert.ArgumentIsNotNull(() => queueRepo, "queueRepo");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => eulaService, "eulaService");

            m_deviceRepo = deviceRepo;
            m_updateRepo = updateRepo;
            m_queueRepo = queueRepo;
            m_modalService = modalService;
            m_eulaService = eulaService;

            ReinstallCommand = new RelayCommand<UpdateModel>(Reinstall);
        }

        public List<UpdateModel> Maps
        {
            get { return m_maps; }
            private set
            {
                // The old models are cleaned up before they are dropped, so each load and each
                // Cleanup release the previous set.
                m_maps.ForEach(x => x.Cleanup());
                m_maps = value;
                RaisePropertyChanged(() => Maps);
            }
        }

        public RelayCommand<UpdateModel> ReinstallCommand { get; private set; }

        protected override void OnActivate()
        {
            m_deviceRepo.CurrentDeviceSwitched += DeviceRepoOnCurrentDeviceSwitched;
            // Pairs with the unsubscribes in Cleanup.
            m_updateRepo.PropertyChanged += UpdateRepoOnPropertyChanged;
            LoadMaps();
        }

        public override void Cleanup()
        {
            m_deviceRepo.CurrentDeviceSwitched -= DeviceRepoOnCurrentDeviceSwitched;
            m_updateRepo.PropertyChanged -= UpdateRepoOnPropertyChanged;
            // Assigning an empty list runs the setter, which cleans up the current models.
            Maps = new List<UpdateModel>();
            base.Cleanup();
        }

        private void LoadMaps()
        {
            var device = m_deviceRepo.CurrentDevice;
            var queue = device == null ? null : m_queueRepo.GetOperationQueue(device.UnitID);
            // Without a device, a queue for it or any reinstallable maps, the list is emptied.
            if (queue == null || m_updateRepo.MapReinstalls == null)
            {
                Maps = new List<UpdateModel>();
                return;
            }

            // Rejected maps are optional: null counts as none.
            var rejected = m_updateRepo.RejectedMaps ?? Enumerable.Empty<CoreMapUpdateDto>();
            // Example: reinstalls A and B, rejected C, and a running operation keyed B give models
            // for A and C. Every model is built for the unit install location and bound to this
            // device's queue.
            Maps = m_updateRepo.MapReinstalls.Concat(rejected)
                .Where(x => !m_updateRepo.RunningOperations.Any(y => y.Key.Equals(x.Key)))
                .Select(x => new UpdateModel(x, m_deviceRepo, queue, m_updateRepo, m_modalService, CoreInstallLocations.Unit))
                .ToList();
        }

        private void Reinstall(UpdateModel map)
        {
            var device = m_deviceRepo.CurrentDevice;
            var queue = device == null ? null : m_queueRepo.GetOperationQueue(device.UnitID);
            // The command has no can-execute, so a null map, or a device without a queue, is
            // ignored here.
            if (map == null || queue == null)
            {
                return;
            }

            GLog.Info("Reinstalling {0} on device {1}", map.DisplayName, device.UnitID);
            // The chosen map is the only selection, and a copy of the whole current list is passed
            // alongside it; the download and backup paths come from the settings.
            queue.QueuePrepareUpdatesOperation(device, m_queueRepo, m_updateRepo, m_eulaService,
                                               new List<UpdateModel> { map }, m_maps.ToList(),
                                               Settings.Default.DownloadPath, Settings.Default.BackupPath);

            var args = new Dictionary<string, object>
            {
                {"PodsToExpand", UpdatePodType.Map}
            };
            // The screen change is sent right after the operation is queued, without waiting for
            // it.
            ChangeScreenMessage.Send(ScreenType.MainUpdate, args);
        }

        private void DeviceRepoOnCurrentDeviceSwitched(object sender, KnownDeviceEventArgs e)
        {
            // Rebuilds the list from the new device's maps and queue.
            LoadMaps();
        }

        private void UpdateRepoOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These are the three repository properties that LoadMaps reads; other changes are
            // ignored.
            if (e.PropertyName == "MapReinstalls" || e.PropertyName == "RejectedMaps" || e.PropertyName == "RunningOperations")
            {
                LoadMaps();
            }
        }
    }
}
