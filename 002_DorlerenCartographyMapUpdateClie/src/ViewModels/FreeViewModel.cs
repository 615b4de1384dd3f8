/*
 * Lists the free garage items the update repository offers for the current device and tracks which
 * of them can be installed. On activation the screen subscribes to device switches, garage status
 * changes and repository property changes, asks the server when nothing is cached, and builds
 * models. Every later change (a finished check, a change to running operations, or a new current
 * device) rebuilds the whole model list through SetUpModels, while other status changes only
 * refresh the loading and failure flags. Cleanup must detach the same three handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Models;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// The extras screen: the free garage content (vehicles, voices, collections) the server
    /// offers for the current device, filtered by kind. Each item installs through the device's
    /// queue; an item can be installed when it is not on the device and not being installed.
    /// </summary>
    public class FreeViewModel : ScreenViewModel
    {
        private readonly IDeviceRepository m_deviceRepo;
        private readonly IUpdateRepository m_updateRepo;
        private readonly IOperationQueueRepository m_queueRepo;
        private readonly IDeviceIO m_deviceIO;
        /// <summary>
        /// Replaced wholesale on each rebuild, never changed in place; starts empty so Updates
        /// works before the first build.
        /// </summary>
        private List<GarageUpdateModel> m_allUpdates = new List<GarageUpdateModel>();
        private CoreGarageContentType m_selectedContentType = CoreGarageContentType.All;
        private GarageUpdateModel m_selectedUpdate;

        public FreeViewModel(IDeviceRepository deviceRepo, IUpdateRepository updateRepo, IOperationQueueRepository queueRepo, IDeviceIO deviceIO)
        {
            GLog.Info("Extras loaded");
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");
            GAssert.ArgumentIsNotNull(() => queueRepo, "queueRepo");
            GAssert.ArgumentIsNotNull(() => deviceIO, "deviceIO");

            m_deviceRepo = deviceRepo;
            m_updateRepo = updateRepo;
            m_queueRepo = queueRepo;
            m_deviceIO = deviceIO;

            // Fixed choices for the filter; All is handled specially in Updates rather than tested
            // as a flag.
            ContentTypes = new List<CoreGarageContentType>
            {
                CoreGarageContentType.All,
                CoreGarageContentType.Vehicle,
                CoreGarageContentType.Voices,
                CoreGarageContentType.Collection
            };

            RefreshCommand = new RelayCommand(Refresh);
        }

        public List<CoreGarageContentType> ContentTypes { get; private set; }

        public CoreGarageContentType SelectedContentType
        {
            get { return m_selectedContentType; }
            set
            {
                m_selectedContentType = value;
                RaisePropertyChanged(() => SelectedContentType);
                // Updates is computed from the selection, so the list must be re-announced
                // whenever the kind changes.
                RaisePropertyChanged(() => Updates);
            }
        }

        /// <summary>
        /// The items of the selected kind; All shows every item.
        /// </summary>
        public List<GarageUpdateModel> Updates
        {
            get
            {
                // ContentType is tested as a flag set: an item tagged with both Vehicle and Voices
                // shares a flag with either choice and so shows under both. Each get returns a
                // fresh list.
                return m_allUpdates
                    .Where(x => m_selectedContentType == CoreGarageContentType.All || (x.Dto.ContentType & m_selectedContentType) != 0)
                    .ToList();
            }
        }

        public GarageUpdateModel SelectedUpdate
        {
            get { return m_selectedUpdate; }
            set
            {
                m_selectedUpdate = value;
                RaisePropertyChanged(() => SelectedUpdate);
            }
        }

        public bool IsLoading
        {
            // Read from the repository on every get, so bindings see a change only when
            // SetUpModels or the status handler raises it.
            get { return m_updateRepo.GarageStatus == UpdateStatus.CheckingServer; }
        }

        public bool HasFailed
        {
            get { return m_updateRepo.GarageStatus == UpdateStatus.CheckFailed; }
        }

        public RelayCommand RefreshCommand { get; private set; }

        protected override void OnActivate()
        {
            // Handlers are attached before Refresh so a status change raised by the check is not
            // missed.
            m_deviceRepo.CurrentDeviceSwitched += DeviceRepoOnCurrentDeviceSwitched;
            m_updateRepo.GarageStatusChanged += UpdateRepoOnGarageStatusChanged;
            m_updateRepo.PropertyChanged += UpdateRepoOnPropertyChanged;

            // Content comes from the server once; later visits reuse it until refreshed.
            if (m_updateRepo.GarageUpdates == null || !m_updateRepo.GarageUpdates.Any())
            {
                Refresh();
            }

            // Builds from whatever is cached now; if a check was just started this may be empty
            // until UpdatesRetrieved triggers another build.
            SetUpModels();
        }

        public override void Cleanup()
        {
            m_deviceRepo.CurrentDeviceSwitched -= DeviceRepoOnCurrentDeviceSwitched;
            m_updateRepo.GarageStatusChanged -= UpdateRepoOnGarageStatusChanged;
            m_updateRepo.PropertyChanged -= UpdateRepoOnPropertyChanged;
            base.Cleanup();
        }

        private void Refresh()
        {
            m_updateRepo.CheckForGarageUpdates();
        }

        /// <summary>
        /// Builds one model per item for the current device. Related items are linked by key.
        /// </summary>
        private void SetUpModels()
        {
            IClientDevice device = m_deviceRepo.CurrentDevice;
            var garageUpdates = m_updateRepo.GarageUpdates;
            // Without a current device or fetched content the list is emptied, which also clears
            // the selection below.
            if (device == null || garageUpdates == null)
            {
                m_allUpdates = new List<GarageUpdateModel>();
            }
            else
            {
                // Keys of operations in progress, gathered once into a set so each item's check is
                // one lookup; repeated keys collapse.
                var runningKeys = new HashSet<string>(m_updateRepo.RunningOperations.Select(x => x.Key));
                m_allUpdates = garageUpdates
                    .Select(dto => new GarageUpdateModel(dto, m_queueRepo, device, m_updateRepo))
                    .ToList();

                foreach (var model in m_allUpdates)
                {
                    // Each model scans the full list, so only items in the same fetched batch are
                    // linked; related keys with no match are left out.
                    model.RelatedUpdates = m_allUpdates.Where(x => model.Dto.RelatedKeys.Contains(x.Dto.Key)).ToList();
                    // Installable only when no running operation has the item's key and its file
                    // is not found on the device; a failed device check counts as not present.
                    model.CanInstall = !runningKeys.Contains(model.Dto.Key) && !IsOnDevice(model);
                }
            }

            // Every rebuild creates new models, so the selection resets to the first item, or to
            // null when the list is empty.
            SelectedUpdate = m_allUpdates.FirstOrDefault();
            RaisePropertyChanged(() => Updates);
            RaisePropertyChanged(() => IsLoading);
            RaisePropertyChanged(() => HasFailed);
        }

        /// <summary>
        /// An item is on the device when its file is there with the same name.
        /// </summary>
        private bool IsOnDevice(GarageUpdateModel model)
        {
            try
            {
                var path = model.DeviceFilePath;
                var device = m_deviceRepo.CurrentDevice;
                // Any missing piece (file path, device or mount point) answers false, so the item
                // is treated as absent and offered for install.
                return path != null && device != null && device.MountPoint != null &&
                       m_deviceIO.FileExistsInternal(device.MountPoint, path);
            }
            catch (Exception ex)
            {
                GLog.Warning("Unable to check whether {0} is on the device", model.Dto.Key);
                GLog.Warning(ex);
                // Errors reading the device are logged and treated as absent, so one unreadable
                // item does not stop the rebuild.
                return false;
            }
        }

        private void UpdateRepoOnGarageStatusChanged(object sender, EventArgs e)
        {
            // Only a successful retrieval has new content to build; checking and failed states
            // change just the two flags.
            if (m_updateRepo.GarageStatus == UpdateStatus.UpdatesRetrieved)
            {
                SetUpModels();
            }
            else
            {
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => HasFailed);
            }
        }

        private void UpdateRepoOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RunningOperations")
            {
                // A started or finished operation changes which items can be installed, so all
                // models are rebuilt.
                SetUpModels();
            }
        }

        private void DeviceRepoOnCurrentDeviceSwitched(object sender, KnownDeviceEventArgs e)
        {
            // Models are built for a specific device, so a switch needs new ones.
            SetUpModels();
        }
    }
}
