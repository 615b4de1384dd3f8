/*
 * Lists the language packs available for the current device, tracks which locales the user has
 * checked, and queues install operations for the checked packs. Activation loads the list and
 * subscribes to repository property changes and device switches, and each of these reloads the
 * list; Cleanup removes both handlers. Installing gathers EULA URLs from the checked packs and
 * shows a EULA modal when the service reports new ones. Packs are queued only after the user
 * agrees, or straight away when there is nothing new to agree to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.Core.Services;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels {
	public class LanguageFilesViewModel : ScreenViewModel {
		private readonly IUpdateRepository m_updateRepo;
		private readonly IModalService m_modalService;
		private readonly IOperationQueueRepository m_operationQueue;
		private readonly IDeviceRepository m_deviceRepo;
		private readonly IDeviceIO m_deviceIO;
		private readonly IEulaServiceAgent m_eulaService;

		/// <summary>
		/// Holds the locales of checked items and is the only input to the install command's
		/// can-execute check.
		/// </summary>
		private readonly HashSet<string> m_selectedLanguagePacks = new HashSet<string>();
		public List<ListItem> LanguagePacks { get; private set; }
		public RelayCommand<ListItem> LanguagePackSelectedCommand { get; private set; }
		public RelayCommand<ListItem> DisplayNotesCommand { get; private set; }

		public RelayCommand InstallCommand { get; private set; }
		public RelayCommand ClearSelectionsCommand { get; private set; }

		public LanguageFilesViewModel(IUpdateRepository updateRepository, IModalService modalService, IDeviceRepository deviceRepository,
		                              IOperationQueueRepository operationQueueRepo, IDeviceIO deviceIO, IEulaServiceAgent eulaService) {
			m_updateRepo = updateRepository;
			m_modalService = modalService;
			m_deviceRepo = deviceRepository;
			m_operationQueue = operationQueueRepo;
			m_deviceIO = deviceIO;
			m_eulaService = eulaService;

			LanguagePacks = new List<ListItem>();

			LanguagePackSelectedCommand = new RelayCommand<ListItem>(LanguagePackSelectionStateChange);
			InstallCommand = new RelayCommand(InstallLanguagePacks, VerfyInstallCanExecute);
			DisplayNotesCommand = new RelayCommand<ListItem>(DisplayNotesModal);
			ClearSelectionsCommand = new RelayCommand(ClearSelections);
		}

		protected override void OnActivate() {
			LoadLanguagePacks();
			m_updateRepo.PropertyChanged += UpdateRepoPropertyChanged;
			m_deviceRepo.CurrentDeviceSwitched += CurrentDeviceSwitched;
		}

		public override void Cleanup() {
			m_updateRepo.PropertyChanged -= UpdateRepoPropertyChanged;
			m_deviceRepo.CurrentDeviceSwitched -= CurrentDeviceSwitched;
			base.Cleanup();
		}

		private void UpdateRepoPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Only a change to the LanguagePacks property triggers a reload; other property
			// changes are ignored.
			if (e.PropertyName == "LanguagePacks") {
				LoadLanguagePacks();
			}
		}

		private void CurrentDeviceSwitched(object sender, KnownDeviceEventArgs e) { LoadLanguagePacks(); }

		private void LoadLanguagePacks() {
			// With no device or no pack list, the screen shows an empty list. The selection set is
			// cleared on this path as well.
			if (m_deviceRepo.CurrentDevice == null || m_updateRepo.LanguagePacks == null) {
				LanguagePacks = new List<ListItem>();
				RaisePropertyChanged(() => LanguagePacks);
				m_selectedLanguagePacks.Clear();
				InstallCommand.RaiseCanExecuteChanged();
				return;
			}
			// ToList copies the repository's packs, so sorting reorders the copy and leaves the
			// repository's collection untouched.
			var availableLanguagePacks = m_updateRepo.LanguagePacks.ToList();
			availableLanguagePacks.Sort();
			// The old ListItems are replaced with new ones, so earlier check marks are lost, and
			// the selection set is cleared below to match.
			LanguagePacks = availableLanguagePacks.Select(languagePack => new ListItem(languagePack)).ToList();
			RaisePropertyChanged(() => LanguagePacks);
			m_selectedLanguagePacks.Clear();
			InstallCommand.RaiseCanExecuteChanged();
		}

		private void DisplayNotesModal(ListItem item) {
			if (item == null) { return; }
			var modal = new ChangeNotesViewModel(m_modalService, item.Notes, Properties.Resources.Files);
			// CheckBeginInvokeOnUI runs the navigation directly when already on the UI thread and
			// otherwise queues it to the dispatcher.
			DispatcherHelper.CheckBeginInvokeOnUI(() => { m_modalService.NavigateTo(modal); });
		}

		private void LanguagePackSelectionStateChange(ListItem item) {
			if (item == null) { return; }
			if (item.IsChecked) {
				m_selectedLanguagePacks.Add(item.LanguagePack.Locale);
			} else {
				m_selectedLanguagePacks.Remove(item.LanguagePack.Locale);
			}
			// Requerying here enables the install command as soon as at least one locale is
			// selected and disables it when none are.
			InstallCommand.RaiseCanExecuteChanged();
		}

		private void InstallLanguagePacks() {
			// This query is deferred, so StartLanguagePacks re-evaluates it when it runs, possibly
			// after the EULA modal, and picks up the IsChecked state at that moment.
			var updates = LanguagePacks.Where(x => x.IsChecked);
			var urls = new List<string>();
			foreach (var update in updates) {
				// For example, a pack with two map files, one of them with a EULA URL, plus one
				// software item with a URL adds two entries. Duplicates across packs are not
				// removed here.
				urls.AddRange(update.LanguagePack.MapFiles.Where(x => !string.IsNullOrEmpty(x.EulaUrl)).Select(x => x.EulaUrl));
				urls.AddRange(
					update.LanguagePack.Software.Where(x => !string.IsNullOrEmpty(x.Dto.EulaUrl)).Select(x => x.Dto.EulaUrl));
			}

			var newEulas = m_eulaService.GetNewEulas(urls);
			if (newEulas.Any()) {
				var eulaModal = new EulaViewModel(newEulas, m_eulaService, m_modalService);
				// If the user declines, nothing is queued and the current checks stay in place.
				m_modalService.NavigateTo<bool>(eulaModal, didAgree => {
					if (didAgree) {
						StartLanguagePacks(updates);
					}
				});
			} else {
				StartLanguagePacks(updates);
			}
		}

		private void StartLanguagePacks(IEnumerable<ListItem> languagePacks) {
			var currentDevice = m_deviceRepo.CurrentDevice;
			// Each device has its own queue, keyed by UnitID. CurrentDevice is read without a null
			// check, so a device must be present.
			IOperationQueue queue = m_operationQueue.GetOperationQueue(currentDevice.UnitID);

			foreach (var languagePack in languagePacks) {
				queue.QueueLanguagePackOperation(currentDevice, languagePack.LanguagePack);
			}

			// Reloading after queueing unchecks everything and empties the selection set, which
			// disables the install command again.
			LoadLanguagePacks();
		}

		private bool VerfyInstallCanExecute() {
			return m_selectedLanguagePacks.Any();
		}

		private void ClearSelections() {
			foreach (var item in LanguagePacks) {
				// The items are unchecked first, and the reload then replaces them and resets the
				// selection set.
				item.IsChecked = false;
			}
			LoadLanguagePacks();
		}
	}
}
