/*
 * Hosts the main navigation shell. A conductor holds the updates, extras, device-info and apps
 * screens with one active at a time, and the active one is exposed to the view as
 * ContentViewModel. On activation it selects the updates screen and subscribes to the update
 * repository, the device repository, ANT stick status and internet connectivity; Cleanup removes
 * those subscriptions and deactivates the active screen. Each of these events, and each global
 * banner message, runs ProcessMessageChange, which checks conditions in a fixed order and raises
 * ShowMessages or HideMessages on the UI thread. Counts and flags taken from the repositories are
 * recomputed on each read and announced again when the repositories change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
// Client.Core has a DispatcherHelper of its own; this code keeps MVVM Light's.
using DispatcherHelper = GalaSoft.MvvmLight.Threading.DispatcherHelper;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class NavigationViewModel : ScreenViewModel
    {
        private readonly ScreenViewModel m_updatesVM;
        private readonly ScreenViewModel m_garageVM;
        private readonly AppsViewModel m_appsVM;
        private readonly DeviceInfoViewModel m_deviceInfoVM;
        private readonly DeviceListViewModel m_deviceListViewModel;
        private readonly GlobalProgressMessageViewModel m_progressViewModel;
        private readonly IDeviceRepository m_deviceRepo;
        /// <summary>
        /// Holds the four screens added in the constructor; each navigation method activates a
        /// screen through it before setting ContentViewModel.
        /// </summary>
        private readonly Conductor m_contentConductor = new Conductor();
        private ScreenViewModel m_contentViewModel;
        /// <summary>
        /// True when the last GlobalBannerMessage had a visible type; ProcessMessageChange treats
        /// it like a running queue.
        /// </summary>
        private bool m_isGlobalMessageVisible;
        #region construction

        /// <summary>
        /// garageVM arrives as a FreeViewModel but is kept only as a ScreenViewModel; it is the
        /// screen ExtrasSelected shows.
        /// </summary>
        public NavigationViewModel(IUpdateRepository updateRepo, IDeviceRepository deviceRepo, DeviceListViewModel deviceListVM, UpdatesViewModel updatesVM, FreeViewModel garageVM, DeviceInfoViewModel deviceInfoVM, GlobalProgressMessageViewModel progressVM, AppsViewModel appsVM)
        {
            UpdateRepository = updateRepo;
            m_deviceListViewModel = deviceListVM;
            m_updatesVM = updatesVM;
            m_appsVM = appsVM;
            m_garageVM = garageVM;
            m_deviceInfoVM = deviceInfoVM;
            m_progressViewModel = progressVM;
            m_deviceRepo = deviceRepo;
            m_contentConductor.AddItems(updatesVM, garageVM, deviceInfoVM, appsVM);
            // Registered in the constructor, so banner messages are tracked even before OnActivate
            // adds the other subscriptions.
            GlobalBannerMessage.Register(this, GlobalMessageRequested);
            UpdatesSelectedCommand = new RelayCommand(UpdatesSelected);
            ExtrasSelectedCommand = new RelayCommand(ExtrasSelected);
            DeviceSelectedCommand = new RelayCommand(DeviceSelected);
        }
        protected override void OnInitialize()
        {
        }

        protected override void OnActivate()
        {
            // Makes the updates screen the starting content each time the shell activates.
            UpdatesSelected();
            UpdateRepository.PropertyChanged += UpdateRepoPropertyChanged;
            m_deviceRepo.CurrentDeviceSwitched += DeviceRepoOnCurrentDeviceSwitched;
            m_deviceRepo.CurrentDevicePropertiesChanged += DeviceRepoOnCurrentDevicePropertiesChanged;
            CoreService.Instance.AntStickConnectionStatus += ServiceAntStickConnectionChanged;
            // Runs the handler once with the current state, so the no-internet banner matches
            // connectivity before any change event arrives.
            OnIsConnectedChanged(GInternet.IsConnected);
            GInternet.IsConnectedChanged += OnIsConnectedChanged;
        }

        /// <summary>
        /// Undoes the subscriptions made in OnActivate and deactivates the active screen before the
        /// base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            UpdateRepository.PropertyChanged -= UpdateRepoPropertyChanged;
            m_deviceRepo.CurrentDeviceSwitched -= DeviceRepoOnCurrentDeviceSwitched;
            m_deviceRepo.CurrentDevicePropertiesChanged -= DeviceRepoOnCurrentDevicePropertiesChanged;
            GInternet.IsConnectedChanged -= OnIsConnectedChanged;
            CoreService.Instance.AntStickConnectionStatus -= ServiceAntStickConnectionChanged;
            m_contentConductor.DeactivateActiveItem();
            base.Cleanup();
        }
        #endregion

        #region Command handlers and command properties

        public RelayCommand UpdatesSelectedCommand { get; private set; }
        public RelayCommand ExtrasSelectedCommand { get; private set; }
        public RelayCommand DeviceSelectedCommand { get; private set; }

        #endregion
        #region Simple Property Bindings
        public DeviceListViewModel DeviceListViewModel
        {
            get { return m_deviceListViewModel; }
        }

        public GlobalProgressMessageViewModel GlobalProgressMessageViewModel
        {
            get { return m_progressViewModel; }
        }

        /// <summary>
        /// Each focus flag compares the active screen by reference; the ContentViewModel setter
        /// raises all four again when it changes.
        /// </summary>
        public bool IsExtrasViewFocused
        {
            get { return ContentViewModel == m_garageVM; }
        }

        public bool IsAppsViewFocused
        {
            get { return ContentViewModel == m_appsVM; }
        }

        public bool IsDeviceViewFocused
        {
            get { return ContentViewModel == m_deviceInfoVM; }
        }

        public bool IsUpdatesViewFocused
        {
            get { return ContentViewModel == m_updatesVM; }
        }

        public ScreenViewModel ContentViewModel
        {
            get { return m_contentViewModel; }
            private set
            {
                // Setting the same screen again raises no notifications.
                if (m_contentViewModel == value)
                    return;

                m_contentViewModel = value;
                RaisePropertyChanged(() => ContentViewModel);
                // The four focus flags are derived from this property, so they are raised together
                // with it.
                RaisePropertyChanged(() => IsUpdatesViewFocused);
                RaisePropertyChanged(() => IsExtrasViewFocused);
                RaisePropertyChanged(() => IsAppsViewFocused);
                RaisePropertyChanged(() => IsDeviceViewFocused);
            }
        }

        public IUpdateRepository UpdateRepository { get; private set; }
        #endregion

        #region Bindings derived from services

        public bool HasNewUpdates
        {
            get { return NewUpdateCount>0; }
        }

        /// <summary>
        /// Adds the map, recommended software and app update counts, counting a null list as zero;
        /// for example, 2 maps, 1 software and null apps gives 3. Each list is enumerated again on
        /// every read.
        /// </summary>
        public int NewUpdateCount
        {
            get
            {
                int count = 0;
                IUpdateRepository repo = UpdateRepository;
                count += repo.MapUpdates == null ? 0 : repo.MapUpdates.Count();
                count += repo.SoftwareRecommended == null ? 0 : repo.SoftwareRecommended.Count();
                count += repo.AppsUpdates == null ? 0 : repo.AppsUpdates.Count();
                return count;
            }   
        }

        /// <summary>
        /// True only while the map and software status is CheckingServer.
        /// </summary>
        public bool IsCheckingWithServer
        {
            get { return UpdateRepository.MapAndSoftwareStatus == UpdateStatus.CheckingServer; }
        }

        /// <summary>
        /// False with no device or an AnonymousFitnessSync device; otherwise true only when the
        /// device lists Vehicle or Voices content, compared by the enum names as strings.
        /// </summary>
        public bool IsExtrasVisible
        {
            get
            {
                IClientDevice currentDevice = m_deviceRepo.CurrentDevice;
                if (currentDevice == null ||
                    currentDevice.MarketSegment == CoreMarketSegment.AnonymousFitnessSync)
                {
                    return false;
                }

                return currentDevice.DataTypes.Contains(CoreGarageContentType.Vehicle.ToString()) ||
                       currentDevice.DataTypes.Contains(CoreGarageContentType.Voices.ToString());
            }
        }

        #endregion
        #region Events

        public event EventHandler ShowMessages;
        /// <summary>
        /// Copies the delegate before the null check so the check and the call use the same value,
        /// then raises the event on the UI thread through CheckBeginInvokeOnUI.
        /// </summary>
        protected void OnShowMessages()
        {
            var received = ShowMessages;
            if (received != null)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => received(this, EventArgs.Empty));
            }
        }

        public event EventHandler HideMessages;
        /// <summary>
        /// Same pattern as OnShowMessages, for hiding.
        /// </summary>
        protected void OnHideMessages()
        {
            var received = HideMessages;
            if (received != null)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => received(this, EventArgs.Empty));
            }
        }

        #endregion
        #region UI Navigation Methods

        private void UpdatesSelected()
        {
            UpdatesSelected(UpdatePodType.None);
        }

        /// <summary>
        /// Activates the updates screen and, unless None is passed, asks it to expand the given
        /// pods; the cast holds because the constructor only accepts an UpdatesViewModel for this
        /// field.
        /// </summary>
        public void UpdatesSelected(UpdatePodType podsToExpand)
        {
            m_contentConductor.ActivateItem(m_updatesVM);
            ContentViewModel = m_updatesVM;

            if (podsToExpand != UpdatePodType.None)
            {
                var updatesVM = (UpdatesViewModel)m_updatesVM;
                updatesVM.ExpandPods(podsToExpand);
            }
        }

        public void ExtrasSelected()
        {
            m_contentConductor.ActivateItem(m_garageVM);
            ContentViewModel = m_garageVM;
        }

        public void AppsManageSelected(AppType appType)
        {
            // The content type is set before activation, so the apps screen is already configured
            // when it becomes active.
            m_appsVM.AppContentType = appType;
            m_contentConductor.ActivateItem(m_appsVM);
            ContentViewModel = m_appsVM;         
        }

        public void DeviceSelected()
        {
            DeviceSelected(DeviceInfoPod.Top);
        }

        public void DeviceSelected(DeviceInfoPod pod)
        {
            // The pod is chosen before activation, as in AppsManageSelected.
            m_deviceInfoVM.PodToShow = pod;
            m_contentConductor.ActivateItem(m_deviceInfoVM);
            ContentViewModel = m_deviceInfoVM;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Checks in order and shows messages at the first match: a current device whose usage-data
        /// consent is unset; a visible banner, or a queue that is running or has failed; a device
        /// needing new OAuth data or re-authentication; an ANT device with no ANT stick connected.
        /// Messages are hidden only when none of these applies.
        /// </summary>
        private void ProcessMessageChange()
        {
            if (m_deviceRepo.CurrentDevice != null && !m_deviceRepo.CurrentDevice.CanSendUsageData.HasValue)
            {
                OnShowMessages();
                return;
            }

            if (m_isGlobalMessageVisible || UpdateRepository.CurrentQueueProgress != null)
            {
                // The outer test means CurrentQueueProgress is read here only when it is non-null,
                // or not at all when the banner flag is already true.
                if (m_isGlobalMessageVisible ||
                    UpdateRepository.CurrentQueueProgress.IsRunning ||
                    UpdateRepository.CurrentQueueProgress.HasFailed)
                {
                    OnShowMessages();
                    return;
                }
            }

            if (m_deviceRepo.CurrentDevice != null &&
                (m_deviceRepo.CurrentDevice.NeedsNewOAuthData ||
                 m_deviceRepo.CurrentDevice.NeedsReAuthentication))
            {
                OnShowMessages();
                return;
            }

            if (m_deviceRepo.CurrentDevice != null && m_deviceRepo.CurrentDevice.IsAntDevice)
            {
                if (!CoreService.Instance.IsAntStickConnected(false))
                {
                    OnShowMessages();
                    return;
                }
            }

            OnHideMessages();
        }

        /// <summary>
        /// Only PriorityMessage, PassiveMessage and ErrorMessage count as visible; any other type, such as a hide, clears
        /// the flag and may let the banners hide.
        /// </summary>
        private void GlobalMessageRequested(GlobalBannerMessage message)
        {
            m_isGlobalMessageVisible = message.Type == GlobalMessageType.PriorityMessage ||
                                       message.Type == GlobalMessageType.PassiveMessage ||
                                       message.Type == GlobalMessageType.ErrorMessage;
            ProcessMessageChange();
        }
        #endregion

        #region Event handlers for subscriptions


        /// <summary>
        /// The same resource text is sent with PriorityHide when connected, so that banner is cleared
        /// rather than left showing.
        /// </summary>
        private void OnIsConnectedChanged(bool isConnected)
        {
            GlobalBannerMessage.Send(Resources.NoInternet,
                isConnected ? GlobalMessageType.PriorityHide : GlobalMessageType.ErrorMessage);
        }
        /// <summary>
        /// Any repository property change raises all three derived bindings again, whichever
        /// property changed.
        /// </summary>
        private void UpdateRepoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => NewUpdateCount);
            RaisePropertyChanged(() => HasNewUpdates);
            RaisePropertyChanged(() => IsCheckingWithServer);
            ProcessMessageChange();
        }

        /// <summary>
        /// A device switch can change both the consent and authentication checks and whether extras
        /// apply.
        /// </summary>
        private void DeviceRepoOnCurrentDeviceSwitched(object sender, KnownDeviceEventArgs knownDeviceEventArgs)
        {
            ProcessMessageChange();
            RaisePropertyChanged(() => IsExtrasVisible);
        }

        private void DeviceRepoOnCurrentDevicePropertiesChanged(object sender, KnownDeviceEventArgs knownDeviceEventArgs)
        {
            ProcessMessageChange();
            RaisePropertyChanged(() => IsExtrasVisible);
        }

        /// <summary>
        /// ProcessMessageChange queries the stick again through CoreService instead of reading the
        /// passed status.
        /// </summary>
        private void ServiceAntStickConnectionChanged(AntStickStatus connectedStatus)
        {
            ProcessMessageChange();
        }
        #endregion
    }
}
