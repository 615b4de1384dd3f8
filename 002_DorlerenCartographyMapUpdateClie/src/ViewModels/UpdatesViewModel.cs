using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.Core.Services;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// The updates screen: hosts the map, software, apps-update, sync and apps pods and the info
    /// pods for the current device, starts updates through a prepare-updates operation, and turns
    /// the user barriers that operation raises (licence agreements, USB mode, drive space, golf map
    /// choice), a map update's wait for the user's install choice and a software update's wait for
    /// leave to delete activities into their modals, passing each answer back to the device's
    /// operation queue.
    /// </summary>
    public class UpdatesViewModel : ScreenViewModel
    {
        #region Fields

        private readonly IDeviceRepository m_deviceRepo;
        private readonly IUpdateRepository m_updateRepo;
        private readonly IOperationQueueRepository m_queueRepo;
        private readonly IModalService m_modalService;
        private readonly IEulaServiceAgent m_eulaService;
        private readonly IDeviceIO m_deviceIO;
        private readonly List<UpdatePodViewModel> m_updatePods;
        private readonly object m_barrierLock = new object();

        private IOperationQueueProgress m_queueProgress;

        /// <summary>
        /// The barrier whose modal is open, so that repeated progress notifications do not open
        /// it twice; None when no barrier modal is open.
        /// </summary>
        private OperationBarrier m_barrierShowing = OperationBarrier.None;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The barrier watch starts here rather than on activation, so that a prepare operation
        /// queued from another screen still gets its answers.
        /// </summary>
        public UpdatesViewModel(IDeviceRepository deviceRepo, IUpdateRepository updateRepo, IOperationQueueRepository queueRepo,
                                IModalService modalService, IEulaServiceAgent eulaService, IDeviceIO deviceIO,
                                MapUpdatePodViewModel mapUpdatePod, SoftwareUpdatePodViewModel softwareUpdatePod,
                                AppsUpdatePodViewModel appsUpdatePod, SyncPodViewModel syncPod, AppsPodViewModel appsPod,
                                AviationInfoPodViewModel aviationInfoPod, PurchasableInfoPodViewModel purchasableInfoPod)
        {
            GLog.Info("Updates loaded");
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
            m_deviceIO = deviceIO;

            MapUpdatePod = mapUpdatePod;
            SoftwareUpdatePod = softwareUpdatePod;
            AppsUpdatePod = appsUpdatePod;
            SyncPod = syncPod;
            AppsPod = appsPod;
            AviationInfoPod = aviationInfoPod;
            PurchasableInfoPod = purchasableInfoPod;
            m_updatePods = new List<UpdatePodViewModel> { mapUpdatePod, softwareUpdatePod, appsUpdatePod };

            CheckForUpdatesCommand = new RelayCommand(CheckForUpdates, () => !IsCheckingForUpdates, keepTargetAlive: true);
            InstallAllCommand = new RelayCommand(InstallAll, () => CanInstallAll, keepTargetAlive: true);
            InstallUpdateCommand = new RelayCommand<UpdateModel>(InstallUpdate);

            m_updateRepo.PropertyChanged += UpdateRepoOnPropertyChanged;
            WatchQueueProgress(m_updateRepo.CurrentQueueProgress);
        }

        #endregion Constructors

        #region Properties

        public MapUpdatePodViewModel MapUpdatePod { get; private set; }

        public SoftwareUpdatePodViewModel SoftwareUpdatePod { get; private set; }

        public AppsUpdatePodViewModel AppsUpdatePod { get; private set; }

        public SyncPodViewModel SyncPod { get; private set; }

        public AppsPodViewModel AppsPod { get; private set; }

        public AviationInfoPodViewModel AviationInfoPod { get; private set; }

        public PurchasableInfoPodViewModel PurchasableInfoPod { get; private set; }

        public bool IsCheckingForUpdates
        {
            get { return m_updateRepo.MapAndSoftwareStatus == UpdateStatus.CheckingServer; }
        }

        public bool HasCheckFailed
        {
            get { return m_updateRepo.MapAndSoftwareStatus == UpdateStatus.CheckFailed; }
        }

        /// <summary>
        /// The updates of every update pod that can still be started.
        /// </summary>
        public IEnumerable<UpdateModel> StartableUpdates
        {
            get { return m_updatePods.SelectMany(x => x.Updates).Where(x => x.CanStart || x.IsFailed); }
        }

        public bool CanInstallAll
        {
            get { return m_deviceRepo.CurrentDevice != null && StartableUpdates.Any(); }
        }

        public RelayCommand CheckForUpdatesCommand { get; private set; }

        public RelayCommand InstallAllCommand { get; private set; }

        public RelayCommand<UpdateModel> InstallUpdateCommand { get; private set; }

        #endregion Properties

        #region Screen

        protected override void OnActivate()
        {
            m_deviceRepo.CurrentDeviceSwitched += DeviceRepoOnCurrentDeviceSwitched;
            m_updateRepo.MapAndSoftwareStatusChanged += UpdateRepoOnMapAndSoftwareStatusChanged;
            foreach (var pod in m_updatePods)
            {
                pod.ExpandPods += PodOnExpandPods;
                pod.CollapsePods += PodOnCollapsePods;
            }

            SyncPod.Activate();
            AppsPod.Activate();
            AviationInfoPod.Activate();
            PurchasableInfoPod.Activate();

            SetUpPods();
        }

        /// <summary>
        /// Removes what OnActivate added and deactivates the pods; the barrier watch set up in the
        /// constructor stays.
        /// </summary>
        public override void Cleanup()
        {
            m_deviceRepo.CurrentDeviceSwitched -= DeviceRepoOnCurrentDeviceSwitched;
            m_updateRepo.MapAndSoftwareStatusChanged -= UpdateRepoOnMapAndSoftwareStatusChanged;
            foreach (var pod in m_updatePods)
            {
                pod.ExpandPods -= PodOnExpandPods;
                pod.CollapsePods -= PodOnCollapsePods;
            }

            SyncPod.Deactivate();
            AppsPod.Deactivate();
            AviationInfoPod.Deactivate();
            PurchasableInfoPod.Deactivate();
        }

        #endregion Screen

        #region Methods

        /// <summary>
        /// Expands every pod whose flag is set, for example Map | Software after a restart
        /// prompt.
        /// </summary>
        public void ExpandPods(UpdatePodType podsToExpand)
        {
            if (podsToExpand.HasFlag(UpdatePodType.Map))
            {
                MapUpdatePod.OnExpandPods();
            }

            if (podsToExpand.HasFlag(UpdatePodType.Software))
            {
                SoftwareUpdatePod.OnExpandPods();
            }

            if (podsToExpand.HasFlag(UpdatePodType.Apps))
            {
                AppsUpdatePod.OnExpandPods();
            }

            if (podsToExpand.HasFlag(UpdatePodType.Sync))
            {
                SyncPod.OnExpandPods();
            }
        }

        /// <summary>
        /// Rebuilds every pod from the current device's queue. With no device or no queue the
        /// pods keep what they show.
        /// </summary>
        private void SetUpPods()
        {
            var device = m_deviceRepo.CurrentDevice;
            if (device == null)
            {
                return;
            }

            var queue = m_queueRepo.GetOperationQueue(device.UnitID);
            if (queue == null)
            {
                GLog.Warning("No operation queue for device {0}", device.UnitID);
                return;
            }

            foreach (var pod in m_updatePods)
            {
                pod.SetUpModels(queue);
            }

            SyncPod.SetUpSyncs(queue);
            AppsPod.SetApps(queue);

            RaiseUpdateStateChanged();
        }

        private void CheckForUpdates()
        {
            m_updateRepo.CheckForDeviceUpdates();
        }

        private void InstallAll()
        {
            StartUpdates(StartableUpdates.ToList());
        }

        private void InstallUpdate(UpdateModel update)
        {
            if (update == null)
            {
                return;
            }

            StartUpdates(new List<UpdateModel> { update });
        }

        /// <summary>
        /// Hands the chosen updates to a prepare-updates operation on the current device's queue.
        /// That operation asks for anything the user must decide (through the barriers watched
        /// below) and then starts them; the map updates of all pods go with it, for the golf map
        /// choice.
        /// </summary>
        private void StartUpdates(List<UpdateModel> updatesToInstall)
        {
            var device = m_deviceRepo.CurrentDevice;
            if (device == null || !updatesToInstall.Any())
            {
                return;
            }

            var queue = m_queueRepo.GetOperationQueue(device.UnitID);
            if (queue == null)
            {
                GLog.Warning("Cannot start updates: no operation queue for device {0}", device.UnitID);
                return;
            }

            GLog.Info("Starting {0} updates on device {1}", updatesToInstall.Count, device.UnitID);
            var availableUpdates = m_updatePods.SelectMany(x => x.Updates).ToList();
            queue.QueuePrepareUpdatesOperation(device, m_queueRepo, m_updateRepo, m_eulaService, updatesToInstall, availableUpdates,
                                               Settings.Default.DownloadPath, Settings.Default.BackupPath);
            RaiseUpdateStateChanged();
        }

        private void RaiseUpdateStateChanged()
        {
            RaisePropertyChanged(() => IsCheckingForUpdates);
            RaisePropertyChanged(() => HasCheckFailed);
            RaisePropertyChanged(() => CanInstallAll);
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                CheckForUpdatesCommand.RaiseCanExecuteChanged();
                InstallAllCommand.RaiseCanExecuteChanged();
            });
        }

        #endregion Methods

        #region Barriers

        /// <summary>
        /// Follows the queue progress the repository reports for the current device, moving the
        /// handler when it is replaced, and looks at its barriers once at once.
        /// </summary>
        private void WatchQueueProgress(IOperationQueueProgress queueProgress)
        {
            if (m_queueProgress != null)
            {
                m_queueProgress.PropertyChanged -= QueueProgressOnPropertyChanged;
            }

            m_queueProgress = queueProgress;

            if (m_queueProgress != null)
            {
                m_queueProgress.PropertyChanged += QueueProgressOnPropertyChanged;
                CheckBarriers();
            }
        }

        /// <summary>
        /// The user barrier a prepare operation (or a map or software update, WaitingForUserInput)
        /// waits on, in the order the operation raises them; None when it waits on nothing the user
        /// must answer.
        /// </summary>
        private static OperationBarrier GetUserBarrier(OperationBarrier barriers)
        {
            var userBarriers = new[]
            {
                OperationBarrier.WaitingForUserEulas,
                OperationBarrier.WaitingForDoNotDisconnectConfirmation,
                OperationBarrier.WaitingForUserDriveSpace,
                OperationBarrier.WaitingForUserGolfMapChoice,
                OperationBarrier.WaitingForUserInput
            };

            return userBarriers.FirstOrDefault(x => barriers.HasFlag(x));
        }

        /// <summary>
        /// Opens the modal for the user barrier of the prepare operation, map update or software
        /// update of the current queue, if it has one and none is open yet.
        /// </summary>
        private void CheckBarriers()
        {
            var queueProgress = m_queueProgress;
            if (queueProgress == null || GetUserBarrier(queueProgress.AllOperationBarriers) == OperationBarrier.None)
            {
                return;
            }

            var queue = m_queueRepo.GetOperationQueue(queueProgress.UnitID);
            if (queue == null)
            {
                return;
            }

            var prepareOp = queue.GetDeviceOpProgresses()
                .FirstOrDefault(x => (x.Type == DeviceOpType.PrepareUpdates || x.Type == DeviceOpType.MapUpdate || x.Type == DeviceOpType.SoftwareUpdate) && !x.IsComplete && GetUserBarrier(x.Barriers) != OperationBarrier.None);
            if (prepareOp == null)
            {
                return;
            }

            var barrier = GetUserBarrier(prepareOp.Barriers);
            lock (m_barrierLock)
            {
                if (barrier == OperationBarrier.None || m_barrierShowing != OperationBarrier.None)
                {
                    return;
                }

                m_barrierShowing = barrier;
            }

            GLog.Info("Operation {0} waits for {1}", prepareOp.Key, barrier);
            DispatcherHelper.CheckBeginInvokeOnUI(() => ShowBarrierModal(barrier, queue, prepareOp));
        }

        /// <summary>
        /// Each modal's answer goes back to the queue, which clears the barrier and moves the
        /// operation on (or cancels it when the answer is no).
        /// </summary>
        private void ShowBarrierModal(OperationBarrier barrier, IOperationQueue queue, IDeviceOpProgress prepareOp)
        {
            var device = m_deviceRepo.AllDevices.FirstOrDefault(x => x.UnitID == queue.UnitID);
            switch (barrier)
            {
                case OperationBarrier.WaitingForUserEulas:
                {
                    var eulas = queue.GetPrepareUpdatesEulas(prepareOp.Key);
                    m_modalService.NavigateTo<bool>(new EulaViewModel(eulas, m_eulaService, m_modalService), didAccept =>
                    {
                        BarrierAnswered();
                        queue.OnPrepareUpdatesEulasResult(didAccept);
                    });
                    break;
                }
                case OperationBarrier.WaitingForDoNotDisconnectConfirmation:
                {
                    m_modalService.NavigateTo<bool>(new DoNotDisconnectViewModel(m_modalService), isOkay =>
                    {
                        BarrierAnswered();
                        queue.OnPrepareUpdatesUserConfirmationResult(isOkay);
                    });
                    break;
                }
                case OperationBarrier.WaitingForUserDriveSpace:
                {
                    var installSize = queue.GetPrepareUpdatesInstallSize(prepareOp.Key);
                    m_modalService.NavigateTo<bool>(new InsufficientDriveSpaceViewModel(installSize, m_modalService), isOkay =>
                    {
                        BarrierAnswered();
                        queue.OnPrepareUpdatesDriveSpaceResult(isOkay);
                    });
                    break;
                }
                case OperationBarrier.WaitingForUserGolfMapChoice:
                {
                    // The interrogator's golf map page passes the choice to the queue itself.
                    var availableMaps = queue.GetAvailableGolfMaps(prepareOp.Key);
                    m_modalService.NavigateTo<bool>(new InterrogatorViewModel(device, m_deviceIO, m_queueRepo, prepareOp, m_modalService, availableMaps), didContinue => InterrogatorClosed(queue, prepareOp, didContinue));
                    break;
                }
                case OperationBarrier.WaitingForUserInput:
                {
                    if (prepareOp.Type == DeviceOpType.SoftwareUpdate)
                    {
                        // A Recreation device lacks space for the firmware: going on deletes its
                        // oldest activities, going back cancels the update.
                        m_modalService.NavigateTo<bool>(new DeleteActivitiesViewModel(m_modalService), didContinue =>
                        {
                            BarrierAnswered();
                            queue.OnFirmwareContinuePrompt(!didContinue);
                        });
                        break;
                    }

                    // The map does not fit as it is: the interrogator's pages pass the choice to the queue.
                    var options = queue.GetMapInstallOptions(prepareOp.Key);
                    m_modalService.NavigateTo<bool>(new InterrogatorViewModel(device, m_deviceIO, m_queueRepo, prepareOp, options, m_modalService), didContinue => InterrogatorClosed(queue, prepareOp, didContinue));
                    break;
                }
                default:
                    BarrierAnswered();
                    break;
            }
        }

        /// <summary>
        /// The interrogator's pages pass the user's choice to the queue and close it with true (so
        /// does a failed operation); closed without one, the waiting operation is cancelled, so that
        /// it no longer holds the device's queue.
        /// </summary>
        private void InterrogatorClosed(IOperationQueue queue, IDeviceOpProgress waitingOp, bool didContinue)
        {
            if (!didContinue)
            {
                queue.CancelOperation(waitingOp.Key);
            }

            BarrierAnswered();
        }

        private void BarrierAnswered()
        {
            lock (m_barrierLock)
            {
                m_barrierShowing = OperationBarrier.None;
            }
        }

        #endregion Barriers

        #region Event handlers

        private void UpdateRepoOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentQueueProgress")
            {
                WatchQueueProgress(m_updateRepo.CurrentQueueProgress);
            }
            else if (IsActive && e.PropertyName == "MapAndSoftwareStatus")
            {
                RaiseUpdateStateChanged();
            }
        }

        private void QueueProgressOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AllOperationBarriers")
            {
                CheckBarriers();
            }
            else if (IsActive && e.PropertyName == "IsRunning")
            {
                RaisePropertyChanged(() => CanInstallAll);
            }
        }

        /// <summary>
        /// New updates from the server rebuild the pods.
        /// </summary>
        private void UpdateRepoOnMapAndSoftwareStatusChanged(object sender, EventArgs e)
        {
            if (m_updateRepo.MapAndSoftwareStatus == UpdateStatus.UpdatesRetrieved)
            {
                SetUpPods();
            }
            else
            {
                RaiseUpdateStateChanged();
            }
        }

        private void DeviceRepoOnCurrentDeviceSwitched(object sender, KnownDeviceEventArgs e)
        {
            SetUpPods();
        }

        private void PodOnExpandPods(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => CanInstallAll);
        }

        private void PodOnCollapsePods(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => CanInstallAll);
        }

        #endregion Event handlers
    }
}
