/*
 * Lists the optional software updates for the current device and installs the ones the user
 * checks. LoadUpdates rebuilds the list from the update repository and leaves out updates that are
 * already running. It runs again on activation, when the repository's SoftwareOptional property
 * changes, when the current device switches, after clearing selections and after starting updates.
 * Checked items are tracked by update key in m_checkedKeys, which decides whether InstallCommand
 * can execute. Installing first asks the EULA service for agreements not yet accepted and, if
 * there are any, shows a EULA modal, starting updates only after the user agrees.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.Core.Services;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class AdvancedUpdateViewModel : ScreenViewModel
    {
        private readonly IDeviceRepository m_deviceRepo;
        private readonly IUpdateRepository m_updateRepo;
        private readonly IOperationQueueRepository m_operationQueue;
        private readonly IModalService m_modalService;
        private readonly IEulaServiceAgent m_eulaService;
        /// <summary>
        /// Keys of the currently checked list items; emptied on every reload because the rebuilt
        /// items all start unchecked.
        /// </summary>
        private readonly HashSet<string> m_checkedKeys = new HashSet<string>();

        public AdvancedUpdateViewModel(IDeviceRepository deviceRepo, IUpdateRepository updateRepo, IOperationQueueRepository operationRepo, IModalService modalService, IEulaServiceAgent eulaService)
        {
            m_deviceRepo = deviceRepo;
            m_updateRepo = updateRepo;
            m_operationQueue = operationRepo;
            m_modalService = modalService;
            m_eulaService = eulaService;
            UpdateCheckedCommand = new RelayCommand<ListItem>(UpdateSelectionChanged);
            DisplayChangeNotesCommand = new RelayCommand<ListItem>(DisplayChangeNotes);
            InstallCommand = new RelayCommand(InstallUpdates, InstallCommandCanExecute);
            ClearSelectionsCommand = new RelayCommand(ClearSelections);
        }

        protected override void OnInitialize()
        { 
            // Nothing to do here
        }

        protected override void OnActivate()
        {
            // Loads before subscribing, so the first list is built even if no repository event
            // arrives; Cleanup removes the same two handlers.
            LoadUpdates();
            m_updateRepo.PropertyChanged += UpdateRepoPropertyChanged;
            m_deviceRepo.CurrentDeviceSwitched += CurrentDeviceSwitched;
        }

        public override void Cleanup()
        {
            m_updateRepo.PropertyChanged -= UpdateRepoPropertyChanged;
            m_deviceRepo.CurrentDeviceSwitched -= CurrentDeviceSwitched;
            base.Cleanup();
        }

        public List<ListItem> Updates { get; private set; }
        public GalaSoft.MvvmLight.Command.RelayCommand<ListItem> UpdateCheckedCommand { get; private set; }
        public GalaSoft.MvvmLight.Command.RelayCommand<ListItem> DisplayChangeNotesCommand { get; private set; }
        public GalaSoft.MvvmLight.Command.RelayCommand InstallCommand { get; private set; }
        public GalaSoft.MvvmLight.Command.RelayCommand ClearSelectionsCommand { get; private set; }

        public void InstallUpdates()
        {
            // Determine if EULA required, if so, display modal
            var updates = Updates.Where(x => x.IsChecked);
            // Duplicate URLs collapse, e.g. three checked updates sharing one EULA give a single
            // URL to check.
            var currentEulas = updates.Where(x => !string.IsNullOrEmpty(x.Update.EulaUrl)).Select(x => x.Update.EulaUrl).Distinct();
            var newEulas = m_eulaService.GetNewEulas(currentEulas);
            if (newEulas.Any())
            {
                var modal = new EulaViewModel(newEulas, m_eulaService, m_modalService);
                m_modalService.NavigateTo<bool>(modal, 
                    (didAgree) => 
                    { 
                        // If the user declines, nothing is started and the selection stays as it
                        // was.
                        if (didAgree)
                            StartUpdates(updates);
                    });
            }
            else
            {
                StartUpdates(updates);
            }
        }

        private void StartUpdates(IEnumerable<ListItem> updates)
        {
            var device = m_deviceRepo.CurrentDevice;

            // Devices flagged IsAntDevice get a sync started for the whole unit instead, and the
            // checked items are not used.
            if (device.IsAntDevice)
            {
                CoreService.Instance.StartSync(device.UnitID, true, true);
            }
            else
            {
                // Other devices get one firmware update queued per checked item on that device's
                // operation queue.
                var opQueue = m_operationQueue.GetOperationQueue(device.UnitID);

                foreach (var update in updates)
                    opQueue.QueueFirmwareUpdate(device, update.Update);
            }

            // Reloading afterwards drops the now-running updates from the list and clears the
            // selection.
            LoadUpdates();
        }

        private bool InstallCommandCanExecute()
        {
            return m_checkedKeys.Any();
        }

        private void UpdateRepoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to SoftwareOptional triggers a reload; other repository property
            // changes are ignored.
            if (e.PropertyName == "SoftwareOptional")
            {
                LoadUpdates();
            }
        }

        void CurrentDeviceSwitched(object sender, Core.Repositories.KnownDeviceEventArgs e)
        {
            LoadUpdates();
        }

        private void LoadUpdates()
        {
            m_checkedKeys.Clear();

            // With no current device the existing Updates list is kept and only notifications are
            // raised; with m_checkedKeys already cleared, install stays disabled.
            if (m_deviceRepo.CurrentDevice == null)
            {
                RaisePropertyChanged(() => Updates);
                InstallCommand.RaiseCanExecuteChanged();
                return;
            }

            // Updates whose key matches a running operation are skipped, e.g. if A, B and C are
            // optional and B is running, the list shows A and C, ordered by DisplayName.
            var runningKeys = new HashSet<string>(m_updateRepo.RunningOperations.Select(x => x.Key));

            var dtos = m_updateRepo.SoftwareOptional;
            if (dtos == null)
            {
                // A null SoftwareOptional gives an empty list rather than null.
                Updates = new List<ListItem>();
            }
            else
            {
                var updates = new List<ListItem>();
                foreach (var update in dtos.OrderBy(x => x.DisplayName))
                {
                    if (runningKeys.Contains(update.Key))
                        continue;

                    updates.Add(new ListItem(update));
                }
                Updates = updates;
            }
            RaisePropertyChanged(() => Updates);

            InstallCommand.RaiseCanExecuteChanged();
        }

        private void UpdateSelectionChanged(ListItem update)
        {
            if (update == null) { return; }

            // Mirrors the item's current IsChecked into the key set; the HashSet makes repeated
            // adds or removes harmless.
            if (update.IsChecked)
                m_checkedKeys.Add(update.Update.Key);
            else
                m_checkedKeys.Remove(update.Update.Key);

            InstallCommand.RaiseCanExecuteChanged();
        }

        private void DisplayChangeNotes(ListItem update)
        {
            if (update == null) { return; }

            var modal = new ChangeNotesViewModel(m_modalService, update.ChangeList, null);
            // CheckBeginInvokeOnUI runs the navigation directly when already on the UI thread, and
            // otherwise queues it there.
            DispatcherHelper.CheckBeginInvokeOnUI(() => m_modalService.NavigateTo(modal));
        }

        private void ClearSelections()
        {
            // Unchecking the current items resets their bound state before LoadUpdates replaces
            // the list and clears the key set.
            if (Updates != null)
                foreach (var update in Updates)
                    update.IsChecked = false;

            LoadUpdates();
        }

        /// <summary>
        /// Wraps one optional update for display, copying its name, expected size in KB and a
        /// change list for the notes modal.
        /// </summary>
        public class ListItem
        {
            internal ListItem(CoreSoftwareUpdateDto update)
            {
                Update = update;
                DisplayName = update.DisplayName;
                Size = update.SoftwareFile.ExpectedKB;

                // The first change-list line is a title, e.g. DisplayName Maps with Version 2.1
                // gives "Maps - v2.1", followed by each change from the DTO.
                var changeList = new List<string> { update.DisplayName + " - v" + update.Version };
                changeList.AddRange(update.Changes);
                ChangeList = changeList;
            }

            public bool IsChecked { get; set; }
            public string DisplayName { get; private set; }
            public CoreSoftwareUpdateDto Update { get; private set; }
            public List<string> ChangeList { get; private set; }
            public Int64 Size { get; private set; }
        }
   }
}
