using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Models;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    ///     Provides member data and functionality for a POD that will be shown on the Dashboard,
    ///     to indicate update status.
    /// </summary>
    public class MapUpdatePodViewModel : UpdatePodViewModel
    {
        private List<UpdateModel> m_installedMaps = new List<UpdateModel>();

        /// <summary>Initializes a new instance of the <see cref="MapUpdatePodViewModel" /> class.</summary>
        public MapUpdatePodViewModel(IDeviceRepository deviceRepo, IUpdateRepository updateRepo,
                                     IOperationQueueRepository queueRepo, IModalService modalService)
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

            // This handler is removed in Cleanup; without that, the repository keeps this view
            // model alive.
            m_updateRepo.PropertyChanged += UpdateRepoOnPropertyChanged;

            // The progress object is captured so the same instance can be unsubscribed in Cleanup.
            // It may be null, in which case no progress events are followed.
            m_queueProgress = m_updateRepo.CurrentQueueProgress;

            if (m_queueProgress != null)
                m_queueProgress.PropertyChanged += CurrentQueueProgressPropertyChanged;

            ReinstallMapsCommand = new RelayCommand(ReinstallMaps);

            CancelUpdateCommand = new RelayCommand<UpdateModel>(CancelUpdate);
        }

        /// <summary>
        ///     Gets the graphic path that should appear at the top of the POD
        /// </summary>
        public override string HeaderPath
        {
            get
            {
                // Every segment other than Golf, including Outdoor, gets the maps header graphic.
                if (DeviceRepo.CurrentDevice == null)
                    return ExpressConstants.MapsHeaderGraphic;
                switch (DeviceRepo.CurrentDevice.MarketSegment)
                {
                    case CoreMarketSegment.Golf:
                        return ExpressConstants.GolfHeaderGraphic;
                    case CoreMarketSegment.Outdoor:
                    default:
                        return ExpressConstants.MapsHeaderGraphic;
                }
            }
        }

        /// <summary>
        ///     Gets a string to appear in the POD's header, depending on the status of the updates list.
        /// </summary>
        public override string HeaderText
        {
            get
            {
                int updateCount = Updates.Count;
                if (updateCount == 1)
                {
                    return Resources.MapUpdateSingle;
                }
                return Resources.MapUpdateMultiple;
            }
        }

        /// <summary>
        ///     Gets a subtext that should appear in the POD's header.
        /// </summary>
        public override string HeaderSubtitleText
        {
            get
            {
                int updateCount = Updates.Count;
                if (updateCount == 0)
                    return Resources.MapsAreUpToDate;
                if (updateCount == 1)
                {
                    return string.Format(Resources.UpdateReadySingle, Updates.First().DisplayName);
                }
                return string.Format(Resources.UpdateReadyMultiple, updateCount);
            }
        }

        /// <summary>
        ///     Gets a flag that says whether or not a map update is running in the currently attached device.
        /// </summary>
        public override bool IsPodUpdateRunning
        {
            get
            {
                // This reads the repository's current progress on each call rather than the
                // m_queueProgress instance captured in the constructor.
                var progress = m_updateRepo.CurrentQueueProgress;
                return progress != null && progress.IsMapUpdateRunning;
            }
        }

        public override bool IsPodUpToDate
        {
            // Up to date means nothing is pending and at least one map is installed. A device with
            // no maps at all is not reported as up to date.
            get { return !Updates.Any() && m_installedMaps.Any(); }
        }

        /// <summary>
        ///     Gets the barrier(s) that the overall update is currently at for the entire POD.
        /// </summary>
        public override OperationBarrier OverallUpdateBarriers
        {
            get
            {
                var progress = m_updateRepo.CurrentQueueProgress;
                return progress != null ? progress.OverallMapUpdateBarriers : default(OperationBarrier);
            }
        }

        public override bool IsPodVisible
        {
            // The pod is shown when there is anything to list, either pending updates or installed
            // maps.
            get { return Updates.Any() || m_installedMaps.Any(); }
        }

        /// <summary>
        ///     Gets the phase that the overall update is currently in for the entire POD.
        /// </summary>
        public override OperationPhase OverallUpdatePhase
        {
            get
            {
                var progress = m_updateRepo.CurrentQueueProgress;
                return progress != null ? progress.OverallMapUpdatePhase : default(OperationPhase);
            }
        }

        /// <summary>
        ///     Gets the content that should appear in the reinstall maps link on the POD.
        /// </summary>
        public override string ReinstallMapLinkContent
        {
            get
            {
                // Any installed map whose recommended content is a sub-region switches the link to
                // the change-map wording. The Dto is cast with "as" and used without a null check,
                // so every installed map's Dto is expected to be a CoreMapUpdateDto.
                foreach (UpdateModel update in m_installedMaps)
                {
                    var map = update.Dto as CoreMapUpdateDto;
                    if (map.RecommendedContent != null && map.RecommendedContent.IsSubRegion)
                    {
                        return Resources.ReinstallChangeMap;
                    }
                }

                if (DeviceRepo.CurrentDevice != null)
                {
                    // Golf devices with rejected maps also get the change-map wording, even when
                    // no installed map is a sub-region.
                    if (DeviceRepo.CurrentDevice.MarketSegment == CoreMarketSegment.Golf && m_updateRepo.RejectedMaps.Any())
                    {
                        return Resources.ReinstallChangeMap;
                    }
                }

                return Resources.ReinstallMap;
            }
        }

        /// <summary>
        ///     Gets the markup for the list of up-to-date maps shown at the bottom of the POD.
        /// </summary>
        public override string UpToDateText
        {
            get
            {
                return m_installedMaps.Select(x => string.Format("{0} {1}", x.DisplayName, x.Version)).Join("\n");
            }
        }

        /// <summary>
        ///     Gets the list of every installed map on the attached device.
        /// </summary>
        public List<UpdateModel> InstalledMaps
        {
            get { return m_installedMaps; }
        }

        public RelayCommand ReinstallMapsCommand { get; private set; }

        public void ReinstallMaps()
        {
            var args = new Dictionary<string, object>
            {
                {"pod", DeviceInfoPod.Reinstall}
            };

            ChangeScreenMessage.Send(ScreenType.Install, args);
        }

        /// <summary>
        ///     Called when the pod needs to reset and recreate its models for displaying update information.
        /// </summary>
        public override void SetUpModels(IOperationQueue queue)
        {
            // With no device attached, the existing models are kept unchanged and nothing is
            // rebuilt.
            if (DeviceRepo.CurrentDevice == null)
                return;

            List<UpdateModel> updates = new List<UpdateModel>();
            List<UpdateModel> installedMaps = new List<UpdateModel>();

            if (m_updateRepo.MapUpdates != null)
            {
                foreach (var dto in m_updateRepo.MapUpdates)
                {
                    var installLocations = dto.SupportedInstallLocations;
                    // When the device is one of the supported locations, the model is limited to
                    // the device alone. Computer-side installs are then modelled separately below.
                    if (dto.SupportedInstallLocations.HasFlag(CoreInstallLocations.Unit))
                    {
                        installLocations = CoreInstallLocations.Unit;
                    }

                    var update = new UpdateModel(dto, DeviceRepo, queue, m_updateRepo, m_modalService, installLocations);

                    updates.Add(update);
                }

                // A map that supports device install can also be installing on the computer. That
                // install appears in RunningOperations under "ComputerInstall" plus the map key,
                // so joining on that composite key adds a second, computer-side model only for
                // installs currently running. For example, map key "A" matches operation key
                // "ComputerInstall" + "A".
                var computerInstalls = m_updateRepo.MapUpdates
                    .Where(x => x.SupportedInstallLocations.HasFlag(CoreInstallLocations.Unit))
                    .Join(m_updateRepo.RunningOperations, comp => "ComputerInstall" + comp.Key, op => op.Key, (comp, op) => comp);

                updates.AddRange(computerInstalls.Select(install => new UpdateModel(install, DeviceRepo, queue, m_updateRepo, m_modalService, CoreInstallLocations.Computer)));
            }

            if (m_updateRepo.MapReinstalls != null)
            {
                // Reinstalls whose key matches a running operation are shown as updates in
                // progress. All others go to the installed-maps list, so a map never appears in
                // both lists.
                var commonReinstalls = m_updateRepo.MapReinstalls.Join(m_updateRepo.RunningOperations, map => map.Key, op => op.Key, (map, op) => map);
                installedMaps.AddRange(m_updateRepo.MapReinstalls.Except(commonReinstalls).Select(installed => new UpdateModel(installed, DeviceRepo, queue, m_updateRepo, m_modalService, CoreInstallLocations.Unit)));
                updates.AddRange(commonReinstalls.Select(reinstall => new UpdateModel(reinstall, DeviceRepo, queue, m_updateRepo, m_modalService, CoreInstallLocations.Unit)));

                var computerReinstalls = m_updateRepo.MapReinstalls
                .Join(m_updateRepo.RunningOperations, comp => "ComputerInstall" + comp.Key, op => op.Key, (comp, op) => comp);

                updates.AddRange(computerReinstalls.Select(install => new UpdateModel(install, DeviceRepo, queue, m_updateRepo, m_modalService, CoreInstallLocations.Computer)));
            }

            // The new installed-maps list is assigned before Updates is set, because setting
            // Updates and then UpdatePodHeader make the header and visibility properties read
            // m_installedMaps again; assigning it later would show the previous device's maps.
            m_installedMaps = installedMaps;

            //** THIS ORDERING IS IMPORTANT **

            Updates = updates;

            // An empty updates list collapses the pods. Visibility may still hold when installed
            // maps exist, because IsPodVisible also checks m_installedMaps.
            if (!updates.Any())
                OnCollapsePods();

            // The reinstall link text depends on m_installedMaps, which has just been replaced, so
            // it is raised here explicitly.
            RaisePropertyChanged(() => ReinstallMapLinkContent);

            UpdatePodHeader();
        }

        /// <summary>
        /// Only installed-map models are cleaned up here; update models are left to the base class.
        /// The handlers are detached from the same instances they were attached to in the
        /// constructor.
        /// </summary>
        public override void Cleanup()
        {
            if (m_installedMaps != null)
            {
                m_installedMaps.ForEach(x => x.Cleanup());
            }
            m_updateRepo.PropertyChanged -= UpdateRepoOnPropertyChanged;
            if (m_queueProgress != null)
                m_queueProgress.PropertyChanged -= CurrentQueueProgressPropertyChanged;
 
            base.Cleanup();
        }

        protected override void UpdateOnDisplayNameChanged(object sender, System.EventArgs e)
        {
            var model = sender as UpdateModel;
            if (model == null)
                return;

            // Only a reinstall's display name change refreshes Updates; other update types are
            // ignored here.
            if (model.UpdateType == CoreUpdateType.Reinstall)
                RaisePropertyChanged(() => Updates);
        }

        /// <summary>
        ///     Occurs when a property changed on the current queue progress.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void CurrentQueueProgressPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Queue progress property names are mapped to the pod's own properties, so bindings on
            // the pod are notified. Any other property name is ignored.
            if (e.PropertyName.Equals("IsMapUpdateRunning"))
            {
                RaisePropertyChanged(() => IsPodUpdateRunning);
            }
            else if (e.PropertyName.Equals("OverallMapUpdateBarriers"))
            {
                RaisePropertyChanged(() => OverallUpdateBarriers);
            }
            else if (e.PropertyName.Equals("OverallMapUpdatePhase"))
            {
                RaisePropertyChanged(() => OverallUpdatePhase);
            }
        }
    }
}
