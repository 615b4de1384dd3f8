/*
 * Presents the global banner, update progress and error state of the current update queue and
 * device to a view. Each computed property reads live state from the update and device
 * repositories whenever it is read. UpdateUI raises change notifications for all of them so the
 * view reads them again. The constructor subscribes to repository events, to the ANT stick status
 * from CoreService and to GlobalBannerMessage broadcasts, and Cleanup removes the repository and
 * CoreService subscriptions. Commands turn button presses into modal screens, screen changes,
 * background CoreService calls or launched links.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
// Client.Core has a DispatcherHelper of its own; this code keeps MVVM Light's.
using DispatcherHelper = GalaSoft.MvvmLight.Threading.DispatcherHelper;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using IClientDevice = Dorleren.Cartography.MapUpdate.Client.Core.Device.IClientDevice;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
	/// <summary>
	/// Apart from the three banner fields and the ANT stick flag, every displayed value is computed
	/// in its getter, so raising a change for a property is enough to refresh it.
	/// </summary>
	public class GlobalProgressMessageViewModel : NotifyOnUIThreadViewModelBase
	{
		private readonly IModalService m_modalService;
		private readonly IUpdateRepository m_updateRepo;
		private readonly IDeviceRepository m_deviceRepo;
		/// <summary>
		/// The three banner fields are set only by GlobalMessageRequested, except that a device
		/// switch can also change the message type.
		/// </summary>
		private GlobalMessageType m_currentGlobalMessageType;
		private string m_globalMessageText;
		private GlobalBannerLink m_globalMessageLink;

		/// <summary>
		/// This is the queue progress object this view model is currently subscribed to.
		/// UpdateRepoPropertyChanged replaces it whenever the repository changes.
		/// </summary>
		public IOperationQueueProgress OperationQueueProgress { get; private set; }

		public bool CanCloseGlobalMessage
		{
			// ErrorMessage banners are visible (see IsGlobalMessageVisible) but cannot be closed
			// from here. Only Priority and Passive banners can be closed.
			get { return CurrentGlobalMessageType == GlobalMessageType.PriorityMessage || CurrentGlobalMessageType == GlobalMessageType.PassiveMessage; }
		}

		public GlobalMessageType CurrentGlobalMessageType
		{
			get { return m_currentGlobalMessageType; }
			// CanCloseGlobalMessage and IsGlobalMessageVisible are derived from the type, so they
			// are raised together with it.
			set
			{
				m_currentGlobalMessageType = value;
				RaisePropertyChanged(() => CurrentGlobalMessageType);
				RaisePropertyChanged(() => CanCloseGlobalMessage);
				RaisePropertyChanged(() => IsGlobalMessageVisible);
			}
		}

		public string GlobalMessageText
		{
			get { return m_globalMessageText; }
			set
			{
				m_globalMessageText = value;
				RaisePropertyChanged(() => GlobalMessageText);
			}
		}

		public GlobalBannerLink GlobalMessageLink
		{
			get { return m_globalMessageLink; }
			private set
			{
				m_globalMessageLink = value;
				RaisePropertyChanged(() => GlobalMessageLink);
			}
		}

		public bool IsGlobalMessageVisible
		{
			// Any other type, such as PassiveHide, hides the banner.
			get { return (CurrentGlobalMessageType == GlobalMessageType.PriorityMessage || CurrentGlobalMessageType == GlobalMessageType.ErrorMessage || CurrentGlobalMessageType == GlobalMessageType.PassiveMessage); }
		}

		public string InstallingMessage
		{
			// The checks run in a fixed order: a running backup, then a running sync, then the
			// count of remaining operations.
			get
			{
				// Update operations may have no estimate and can take a while, so let the user know this is a long process.
				if (m_updateRepo.CurrentQueueProgress != null && m_updateRepo.CurrentQueueProgress.IsBackupRunning)
				{
					return Properties.Resources.BackingUpDevice;
				}

				if (m_updateRepo.CurrentQueueProgress != null && m_updateRepo.CurrentQueueProgress.IsSyncRunning)
				{
					return Properties.Resources.SyncSyncing;
				}

				// The remaining count is Total minus Completed. For example, with 5 total and 3
				// completed, 2 remain and the plural text is formatted with 2.
				int totalInstallCount = m_updateRepo.CurrentQueueProgress == null ? 0 : m_updateRepo.CurrentQueueProgress.TotalOperations - m_updateRepo.CurrentQueueProgress.CompletedOperations;

				if (totalInstallCount == 0)
				{
					// Final operations tend to just be a device restart, which may take a while. So, we'll give the user an extra
					// message stating that it can take a while to restart the device. This comes in as a Restart that intentionally
					// does not have an estimate, so we don't provide an incomplete time remaining display.
					if (m_updateRepo.CurrentOperation != null && m_updateRepo.CurrentOperation.Type == DeviceOpType.Restart)
					{
						return string.Format("{0}...", Properties.Resources.Finalizing);
					}

					return string.Empty;
				}

				// The singular resource is used only when exactly one operation remains.
				return totalInstallCount == 1
						? string.Format(Properties.Resources.InstallingCountSingle, totalInstallCount)
						: string.Format(Properties.Resources.InstallingCount, totalInstallCount);
			}
		}

		public string DeviceStatusMessage
		{
			get
			{
				// The queue is read once into a local variable, so all checks below use the same
				// object even if the repository swaps it during the getter.
				IOperationQueueProgress currentOperation = m_updateRepo.CurrentQueueProgress;

				if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.IsAntDevice)
				{
					// If the current device is an ANT device, we need them to stay close to the stick.
					return Properties.Resources.KeepDeviceWithin3Meters;
				}

				if (m_updateRepo.CurrentOperation != null && m_updateRepo.CurrentOperation.Type == DeviceOpType.Restart)
				{
					return Properties.Resources.DoNotDisconnect;
				}

				// If nothing is left to run, no hint is shown. The ANT and Restart hints above
				// still apply even then.
				if (currentOperation == null || currentOperation.TotalOperations - currentOperation.CompletedOperations <= 0)
				{
					return string.Empty;
				}

				if (currentOperation.IsBackupRunning)
				{
					return Properties.Resources.PleaseStandByBackup;
				}

				// This barrier is a flag within AllOperationBarriers, so other barriers may be set
				// alongside it.
				if (currentOperation.AllOperationBarriers.HasFlag(OperationBarrier.WaitingForUserRestart))
				{
					// If the device will restart when installing ends, the user should be told not to disconnect or power down.
					return string.Format("{0} {1}", Properties.Resources.PleaseStandBy, Properties.Resources.DeviceRestartWillBeRequired);
				}

				// Stand-by is shown only before the software reaches its Copying or Finalizing
				// phase.
				if (currentOperation.IsSoftwareUpdateRunning && currentOperation.OverallSoftwareUpdatePhase != OperationPhase.Copying && currentOperation.OverallSoftwareUpdatePhase != OperationPhase.Finalizing)
				{
					return Properties.Resources.PleaseStandByUpdate;
				}

				// If the current queue requires a device that is physically connected, display some operation status messages.
				IClientDevice device = m_deviceRepo.CurrentDevice;

				// The text depends on RequiresUserAttention. Without it, the user is also told it
				// is safe to walk away. With it, only the do-not-disconnect text is shown.
				if (currentOperation.RequiresDevice && device != null && device.IsConnected)
				{
					if (!currentOperation.RequiresUserAttention)
					{
						return string.Format("{0} {1}", Properties.Resources.SafeToWalkAway, Properties.Resources.DoNotDisconnect);
					}

					return Properties.Resources.DoNotDisconnect;
				}
				// When no case matches, this returns null, whereas the earlier no-work case
				// returns an empty string.
				return null;
			}
		}

		public string ErrorMessage
		{
			get
			{
				// These two locals are assigned only in the failed-queue branch, where they track
				// the last Finalizing operation and the count of them.
				IDeviceOpProgress restartOp;
				int restartDorlerenConnectCount;

				// The order of cases is OAuth, re-authentication, queue failure, pending user
				// restart, missing ANT stick, then the fallback. ErrorButtonText follows the same
				// order for its first three cases.
				if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.NeedsNewOAuthData)
				{
					return Properties.Resources.RequiresConnectLogin;
				}

				if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.NeedsReAuthentication)
				{
					return Properties.Resources.RequiresReAuthentication;
				}

				if (m_updateRepo.CurrentQueueProgress != null && m_updateRepo.CurrentQueueProgress.HasFailed)
				{
					if (m_updateRepo.CurrentQueueProgress.HasTrackerConflict)
					{
						// For a hybrid device that has not yet recorded this error, the flag is
						// stored on a background task, so the getter returns the conflict text
						// without waiting.
						if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.IsHybrid && !m_deviceRepo.CurrentDevice.HasSeenActivityTrackerError)
						{
							Task.Factory.StartNew(() =>
							{
								try
								{
									// The lambda reads CurrentDevice again when the task runs, so
									// it uses whichever device is current at that moment.
									CoreService.Instance.SetDeviceHasSeenActivityTrackerError(m_deviceRepo.CurrentDevice.UnitID, true);
								}
								catch (Exception e)
								{
									GLog.Warning(string.Format("Failed to set HasSeenActivityTrackerError for device {0}", m_deviceRepo.CurrentDevice.UnitID));
									GLog.Warning(e);
								}
							});
						}

						return Properties.Resources.ActivityTrackerSyncConflictError;
					}

					restartOp = null;
					restartDorlerenConnectCount = 0;

					// Operations still in the Finalizing phase after the queue failed are
					// counted as the failed items. With exactly one, its DisplayName is shown;
					// with two or more, only the count is shown.
					foreach (IDeviceOpProgress op in m_updateRepo.RunningOperations)
					{
						if (op.Phase == OperationPhase.Finalizing)
						{
							restartDorlerenConnectCount++;
							restartOp = op;
						}
					}

					// Sync failures are checked before the install counts. A failed sync that sits
					// in Finalizing is also counted above, but it is reported with a sync text
					// rather than an install text.
					var syncFailures = m_updateRepo.RunningOperations.Where(x => x.Phase == OperationPhase.Finalizing && (x.Type == DeviceOpType.SyncDownload || x.Type == DeviceOpType.SyncUpload)).ToList();

					if (syncFailures.Any())
					{
						// Within the sync failures, this one error code selects the partial-sync
						// text instead of the general sync error.
						if (syncFailures.Any(x => (int)x.ErrorCode == 24581))
						{
							return Properties.Resources.ErrorSyncingPartial;
						}

						return Properties.Resources.ErrorSyncing;
					}

					// For example, two operations in Finalizing give the many-items text formatted
					// with 2. Exactly one gives the DisplayName of that operation.
					if (restartDorlerenConnectCount > 1)
					{
						return string.Format(Properties.Resources.ErrorInstallingManyItems, restartDorlerenConnectCount);
					}

					if (restartDorlerenConnectCount == 1)
					{
						return string.Format(Properties.Resources.ErrorInstallingOneItem, restartOp.DisplayName);
					}

					// A failed queue with no operation in Finalizing yields an empty message.
					return string.Empty;
				}

				if (m_updateRepo.CurrentQueueProgress != null && m_updateRepo.CurrentQueueProgress.AllOperationBarriers.HasFlag(OperationBarrier.WaitingForUserRestart))
				{
					return Properties.Resources.DeviceNeedsRestart;
				}

				// IsAntStickConnected comes from the CoreService status callback, or from the
				// query made in the constructor.
				if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.IsAntDevice && !IsAntStickConnected)
				{
					return Properties.Resources.SyncConnectAntStick;
				}

				// This is the fallback when no case above matched. ErrorVisibility decides whether
				// this text is shown at all, for example when the WaitingForDevice barrier
				// is set.
				return Properties.Resources.DeviceConnectionRequired;
			}
		}

		public bool ErrorVisibility
		{
			get
			{
				// A failure counts only when RunningOperations is not empty. WaitingForDevice
				// appears here but has no case of its own in ErrorMessage, so it shows the
				// fallback text.
				bool hasFailed = m_updateRepo.CurrentQueueProgress != null
					&& ((m_updateRepo.CurrentQueueProgress.HasFailed && m_updateRepo.RunningOperations.Count() > 0)
						|| m_updateRepo.CurrentQueueProgress.AllOperationBarriers.HasFlag(OperationBarrier.WaitingForUserRestart)
						|| m_updateRepo.CurrentQueueProgress.AllOperationBarriers.HasFlag(OperationBarrier.WaitingForDevice));

				bool deviceNeedsReAuth = m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.NeedsNewOAuthData;
				bool deviceNeedsLastAuth = m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.NeedsReAuthentication;
				bool antStickNeedsConnection = m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.IsAntDevice && !IsAntStickConnected;

				return hasFailed || deviceNeedsReAuth || deviceNeedsLastAuth || antStickNeedsConnection;
			}
		}

		public bool HasErrorButton
		{
			get
			{
				// A tracker conflict removes the button for a failure, because HasErrorLink then
				// offers a link instead.
				bool hasConflict = m_updateRepo.CurrentQueueProgress != null && m_updateRepo.CurrentQueueProgress.HasTrackerConflict;

				// Unlike ErrorVisibility, this leaves out WaitingForDevice and the missing ANT
				// stick, so those errors show text with no button.
				var hasFailed = m_updateRepo.CurrentQueueProgress != null && 
				                (m_updateRepo.CurrentQueueProgress.HasFailed && m_updateRepo.RunningOperations.Count() > 0 
				                  || m_updateRepo.CurrentQueueProgress.AllOperationBarriers.HasFlag(OperationBarrier.WaitingForUserRestart) );

				bool needsReAuth = m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.NeedsNewOAuthData;

				bool needsLastAuth = m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.NeedsReAuthentication;

				return (hasFailed && !hasConflict) || needsReAuth || needsLastAuth;
			}
		}

		public string ErrorButtonText
		{
			get
			{
				// These branches match ErrorMessageButtonClick in order. The last text applies
				// when the remaining case is a pending user restart.
				if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.NeedsNewOAuthData)
				{
					return Properties.Resources.Login;
				}
				if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.NeedsReAuthentication)
				{
					return Properties.Resources.ReAuthenticate;
				}
				if (m_updateRepo.CurrentQueueProgress != null && m_updateRepo.CurrentQueueProgress.HasFailed)
				{
					return Properties.Resources.ViewErrors;
				}
				return Properties.Resources.RestartInstructions;
			}
		}

		public bool HasErrorLink
		{
			get
			{
				// The conflict link appears only when no button is shown. Since the failure part
				// of HasErrorButton excludes conflicts, only an auth button can hide the link.
				return m_updateRepo.CurrentQueueProgress != null
					&& m_updateRepo.CurrentQueueProgress.HasTrackerConflict
					&& !HasErrorButton;
			}
		}

		public string ErrorLinkText
		{
			get
			{
				if (m_updateRepo.CurrentQueueProgress != null && m_updateRepo.CurrentQueueProgress.HasTrackerConflict)
				{
					return Properties.Resources.GoToDorlerenConnect;
				}
				return string.Empty;
			}
		}

		public bool IsRunning
		{
			get { return m_updateRepo.CurrentQueueProgress != null && m_updateRepo.CurrentQueueProgress.IsRunning; }
		}

		public double PercentComplete
		{
			get { return m_updateRepo.CurrentQueueProgress == null ? 0.0 : m_updateRepo.CurrentQueueProgress.PercentComplete; }
		}

		public long TimeRemaining
		{
			get { return m_updateRepo.CurrentQueueProgress == null ? 0 : m_updateRepo.CurrentQueueProgress.TimeRemaining; }
		}

		public bool ShowSendUsageDataPrompt
		{
			get
			{
				IClientDevice device = m_deviceRepo.CurrentDevice;

				// A null CanSendUsageData means no answer has been stored for the device.
				// Factory-service devices are never prompted, and the prompt waits while the queue
				// is running.
				bool result = !IsRunning && device != null && (!device.CanSendUsageData.HasValue && device.MarketSegment != CoreMarketSegment.FactoryService);
				return result;
			}
		}

		public bool IsSearchingForAntDevice
		{
			get
			{
				IClientDevice device = m_deviceRepo.CurrentDevice;

				// CurrentQueueProgress is checked only after the device checks short-circuit, so
				// it is reached only for a current ANT device.
				bool result = device != null && device.IsAntDevice && m_updateRepo.CurrentQueueProgress != null && m_updateRepo.CurrentQueueProgress.IsSyncRunning && m_updateRepo.CurrentQueueProgress.OverallSyncPhase == OperationPhase.Search;

				return result;
			}
		}

		/// <summary>
		/// This flag is set in the constructor and by ServiceAntStickConnectionChanged. It stays
		/// false if the initial query throws.
		/// </summary>
		private bool IsAntStickConnected { get; set; }

		public RelayCommand DontSendUsageDataCommand { get; private set; }
		public RelayCommand SendUsageDataCommand { get; private set; }

		public RelayCommand CloseGlobalMessageCommand { get; private set; }
		public RelayCommand ErrorMessageButtonCommand { get; private set; }
		public RelayCommand ViewPrivacyStatementCommand { get; private set; }
		public RelayCommand GlobalLinkPressedCommand { get; private set; }
		public RelayCommand ErrorLinkPressedCommand { get; private set; }
		public RelayCommand ShowAntHelpCommand { get; private set; }

		public GlobalProgressMessageViewModel(IUpdateRepository updateRepo, IDeviceRepository deviceRepo, IModalService modalService)
		{
			// Each dependency is checked before use, because the constructor immediately
			// subscribes to events on the two repositories.
			GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");
			GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
			GAssert.ArgumentIsNotNull(() => modalService, "modalService");

			m_updateRepo = updateRepo;
			m_updateRepo.PropertyChanged += UpdateRepoPropertyChanged;
			// The queue already present at construction is subscribed here, so its changes reach
			// UpdateUI before any repository change swaps it.
			OperationQueueProgress = m_updateRepo.CurrentQueueProgress;
			if (OperationQueueProgress != null)
			{
				OperationQueueProgress.PropertyChanged += OperationQueueProgressOnPropertyChanged;
			}

			m_deviceRepo = deviceRepo;
			m_deviceRepo.CurrentDevicePropertiesChanged += DeviceRepositoryOnChanged;
			m_deviceRepo.CurrentDeviceSwitched += DeviceRepositoryCurrentDeviceSwitched;
			m_deviceRepo.DeviceAttached += DeviceRepositoryOnChanged;
			m_deviceRepo.DeviceDetached += DeviceRepositoryOnChanged;

			m_modalService = modalService;

			CoreService.Instance.AntStickConnectionStatus += ServiceAntStickConnectionChanged;
			try
			{
				// A failure here only logs, leaving the flag false until the first status
				// callback.
				IsAntStickConnected = CoreService.Instance.IsAntStickConnected(false);
			}
			catch (Exception e)
			{
				GLog.Warning("Unable to determine if ANT stick is connected.");
				GLog.Warning(e);
			}

			// Banners sent by any sender set the text, type and link through
			// GlobalMessageRequested.
			GlobalBannerMessage.Register(this, GlobalMessageRequested);

			GInternet.StartMonitoringConnection();

			CloseGlobalMessageCommand = new RelayCommand(CloseGlobalMessage);
			ErrorMessageButtonCommand = new RelayCommand(ErrorMessageButtonClick);
			DontSendUsageDataCommand = new RelayCommand(DontSendUsageDataClicked);
			SendUsageDataCommand = new RelayCommand(SendUsageDataClicked);
			ViewPrivacyStatementCommand = new RelayCommand(ViewPrivacyStatement);
			GlobalLinkPressedCommand = new RelayCommand(NavigateToGlobalLink);
			ErrorLinkPressedCommand = new RelayCommand(NavigateToErrorLink);
			ShowAntHelpCommand = new RelayCommand(ShowAntHelp);
		}

		/// <summary>
		/// This detaches the repository and CoreService handlers, then lets the base class finish
		/// its cleanup.
		/// </summary>
		public override void Cleanup()
		{
			m_deviceRepo.CurrentDevicePropertiesChanged -= DeviceRepositoryOnChanged;
			m_deviceRepo.CurrentDeviceSwitched -= DeviceRepositoryCurrentDeviceSwitched;
			m_deviceRepo.DeviceAttached -= DeviceRepositoryOnChanged;
			m_deviceRepo.DeviceDetached -= DeviceRepositoryOnChanged;

			m_updateRepo.PropertyChanged -= UpdateRepoPropertyChanged;

			CoreService.Instance.AntStickConnectionStatus -= ServiceAntStickConnectionChanged;

			base.Cleanup();
		}

		private void CloseGlobalMessage()
		{
			// Broadcasts PassiveHide so every registered banner, including this one, clears through
			// GlobalMessageRequested.
			GlobalBannerMessage.Send(string.Empty, GlobalMessageType.PassiveHide, null);
			RaisePropertyChanged(() => IsGlobalMessageVisible);
		}

		private void ErrorMessageButtonClick()
		{
			// The first two branches build a modal view model and navigate on the UI thread
			// through MVVM Light's dispatcher. The restart branch navigates directly.
			if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.NeedsNewOAuthData)
			{
				var vm = new SSOWidgetViewModel(m_deviceRepo, m_modalService, m_deviceRepo.CurrentDevice, "", false);
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					m_modalService.NavigateTo(vm);
				});
			}
			else if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.NeedsReAuthentication)
			{
				var vm = new renu.ViewModels.NewDevice.PairAntDeviceViewModel(m_modalService, m_deviceRepo.CurrentDevice, CoreService.Instance);
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					m_modalService.NavigateTo(vm);
				});
			}
			else if (m_updateRepo.CurrentQueueProgress.HasFailed)
			{
				// Determine which update pods should be expanded for the user depending on what failed.
				UpdatePodType updatePodTypeToExpand = UpdatePodType.None;
				// Failed operation types are folded into flags. For example, MapUpdate and
				// SyncUpload give Map | Sync. Types not listed add nothing.
				foreach (DeviceOpType type in m_updateRepo.CurrentQueueProgress.FailedOpTypes)
				{
					switch (type)
					{
						case DeviceOpType.MapUpdate:
							updatePodTypeToExpand |= UpdatePodType.Map;
							break;
						case DeviceOpType.SoftwareUpdate:
							updatePodTypeToExpand |= UpdatePodType.Software;
							break;
						case DeviceOpType.SyncDownload:
						case DeviceOpType.SyncUpload:
							updatePodTypeToExpand |= UpdatePodType.Sync;
							break;
					}
				}

				// The flags are passed under the key "PodsToExpand" to the MainUpdate screen.
				var parameters = new System.Collections.Generic.Dictionary<string, object> { { "PodsToExpand", updatePodTypeToExpand } };
				ChangeScreenMessage.Send(ScreenType.MainUpdate, parameters);
			}
			else
			{
				// This is reached when no auth is needed and the queue has not failed, which
				// matches the pending-restart button text.
				m_modalService.NavigateTo(new DeviceRestartViewModel(m_modalService, m_deviceRepo));
			}
		}

		private void ShowAntHelp()
		{
			var antHelpViewModel = new AntHelpViewModel(m_modalService, false);

			m_modalService.NavigateTo(antHelpViewModel);
		}

		private void GlobalMessageRequested(GlobalBannerMessage message)
		{
			// The type setter also raises the visibility and close properties, so a single
			// broadcast updates the whole banner.
			GlobalMessageText = message.Message;
			CurrentGlobalMessageType = message.Type;
			GlobalMessageLink = message.Link;
		}

		private void OperationQueueProgressOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Only these queue properties change what the banner shows.
			if (args.PropertyName.Equals("IsRunning") || args.PropertyName.Equals("HasFailed") ||
				args.PropertyName.Equals("PercentComplete") || args.PropertyName.Equals("TimeRemaining") ||
				args.PropertyName.Equals("HasTrackerConflict") ||
				args.PropertyName.Equals("AllOperationBarriers") ||
				args.PropertyName.Equals("TotalOperations") || args.PropertyName.Equals("CompletedOperations") ||
				args.PropertyName.Equals("IsBackupRunning") ||
				args.PropertyName.Equals("IsSoftwareUpdateRunning") || args.PropertyName.Equals("IsSyncRunning") ||
				args.PropertyName.Equals("OverallSyncPhase"))
			{
				UpdateUI();
			}
		}

		/// <summary>
		/// Any property change on the repository, whatever its name, rebinds the subscription. The
		/// handler is detached from the old queue and attached to the current one, so a replaced
		/// queue no longer triggers updates, and the same queue is never subscribed twice.
		/// </summary>
		private void UpdateRepoPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (OperationQueueProgress != null)
			{
				OperationQueueProgress.PropertyChanged -= OperationQueueProgressOnPropertyChanged;
			}
			OperationQueueProgress = m_updateRepo.CurrentQueueProgress;
			if (OperationQueueProgress != null)
			{
				OperationQueueProgress.PropertyChanged += OperationQueueProgressOnPropertyChanged;
			}
			UpdateUI();
		}

		private void DeviceRepositoryCurrentDeviceSwitched(object sender, KnownDeviceEventArgs e)
		{
			// Clear these messages when the user switches devices to avoid stale information about
			// devices they are no longer concerned with.
			if (CurrentGlobalMessageType == GlobalMessageType.PriorityMessage)
			{
				CurrentGlobalMessageType = GlobalMessageType.PassiveHide;
			}

			UpdateUI();
		}

		private void DeviceRepositoryOnChanged(object sender, KnownDeviceEventArgs knownDeviceEventArgs)
		{
			UpdateUI();
		}

		private void ServiceAntStickConnectionChanged(AntStickStatus connectedStatus)
		{
			// Both ConnectedAvailable and Searching count as connected. Any other status clears
			// the flag.
			if (connectedStatus == AntStickStatus.ConnectedAvailable || connectedStatus == AntStickStatus.Searching)
			{
				IsAntStickConnected = true;
			}
			else
			{
				IsAntStickConnected = false;
			}
			UpdateUI();
		}

		/// <summary>
		/// Every computed property is raised together, so a single event refreshes all of the
		/// view's bindings.
		/// </summary>
		private void UpdateUI()
		{
			RaisePropertyChanged(() => IsRunning);
			RaisePropertyChanged(() => PercentComplete);
			RaisePropertyChanged(() => TimeRemaining);
			RaisePropertyChanged(() => InstallingMessage);
			RaisePropertyChanged(() => HasErrorButton);
			RaisePropertyChanged(() => HasErrorLink);
			RaisePropertyChanged(() => ErrorMessage);
			RaisePropertyChanged(() => ErrorVisibility);
			RaisePropertyChanged(() => ErrorButtonText);
			RaisePropertyChanged(() => ErrorLinkText);
			RaisePropertyChanged(() => IsGlobalMessageVisible);
			RaisePropertyChanged(() => GlobalMessageLink);
			RaisePropertyChanged(() => GlobalMessageText);
			RaisePropertyChanged(() => CurrentGlobalMessageType);
			RaisePropertyChanged(() => CanCloseGlobalMessage);
			RaisePropertyChanged(() => ShowSendUsageDataPrompt);
			RaisePropertyChanged(() => DeviceStatusMessage);
			RaisePropertyChanged(() => IsSearchingForAntDevice);
		}

		private void ViewPrivacyStatement()
		{
			// The privacy page address is built from the current culture name and opened through
			// Process.Start. Only Win32Exception is caught and logged.
			string privacyUrl = string.Format("http://www.vendor.example/{0}/legal/privacy-statement", Core.Utilities.Culture.Name);
			try
			{
				Process.Start(privacyUrl);
			}
			catch (Win32Exception e)
			{
				GLog.Warning("Unable to view privacy statement");
				GLog.Warning(e);
			}
		}

		private void SendUsageDataClicked()
		{
			// The setting is stored on a background task. The prompt property is raised after
			// either success or a CoreException, so the view reads the device state again.
			Task.Factory.StartNew(() =>
			{
				try
				{
					CoreService.Instance.SetDeviceCanSendUsageData(m_deviceRepo.CurrentDevice.UnitID, true);
				}
				catch (CoreException e)
				{
					GLog.Debug("Failed to save data usage setting: {0}", m_deviceRepo.CurrentDevice.UnitID);
					GLog.Debug(e);
				}

				RaisePropertyChanged(() => ShowSendUsageDataPrompt);
			});
		}

		private void DontSendUsageDataClicked()
		{
			Task.Factory.StartNew(() =>
			{
				try
				{
					// This mirrors SendUsageDataClicked but stores false.
					CoreService.Instance.SetDeviceCanSendUsageData(m_deviceRepo.CurrentDevice.UnitID, false);
				}
				catch (CoreException e)
				{
					GLog.Debug("Failed to save data usage setting: {0}", m_deviceRepo.CurrentDevice.UnitID);
					GLog.Debug(e);
				}

				RaisePropertyChanged(() => ShowSendUsageDataPrompt);
			});
		}

		private async void NavigateToGlobalLink()
		{
			// This is async void, so generating the link happens inside the try block below.
			try
			{
				// GenerateLinkAsync is awaited inside the try block, so a failure while generating
				// or launching the link is logged rather than escaping the async void method.
				string link = await GlobalMessageLink.GenerateLinkAsync();
				Process.Start(link);
			}
			catch (Exception e)
			{
				GLog.Error("Global Message: Failed to launch link!");
				GLog.Error(e);
			}
		}

		private async void NavigateToErrorLink()
		{
			if (m_updateRepo.CurrentQueueProgress != null && m_updateRepo.CurrentQueueProgress.HasTrackerConflict)
			{
				// The link is built on a background task. Its generator catches its own errors and
				// falls back, so only the launch itself needs the try block.
				string link = await Task.Factory.StartNew(GenerateAuthenticatedSecondActivityTrackerLink);
				try
				{
					Process.Start(link);
				}
				catch (Exception e)
				{
					GLog.Error("Error Message: Failed to launch link!");
					GLog.Error(e);
				}
			}
		}

		private string GenerateAuthenticatedSecondActivityTrackerLink()
		{
			try
			{
				// The parameter "&activity-tracker=true" is appended to the authenticated URL. If
				// building that URL throws, the warning is logged and CoreOverride.ConnectBaseUrl
				// is returned without the parameter.
				return CoreService.Instance.GetAuthenticatedConnectUrl(m_deviceRepo.CurrentDevice.UnitID) + "&activity-tracker=true";
			}
			catch (Exception e)
			{
				GLog.Warning("Error getting Connect web token for second activity tracker.");
				GLog.Warning(e);
			}

			return CoreOverride.ConnectBaseUrl;
		}
	}
}
