/*
 * Presents a device's software-related updates as one collapsible pod. It builds its update list
 * from the update repository and reads its running state from the repository's current queue
 * progress. SetUpModels fills Updates, and the header and subtitle texts are derived from the size
 * of that list. The constructor subscribes to repository and queue-progress change events, and
 * Cleanup must be called to detach them. Progress events are turned into change notifications for
 * the pod's own properties.
 */
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Extensions;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class SoftwareUpdatePodViewModel : UpdatePodViewModel
    {
        public override string HeaderPath
        {
            get { return ExpressConstants.SoftwareHeaderGraphic; }
        }

        /// <summary>
        /// A count of exactly one gives the single-update title. Any other count, zero included,
        /// gives the plural title.
        /// </summary>
        public override string HeaderText
        {
            get
            {
                var updateCount = Updates.Count;
                if (updateCount == 1)
                    return Resources.SoftwareUpdateSingle;

                return Resources.SoftwareUpdateMultiple;
            }
        }

        public override string HeaderSubtitleText
        {
            get
            {
                var updateCount = Updates.Count;
                if (updateCount == 0)
                    return Resources.SoftwareIsUpToDate;

                // With one update its display name is shown. With two or more only the count is
                // shown, for example "3".
                if (updateCount == 1)
                    return string.Format(Resources.UpdateReadySingle, Updates.First().DisplayName);

                return string.Format(Resources.UpdateReadyMultiple, updateCount);
            }
        }

        public override bool IsPodUpdateRunning
        {
            get
            {
                // The queue progress can be absent when no queue is active, and then the pod
                // reports that no update is running.
                var progress = m_updateRepo.CurrentQueueProgress;
                return progress != null && progress.IsSoftwareUpdateRunning;
            }
        }

        public override bool IsPodUpToDate
        {
            get { return !Updates.Any(); }
        }

        public override OperationBarrier OverallUpdateBarriers
        {
            get
            {
                var progress = m_updateRepo.CurrentQueueProgress;
                // Without queue progress, the default value of the barrier type is returned, so
                // bindings never see null.
                return progress != null ? progress.OverallSoftwareUpdateBarriers : default(OperationBarrier);
            }
        }

        public override OperationPhase OverallUpdatePhase
        {
            get
            {
                var progress = m_updateRepo.CurrentQueueProgress;
                return progress != null ? progress.OverallSoftwareUpdatePhase : default(OperationPhase);
            }
        }

        public override string UpToDateText
        {
            get
            {
                // With no connected device the text is empty, not a formatted version.
                if (DeviceRepo.CurrentDevice == null)
                    return string.Empty;
                return string.Format(Resources.VersionFormat, DeviceRepo.CurrentDevice.DisplayFirmwareVersion);
            }
        }

        public override bool IsPodVisible
        {
            get
            {
                // The pod is hidden both when no device is present and when the device's market
                // segment is Unknown.
                return DeviceRepo.CurrentDevice != null &&
                       !DeviceRepo.CurrentDevice.MarketSegment.Equals(CoreMarketSegment.Unknown);
            }
        }

        public SoftwareUpdatePodViewModel(IDeviceRepository deviceRepo,
                                          IUpdateRepository updateRepo,
                                          IOperationQueueRepository queueRepo,
                                          IModalService modalService)
        {
            GLog.Info("Map update pod loaded");

            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");
            GAssert.ArgumentIsNotNull(() => queueRepo, "queueRepo");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            DeviceRepo = deviceRepo;
            m_updateRepo = updateRepo;
            m_operationQueueRepo = queueRepo;
            m_modalService = modalService;

            m_updateRepo.PropertyChanged += UpdateRepoOnPropertyChanged;
            // The progress object is captured once here, so Cleanup can unsubscribe from that same
            // instance.
            m_queueProgress = m_updateRepo.CurrentQueueProgress;
            if (m_queueProgress != null)
                m_queueProgress.PropertyChanged += CurrentQueueProgressPropertyChanged;

            CancelUpdateCommand = new GalaSoft.MvvmLight.Command.RelayCommand<UpdateModel>(CancelUpdate);
        }

        /// <summary>
        /// Both handlers are detached before the base cleanup runs, so this view model stops
        /// receiving events from the repository and the progress object.
        /// </summary>
        public override void Cleanup()
        {
            m_updateRepo.PropertyChanged -= UpdateRepoOnPropertyChanged;
            if (m_queueProgress != null)
                m_queueProgress.PropertyChanged -= CurrentQueueProgressPropertyChanged;

            base.Cleanup();
        }

        public override void SetUpModels(IOperationQueue queue)
        {
            // Without a device nothing is rebuilt, so Updates keeps its previous contents.
            if (DeviceRepo.CurrentDevice == null)
                return;

            var updateList = new System.Collections.Generic.List<UpdateModel>();

            #region SOFTWARES

            if (m_updateRepo.SoftwareRecommended != null)
            {
                // OrderByDescending on a boolean puts primary firmware first. The remaining
                // updates follow by ascending ChangeSeverity.
                updateList.AddRange(m_updateRepo.SoftwareRecommended
                    .OrderByDescending(x => x.IsPrimaryFirmware)
                    .ThenBy(x => x.ChangeSeverity)
                    .Select(update => new UpdateModel(update, DeviceRepo, queue, m_updateRepo, m_modalService)));
            }

            #endregion

            #region SOFTWARES - Optional

            if (m_updateRepo.SoftwareOptional != null)
            {
                // The inner join keeps only optional updates whose Key matches a running
                // operation's Key. An update matched by two operations with the same key is added
                // twice.
                var filtered = m_updateRepo.SoftwareOptional
                    .Join(m_updateRepo.RunningOperations,
                          sw => sw.Key,
                          op => op.Key,
                          (sw, op) => sw);

                updateList.AddRange(filtered.Select(optional => new UpdateModel(optional, DeviceRepo, queue, m_updateRepo, m_modalService)));
            }

            #endregion

            #region GARAGES

            if (m_updateRepo.GarageUpdates != null)
            {
                // Garage updates are filtered the same way, by matching their Key against the
                // running operations.
                var filtered = m_updateRepo.GarageUpdates
                    .Join(m_updateRepo.RunningOperations,
                          gar => gar.Key,
                          op => op.Key,
                          (gar, op) => gar);

                updateList.AddRange(filtered.Select(garage => new UpdateModel(garage, DeviceRepo, queue, m_updateRepo, m_modalService)));
            }

            #endregion

            #region LANGUAGE PACKS

            if (m_updateRepo.LanguagePacks != null)
            {
                // Language packs are matched on Locale instead of Key, and the matches are then
                // sorted alphabetically by DisplayName.
                var filtered = m_updateRepo.LanguagePacks
                    .Join(m_updateRepo.RunningOperations,
                          lp => lp.Locale,
                          op => op.Key,
                          (sw, op) => sw)
                                .OrderBy(x => x.DisplayName);

                updateList.AddRange(filtered.Select(pack => new UpdateModel(pack, DeviceRepo, queue, m_updateRepo, m_modalService)));
            }

            #endregion

            // The list is built in order: recommended updates, then optional updates, then garage
            // updates, then language packs.
            Updates = updateList;
            // An empty list collapses the pods. The header is refreshed in either case, so the
            // subtitle can switch to the up-to-date text.
            if (!updateList.Any())
            {
                OnCollapsePods();
            }
            UpdatePodHeader();
        }

        protected override void UpdateOnDisplayNameChanged(object sender, System.EventArgs e)
        {
            var update = sender as UpdateModel;
            if (update == null)
                return;
            // Only name changes on software updates refresh the Updates binding. Garage and
            // language pack name changes are ignored here.
            if (update.UpdateType == CoreUpdateType.Software)
                RaisePropertyChanged(() => Updates);
        }

        protected override void CurrentQueueProgressPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Progress property names are mapped to this pod's own properties, and any other
            // property name is ignored.
            if (e.PropertyName.Equals("IsSoftwareUpdateRunning"))
                RaisePropertyChanged(() => IsPodUpdateRunning);
            else if (e.PropertyName.Equals("OverallSoftwareUpdateBarriers"))
                RaisePropertyChanged(() => OverallUpdateBarriers);
            else if (e.PropertyName.Equals("OverallSoftwareUpdatePhase"))
                RaisePropertyChanged(() => OverallUpdatePhase);
        }
    }
}
