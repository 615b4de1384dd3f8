/*
 * Backs a device-details screen: it exposes the selected device's storage use, nickname,
 * registration, manuals, usage-data and app auto-update settings, Wi-Fi and account-link actions
 * as bindable properties and commands. OnActivate subscribes to device-repository and
 * update-repository events, and Cleanup removes the same handlers. Both device events funnel into
 * OnCurrentDeviceChange, which resets the storage figures, queries storage on a background task
 * when the device is connected, may start an asynchronous auto-update lookup, reloads cached
 * fields and raises notifications for the derived visibility flags. Settings the user edits are
 * written back through CoreService on background tasks, and failures are only logged. Child view
 * models for backup, reinstall, merge, advanced update and language files are activated and
 * deactivated together with this one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes.Wifi;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.renu.Sync;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.NewDevice;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
// Client.Core has a DispatcherHelper of its own; this code keeps MVVM Light's.
using DispatcherHelper = GalaSoft.MvvmLight.Threading.DispatcherHelper;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class DeviceInfoViewModel : ScreenViewModel
    {
        #region private members

        /// <summary>
        /// Storage figures in KB, filled from a background query in OnCurrentDeviceChange. They are
        /// reset to 0 while that query runs, so the percentage reads 0 until results arrive.
        /// </summary>
        private long m_internalSpaceCapacityKB;
        private long m_internalSpaceFreeKB;
        private string m_error;
        /// <summary>
        /// Assigned directly in OnCurrentDeviceChange, which raises Manuals itself at the end. This
        /// avoids a second notification from the property setter.
        /// </summary>
        private IEnumerable<IHyperlink> m_manuals;
        private bool m_isEditingFriendlyName;
        private bool m_isNickNameTextboxFocused;
        private bool m_isReinstallSectionShowing;
        private string m_friendlyName;
        private bool m_canSendUsageData;
        private bool m_canAppsAutoUpdate;
        private bool m_isPopupOpen;

        private readonly IModalService m_modalService;
        /// <summary>
        /// True while a Wi-Fi config save after an account change is running. It disables
        /// IsChangeAccountEnabled until the save's continuation clears it.
        /// </summary>
        private bool m_isManagingNetworks;
        /// <summary>
        /// False until GetAppsAutoUpdatesFinished stores a result for the current device.
        /// CanShowAppsAutoUpdate stays hidden until then.
        /// </summary>
        private bool m_appsAutoUpdatesLoaded;
        /// <summary>
        /// Firmware part numbers matched exactly against FirmwarePartNumber in IsBackupSupported. A
        /// consumer device whose part number is in this set does not offer backup or transfer.
        /// </summary>
        private readonly static HashSet<string> AndroidDevices = new HashSet<string> { 
                "006-B1130-00", "006-B1130-01", "006-B1130-02", "006-B1130-10", "006-B1130-11", "006-B1130-12", "006-B1130-13", "006-B1130-14", "006-B1130-15", "006-B1149-00", 
                "006-B1149-01", "006-B1149-02", "006-B1149-10", "006-B1149-11", "006-B1149-12", "006-B1149-40", "006-B1149-83", "006-B1149-85", "006-B1149-86", "006-B1149-87", 
                "006-B1149-88", "006-B1149-89", "006-B1149-B0", "006-B1149-B1", "006-B1152-10", "006-B1152-11", "006-B1152-30", "006-B1152-35", "006-B1152-99", "006-B1152-A0", 
                "006-B1152-A1", "006-B1152-A2", "006-B1152-A3", "006-B1152-A4", "006-B1152-A5", "006-B1152-A6", "006-B1152-A7", "006-B1152-B0", "006-B1152-B1", "006-B1152-B3", 
                "006-B1243-10", "006-B1243-11"
            };
        #endregion

        #region public properties
        public IDeviceRepository DeviceRepo { get; private set; }

        public BackupRestoreViewModel BackupRestoreVM { get; private set; }

        public ReinstallViewModel ReinstallVM { get; private set; }

        public MergeViewModel MergeVM { get; private set; }

        public AdvancedUpdateViewModel AdvancedUpdateVM { get; private set; }

        public LanguageFilesViewModel LanguageFilesVM { get; private set; }

        public IUpdateRepository UpdateRepo { get; private set; }

        public RelayCommand OpenFaqsCommand { get; private set; }

        public RelayCommand EditNicknameCommand { get; private set; }

        public RelayCommand DeleteDeviceCommand { get; private set; }

        public RelayCommand TextBoxEnterPressedCommand { get; private set; }

        public RelayCommand RegisterDeviceCommand { get; private set; }

        public RelayCommand DisplayPopupCommand { get; private set; }

        public RelayCommand ClosePopupCommand { get; private set; }

        public RelayCommand OpenPrivacyLinkCommand { get; private set; }

        public RelayCommand<IHyperlink> OpenManualCommand { get; private set; }

        public RelayCommand DisplayWifiManagerCommand { get; private set; }

        public RelayCommand ChangeConnectAccountCommand { get; private set; }

        public RelayCommand LinkConnectAccountCommand { get; private set; }

        public RelayCommand LearnMoreGolfCommand { get; private set; }

        /// <summary>
        /// Share of internal storage in use, as an int from 0 to 100, or 0 when capacity is unknown
        /// (zero or negative).
        /// </summary>
        public int InternalPercentageFull
        {
            get
            {
                if (InternalSpaceCapacityKB <= 0) return 0;
                // The double cast keeps the division fractional, and Convert.ToInt32 rounds to the
                // nearest integer, with halves going to even. For example, capacity 1000 and free
                // 250 give 750/1000*100 = 75, while capacity 8 and free 3 give 62.5, which becomes
                // 62.
                return Convert.ToInt32((InternalSpaceCapacityKB - InternalSpaceFreeKB) / (double)InternalSpaceCapacityKB * 100);
            }
        }

        public long InternalSpaceCapacityKB
        {
            get { return m_internalSpaceCapacityKB; }
            set
            {
                m_internalSpaceCapacityKB = value;
                RaisePropertyChanged(() => InternalSpaceCapacityKB);
                // InternalPercentageFull is derived from this value, so bindings on it must be
                // told as well. The free-space setter does the same.
                RaisePropertyChanged(() => InternalPercentageFull);
            }
        }

        public long InternalSpaceFreeKB
        {
            get { return m_internalSpaceFreeKB; }
            set
            {
                m_internalSpaceFreeKB = value;
                RaisePropertyChanged(() => InternalSpaceFreeKB);
                RaisePropertyChanged(() => InternalPercentageFull);
            }
        }

        public string Error
        {
            get { return m_error; }
            set
            {
                m_error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        public IEnumerable<IHyperlink> Manuals
        {
            get { return m_manuals; }
            set
            {
                m_manuals = value;
                RaisePropertyChanged(() => Manuals);
            }
        }

        private IDeviceIO DeviceIO { get; set; }

        public bool IsEditingFriendlyName
        {
            get { return m_isEditingFriendlyName; }
            set
            {
                m_isEditingFriendlyName = value;
                RaisePropertyChanged(() => IsEditingFriendlyName);
            }
        }

        /// <summary>
        /// True when another known device, with a different UnitID, already has the nickname being
        /// typed. The comparison uses string.Equals, so it is ordinal and case-sensitive, and the
        /// untrimmed text is used: "Car" clashes with "Car" but not with "car" or "Car ".
        /// </summary>
        public bool IsDuplicateNameErrorDisplayed
        {
            get
            {
                if (DeviceRepo == null || DeviceRepo.CurrentDevice == null)
                    return false;

                return DeviceRepo.AllDevices.Any(x => x.UnitID != DeviceRepo.CurrentDevice.UnitID && x.FriendlyName.Equals(m_friendlyName));
            }
        }

        public bool IsNickNameTextboxFocused
        {
            get { return m_isNickNameTextboxFocused; }
            set
            {
                m_isNickNameTextboxFocused = value;
                RaisePropertyChanged(() => IsNickNameTextboxFocused);
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads as: no device, OR (supported by
        /// Connect AND has a valid social profile), OR automotive segment, OR registration state
        /// Registered. With no device selected it reports registered, which hides the registration
        /// prompt.
        /// </summary>
        public bool IsDeviceRegistered
        {
            get
            {
                var device = DeviceRepo.CurrentDevice;
                return device == null
                        || device.IsSupportedByConnect
                        && device.SocialProfile != null
                        && device.SocialProfile.IsValid
                        || device.MarketSegment == CoreMarketSegment.Automotive
                        || device.RegistrationState == CoreDeviceRegistrationState.Registered;
            }
        }

        /// <summary>
        /// Shows the help section when the device has at least one manual or a non-blank support
        /// page URL. It reads CurrentDevice without a null check, so it relies on a device being
        /// selected.
        /// </summary>
        public bool IsHelpSectionShowing
        {
            get
            {
                return DeviceRepo.CurrentDevice.Manuals != null && DeviceRepo.CurrentDevice.Manuals.Any()
                        || !string.IsNullOrWhiteSpace(DeviceRepo.CurrentDevice.SupportPageUrl);
            }
        }

        public bool IsReinstallSectionShowing
        {
            get { return m_isReinstallSectionShowing; }
            private set
            {
                m_isReinstallSectionShowing = value;
                RaisePropertyChanged(() => IsReinstallSectionShowing);
            }
        }

        /// <summary>
        /// The advanced section is shown when either the optional-software list or the
        /// language-pack list has content. Both of those exclude automotive devices.
        /// </summary>
        public bool IsAdvancedSectionShowing
        {
            get { return IsOptionalSectionShowing || IsLanguageSectionShowing; }
        }

        public bool IsOptionalSectionShowing
        {
            get
            {
                return UpdateRepo.SoftwareOptional != null && UpdateRepo.SoftwareOptional.Any() &&
                    DeviceRepo.CurrentDevice != null && DeviceRepo.CurrentDevice.MarketSegment != CoreMarketSegment.Automotive;
            }
        }

        public bool IsLanguageSectionShowing
        {
            get
            {
                return UpdateRepo.LanguagePacks != null && UpdateRepo.LanguagePacks.Any() &&
                    DeviceRepo.CurrentDevice != null && DeviceRepo.CurrentDevice.MarketSegment != CoreMarketSegment.Automotive;
            }
        }

        /// <summary>
        /// Backup is offered only for consumer-segment devices whose firmware part number is not in
        /// AndroidDevices. Transfer visibility builds on this flag.
        /// </summary>
        public bool IsBackupSupported
        {
            get
            {
                var device = DeviceRepo.CurrentDevice;
                return device != null &&
                       device.MarketSegment == CoreMarketSegment.Consumer &&
                       !AndroidDevices.Contains(device.FirmwarePartNumber);
            }
        }

        /// <summary>
        /// Requires backup support plus more than one known device in the current device's market
        /// segment. The current device is one of those counted, so at least one other device in the
        /// segment is needed.
        /// </summary>
        public bool IsTransferSectionShowing
        {
            get
            {
                return IsBackupSupported && DeviceRepo.AllDevices.Count(x => x.MarketSegment == DeviceRepo.CurrentDevice.MarketSegment) > 1;
            }
        }

        public bool IsConnectSectionShowing
        {
            get
            {
                return DeviceRepo.CurrentDevice != null && DeviceRepo.CurrentDevice.IsSupportedByConnect;
            }
        }

        /// <summary>
        /// SD content is shown only when the device reports a real expansion slot (neither None nor
        /// Unspecified) and is neither golf nor automotive.
        /// </summary>
        public bool IsSdSupported
        {
            get
            {
                return DeviceRepo != null && DeviceRepo.CurrentDevice != null
                    && DeviceRepo.CurrentDevice.ExpansionSlotType != CoreExpansionSlotType.None
                    && DeviceRepo.CurrentDevice.ExpansionSlotType != CoreExpansionSlotType.Unspecified
                    && DeviceRepo.CurrentDevice.MarketSegment != CoreMarketSegment.Golf
                    && DeviceRepo.CurrentDevice.MarketSegment != CoreMarketSegment.Automotive;
            }
        }

        public bool ShouldShowWifi
        {
            get { return DeviceRepo.CurrentDevice != null && DeviceRepo.CurrentDevice.IsWifiDevice(); }
        }

        /// <summary>
        /// The text bound to the nickname box. Its setter also re-raises
        /// IsDuplicateNameErrorDisplayed, so the duplicate warning follows each keystroke.
        /// </summary>
        public string FriendlyName
        {
            get { return m_friendlyName; }
            set
            {
                m_friendlyName = value;
                RaisePropertyChanged(() => FriendlyName);
                RaisePropertyChanged(() => IsDuplicateNameErrorDisplayed);
            }
        }

        /// <summary>
        /// Setting this from the UI persists the value for the current device on a background task.
        /// OnCurrentDeviceChange writes the field directly, so loading a device's stored value does
        /// not trigger a save.
        /// </summary>
        public bool CanSendUsageData
        {
            get { return m_canSendUsageData; }
            set
            {
                m_canSendUsageData = value;
                RaisePropertyChanged(() => CanSendUsageData);

                if (DeviceRepo.CurrentDevice == null) return;

                // The service call runs off the UI thread. A CoreException is only logged, so the
                // checkbox keeps the new value even if the save failed.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        CoreService.Instance.SetDeviceCanSendUsageData(DeviceRepo.CurrentDevice.UnitID, value);
                    }
                    catch (CoreException exception)
                    {
                        GLog.Debug("Failed to save data usage setting: {0}", DeviceRepo.CurrentDevice.UnitID);
                        GLog.Debug(exception);
                    }
                });
            }
        }

        public bool SupportsSendingUsageData
        {
            get
            {
                return DeviceRepo.CurrentDevice != null
                        && DeviceRepo.CurrentDevice.MarketSegment != CoreMarketSegment.Automotive;
            }
        }

        /// <summary>
        /// Shown only for devices whose DataTypes include at least one of the four IQ content
        /// types, and only after the asynchronous lookup has set m_appsAutoUpdatesLoaded.
        /// </summary>
        public bool CanShowAppsAutoUpdate
        {
            get 
            {
                if (DeviceRepo.CurrentDevice != null &&  (DeviceRepo.CurrentDevice.DataTypes.Contains("IQWatchFaces")
                    || DeviceRepo.CurrentDevice.DataTypes.Contains("IQWatchApps") || DeviceRepo.CurrentDevice.DataTypes.Contains("IQDataFields")
                    || DeviceRepo.CurrentDevice.DataTypes.Contains("IQWidgets")))
                    return m_appsAutoUpdatesLoaded;

                return false;
            }
        }

        /// <summary>
        /// As with CanSendUsageData, the setter saves to CoreService in the background.
        /// GetAppsAutoUpdatesFinished fills the field directly, so a loaded value is not written
        /// back.
        /// </summary>
        public bool CanAppsAutoUpdate
        {
            get { return m_canAppsAutoUpdate; }
            set
            {
                m_canAppsAutoUpdate = value;
                RaisePropertyChanged(() => CanAppsAutoUpdate);

                if (DeviceRepo.CurrentDevice == null) return;

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        CoreService.Instance.SetAppsAutoUpdate(DeviceRepo.CurrentDevice.UnitID, value);
                    }
                    catch (CoreException exception)
                    {
                        GLog.Debug("Failed to save apps auto update setting: {0}", DeviceRepo.CurrentDevice.UnitID);
                        GLog.Debug(exception);
                    }
                });
            }
        }

        public bool IsPopupOpen
        {
            get { return m_isPopupOpen; }
            set
            {
                m_isPopupOpen = value;
                RaisePropertyChanged(() => IsPopupOpen);
            }
        } 
        #endregion

        /// <summary>
        /// Set to Top by the constructor; nothing else in this class reads or changes it.
        /// </summary>
        public DeviceInfoPod PodToShow { get; set; }

        public ClientSocialProfile SocialProfile
        {
            get
            {
                if (DeviceRepo.CurrentDevice != null) return DeviceRepo.CurrentDevice.SocialProfile;
                return null;
            }
        }

        public bool IsSyncingDevice
        {
            get
            {
                return UpdateRepo.QueueStatus == QueueStatus.Running;
            }
        }

        /// <summary>
        /// Disables account changes while a Wi-Fi config save is in progress or the update queue is
        /// running. Both inputs raise this property when they change.
        /// </summary>
        public bool IsChangeAccountEnabled
        {
            get
            {
                return !m_isManagingNetworks && !IsSyncingDevice;
            }
        }

        public RelayCommand ViewDataCommand { get; private set; }

        /// <summary>
        /// A null device maps to the enum's default value instead of throwing. Only the golf
        /// segment gets the golf-specific wording; every other segment gets the generic text.
        /// </summary>
        public string LinkConnectAccountText
        {
            get
            {
                switch (DeviceRepo.CurrentDevice?.MarketSegment ?? default(CoreMarketSegment))
                {
                    case CoreMarketSegment.Golf:
                        return Resources.SSOLinkAccountOrSkipBodyGolf;
                    default:
                        return Resources.SSOGenericLinkAccountOrSkipBody;
                }
            }
        }

        public bool ShowLearnMoreLink
        {
            get
            {
                var device = DeviceRepo.CurrentDevice;
                return device != null && device.MarketSegment == CoreMarketSegment.Golf;
            }
        }

        /// <summary>
        /// Stores the injected repositories, child view models and modal service, and wires each
        /// command to its handler. It also seeds FriendlyName from the current device if one is
        /// already selected.
        /// </summary>
        public DeviceInfoViewModel(IDeviceRepository repo, IDeviceIO io, IUpdateRepository updateRepo,
                                    BackupRestoreViewModel backupRestoreVM, ReinstallViewModel reinstallVM,
                                    MergeViewModel mergeVM, AdvancedUpdateViewModel advancedUpdateVM,
                                    IModalService modalService, LanguageFilesViewModel languageFilesVM)
        {
            GAssert.ArgumentIsNotNull(() => repo, "repo");
            GAssert.ArgumentIsNotNull(() => io, "io");
            GAssert.ArgumentIsNotNull(() => backupRestoreVM, "backupRestoreVM");
            GAssert.ArgumentIsNotNull(() => reinstallVM, "reinstallVM");
            GAssert.ArgumentIsNotNull(() => mergeVM, "mergeVM");
            GAssert.ArgumentIsNotNull(() => advancedUpdateVM, "advancedUpdateVM");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");

            PodToShow = DeviceInfoPod.Top;
            DeviceRepo = repo;
            DeviceIO = io;
            BackupRestoreVM = backupRestoreVM;
            ReinstallVM = reinstallVM;
            MergeVM = mergeVM;
            AdvancedUpdateVM = advancedUpdateVM;
            UpdateRepo = updateRepo;
            m_modalService = modalService;
            LanguageFilesVM = languageFilesVM;

            OpenFaqsCommand = new RelayCommand(OpenFaqs);
            EditNicknameCommand = new RelayCommand(EditNickname);
            DeleteDeviceCommand = new RelayCommand(DeleteDevice);
            // Pressing Enter in the nickname box runs the same toggle as the edit button. While
            // editing, this commits the name and leaves edit mode.
            TextBoxEnterPressedCommand = new RelayCommand(EditNickname);
            RegisterDeviceCommand = new RelayCommand(RegisterDevice);
            DisplayPopupCommand = new RelayCommand(DisplayPopup);
            ClosePopupCommand = new RelayCommand(ClosePopup);
            OpenPrivacyLinkCommand = new RelayCommand(OpenPrivacyLink);
            OpenManualCommand = new RelayCommand<IHyperlink>(StartOpenManual);
            DisplayWifiManagerCommand = new RelayCommand(DisplayWifiManager);
            ChangeConnectAccountCommand = new RelayCommand(ChangeConnectAccount);
            LinkConnectAccountCommand = new RelayCommand(LinkConnectAccount);
            ViewDataCommand = new RelayCommand(ViewData);
            LearnMoreGolfCommand = new RelayCommand(OpenLearnMoreGolfLink);

            if (DeviceRepo.CurrentDevice != null)
                FriendlyName = DeviceRepo.CurrentDevice.FriendlyName;

            GLog.Info("Device Info loaded");
        }

        #region public methods

        protected override void OnInitialize()
        {

        }

        /// <summary>
        /// Subscribes to repository events and then calls OnCurrentDeviceChange directly. The
        /// events only report later changes, so without this call the screen would show stale data
        /// for the device that is already selected.
        /// </summary>
        protected override void OnActivate()
        {
            DeviceRepo.CurrentDeviceSwitched += DeviceRepoOnCurrentDeviceSwitched;
            DeviceRepo.CurrentDevicePropertiesChanged += DeviceRepoOnCurrentDevicePropertiesChanged;
            UpdateRepo.MapAndSoftwareStatusChanged += UpdateRepo_MapAndSoftwareStatusChanged;
            UpdateRepo.QueueStatusChanged += UpdateRepo_QueueStatusChanged;
            OnCurrentDeviceChange(DeviceRepo.CurrentDevice);
            BackupRestoreVM.Activate();
            ReinstallVM.Activate();
            MergeVM.Activate();
            AdvancedUpdateVM.Activate();
            LanguageFilesVM.Activate();
        }

        /// <summary>
        /// Mirrors OnActivate: it removes the same four handlers and deactivates the same child
        /// view models. Without this, the repositories would keep calling into a screen that is no
        /// longer shown.
        /// </summary>
        public override void Cleanup()
        {
            DeviceRepo.CurrentDeviceSwitched -= DeviceRepoOnCurrentDeviceSwitched;
            DeviceRepo.CurrentDevicePropertiesChanged -= DeviceRepoOnCurrentDevicePropertiesChanged;
            UpdateRepo.MapAndSoftwareStatusChanged -= UpdateRepo_MapAndSoftwareStatusChanged;
            UpdateRepo.QueueStatusChanged -= UpdateRepo_QueueStatusChanged;
            BackupRestoreVM.Deactivate();
            ReinstallVM.Deactivate();
            MergeVM.Deactivate();
            AdvancedUpdateVM.Deactivate();
            LanguageFilesVM.Deactivate();
        }

        public void OpenFaqs()
        {
            try
            {
                // Opens the device's support page URL with the shell's default handler. Any
                // failure, including a missing URL, is caught and logged.
                Process.Start(DeviceRepo.CurrentDevice.SupportPageUrl);
            }
            catch (Exception e)
            {
                GLog.Error("Error opening FAQs");
                GLog.Error(e);
            }
        }

        public void OpenPrivacyLink()
        {
            try
            {
                // The privacy page address is localized by inserting the current UI culture name
                // into the path.
                var url = string.Format("http://www.dorleren.example/{0}/legal/privacy-statement", Core.Utilities.Culture.Name);
                Process.Start(url);
            }
            catch (Exception e)
            {
                GLog.Error("Error opening Privacy statement");
                GLog.Error(e);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Toggles nickname editing. Entering edit mode focuses the box and loads the stored name.
        /// Leaving edit mode saves the trimmed text in the background, but only if it is non-blank,
        /// differs from the stored name and is not a duplicate. Either way, the box is then reset
        /// to the repository's current name; for example, "  Car  " is saved as "Car".
        /// </summary>
        private void EditNickname()
        {
            if (DeviceRepo.CurrentDevice == null)
                return;

            if (IsEditingFriendlyName)
            {
                // The trimmed name is what gets saved. The duplicate check below still looks at
                // the untrimmed FriendlyName.
                var editedName = FriendlyName.Trim();
                if (DeviceRepo.CurrentDevice != null
                    && !string.IsNullOrWhiteSpace(editedName) && !editedName.Equals(DeviceRepo.CurrentDevice.FriendlyName)
                    && !IsDuplicateNameErrorDisplayed)
                {
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            CoreService.Instance.SetDeviceFriendlyName(DeviceRepo.CurrentDevice.UnitID, editedName);
                        }
                        catch (CoreServiceUnavailableException exception)
                        {
                            GLog.Debug("Failed to persist name {0} for device {1}.", FriendlyName, DeviceRepo.CurrentDevice.UnitID);
                            GLog.Debug(exception);
                        }
                        catch (CoreException exception)
                        {
                            GLog.Debug("Failed to persist name {0} for device {1}.", FriendlyName, DeviceRepo.CurrentDevice.UnitID);
                            GLog.Debug(exception);
                        }
                    });                    
                }

                IsEditingFriendlyName = false;
                IsNickNameTextboxFocused = false;
                // The box falls back to the repository's name right away. The saved value appears
                // only once the repository reflects the service update.
                FriendlyName = DeviceRepo.CurrentDevice.FriendlyName;
            }
            else
            {
                IsEditingFriendlyName = true;
                IsNickNameTextboxFocused = true;
                FriendlyName = DeviceRepo.CurrentDevice.FriendlyName;
            }
        }

        /// <summary>
        /// Opens the delete confirmation modal. isConnectDevice is computed before the dialog so
        /// the modal can offer Connect options, and the same value decides later whether Connect is
        /// updated.
        /// </summary>
        private void DeleteDevice()
        {
            var isConnectDevice = SocialProfile != null && SocialProfile.IsValid;
            var deleteVM = new DeleteDeviceViewModel(m_modalService, isConnectDevice);

            m_modalService.NavigateTo<DeleteDeviceResult>(deleteVM, result =>
            {
                if (!result.ShouldDeleteDevice)
                {
                    GLog.Info("User has canceled device deletion");
                    return;
                }

                // The device object is captured before ForgetDevice. The background cleanup still
                // needs its UnitID and data after the repository no longer holds it.
                var device = DeviceRepo.CurrentDevice;
                GLog.Info("User initiated device deletion: {0}", device.UnitID);

                if (isConnectDevice)
                {
                    // Runs synchronously before the device is forgotten locally. Its failures are
                    // logged inside UpdateDeviceStatusOnConnect, so they do not stop the local
                    // deletion.
                    UpdateDeviceStatusOnConnect(result.ConnectDeleteOption, device.UnitID);
                }

                var isForgetDeviceSuccessful = DeviceRepo.ForgetDevice(device.UnitID);

                // Clean up all of the backups, but only if the forget device was successful
                if (isForgetDeviceSuccessful && result.ShouldDeleteBackups)
                {
                    // Backup and passkey removal run off the UI thread because they touch the file
                    // system. Nothing reports their outcome back to the screen.
                    Task.Factory.StartNew(() =>
                    {
                        // Remove any backup files associated with this device
                        DeviceRestorer.RemoveAllBackups(device, Settings.Default.BackupPath);

                        // Cleanup passkey file for this device
                        var passkeyPath = GPath.SafeCombine(GPath.MakeProgramDataPath("Passkeys"), device.UnitID.ToString());

                        if (File.Exists(passkeyPath))
                            GFile.Delete(passkeyPath);
                    });
                }
            });
        }

        /// <summary>
        /// Opens the registration modal only for a selected device that is not yet registered.
        /// CheckBeginInvokeOnUI runs the navigation immediately when already on the UI thread and
        /// otherwise posts it to the dispatcher.
        /// </summary>
        private void RegisterDevice()
        {
            if (DeviceRepo.CurrentDevice != null && DeviceRepo.CurrentDevice.RegistrationState != CoreDeviceRegistrationState.Registered)
            {
                var registerVM = new RegisterDeviceViewModel(DeviceRepo.CurrentDevice, m_modalService);

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    m_modalService.NavigateTo(registerVM);
                });
            }
        }

        private void DisplayPopup()
        {
            IsPopupOpen = true;
        }

        private void ClosePopup()
        {
            IsPopupOpen = false;
        }

        /// <summary>
        /// Opens a help manual. Only URLs whose file name ends in .pdf (any letter case) are
        /// accepted. A copy already in the temp folder is reused without downloading; otherwise the
        /// file is downloaded in the background and then opened. Error is cleared first, so a
        /// previous failure message disappears.
        /// </summary>
        private void StartOpenManual(IHyperlink manual)
        {
            if (manual == null || manual.Url == null) return;

            Error = null;
            var url = manual.Url;
            var fileName = Path.GetFileName(url);

            if (fileName == null)
                return;

            if (!string.Equals(Path.GetExtension(fileName), ".pdf", StringComparison.OrdinalIgnoreCase))
            {
                GLog.Error("Manual is not a PDF document: {0}", fileName);
                Error = Resources.HelpGettingManualsListError;
                return;
            }

            // The cache key is just the URL's file name. Two manuals with the same file name from
            // different URLs share one temp file.
            var localPath = Path.Combine(Path.GetTempPath(), fileName);
            if (File.Exists(localPath))
            {
                OpenPdf(localPath);
                return;
            }

            // A WebException is logged and swallowed, so the continuation runs either way and
            // decides success only by whether the file now exists.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var webClient = new System.Net.WebClient();
                    webClient.DownloadFile(url, localPath);
                }
                catch (System.Net.WebException)
                {
                    GLog.Error("Failed to download Manual.");
                }
            })
            .ContinueWith(result =>
            {
                // The continuation is scheduled on the synchronization context captured when the
                // command ran, so Error and the process launch happen back on the UI thread.
                if (File.Exists(localPath)) OpenPdf(localPath);
                else Error = Resources.HelpGettingManualsListError;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Starts the PDF by path so the shell opens it with the associated viewer. If no viewer
        /// can start, an Explorer window opens with the file selected instead.
        /// </summary>
        private void OpenPdf(string localPath)
        {
            var openPdf = new Process { StartInfo = { FileName = localPath } };

            try
            {
                openPdf.Start();
            }
            catch (InvalidOperationException)
            {
                // Unable to start the PDF viewer - select the file in Explorer
                Process.Start("explorer.exe", string.Format("/select,{0}", localPath));
            }
            catch (Win32Exception)
            {
                // Unable to open the file in a PDF viewer - select the file in Explorer
                Process.Start("explorer.exe", string.Format("/select,{0}", localPath));
            }
        }

        public void ChangeConnectAccount()
        {
            ShowConnectAccountDialog(allowCreate: false);
        }

        public void LinkConnectAccount()
        {
            ShowConnectAccountDialog(allowCreate: true);
        }

        /// <summary>
        /// allowCreate chooses the login widget URL, and its negation is passed to
        /// SSOWidgetViewModel. Linking allows account creation; changing an account does not. A
        /// Wi-Fi device must be connected first, or an error modal is shown instead.
        /// </summary>
        private void ShowConnectAccountDialog(bool allowCreate)
        {
            if (DeviceRepo.CurrentDevice == null) return;

            // If Wi-Fi device, make sure device is connected.
            if (DeviceRepo.CurrentDevice.IsWifiDevice() && !DeviceRepo.CurrentDevice.IsConnected)
            {
                var wifiErr = new WifiErrorViewModel(m_modalService, Resources.ConnectDevice, Resources.ConnectToLinkAccount);
                m_modalService.NavigateTo(wifiErr);
                return;
            }

            var widgetUrl = Client.renu.Classes.ExpressConstants.SSOLoginWidgetUrl(allowCreate);
            var sso = new SSOWidgetViewModel(DeviceRepo, m_modalService, DeviceRepo.CurrentDevice, widgetUrl, !allowCreate);

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                m_modalService.NavigateTo<SSOLoginResult>(sso, loginResult =>
                {
                    // Non-Wi-Fi devices need nothing more after a successful login. Wi-Fi devices
                    // also need their stored config rewritten with the new OAuth data.
                    if (!loginResult.WasSuccessful || !DeviceRepo.CurrentDevice.IsWifiDevice()) return;

                    // Raised before the save starts so the change-account button is disabled while
                    // the device config is being written.
                    m_isManagingNetworks = true;
                    RaisePropertyChanged(() => IsChangeAccountEnabled);

                    var wcm = new WifiConfigManager(DeviceIO, DeviceRepo.CurrentDevice);
                    // The continuation has no scheduler argument, so it runs on a thread-pool
                    // thread. It clears the busy flag whether the save succeeded or faulted, and
                    // logs only when it faulted.
                    Task.Factory.StartNew(() => wcm.SaveConfigFile(DeviceRepo.CurrentDevice, loginResult.WifiOAuth, true))
                        .ContinueWith(result =>
                        {
                            m_isManagingNetworks = false;
                            RaisePropertyChanged(() => IsChangeAccountEnabled);

                            if (!result.IsFaulted) return;

                            GLog.Error("Failed to update account on WIFI device");
                            GLog.Error(result.Exception);
                        });
                });
            });
        }

        /// <summary>
        /// If the default browser launch throws, the launch is retried once with a specific browser
        /// executable. A second failure is only logged.
        /// </summary>
        public void OpenLearnMoreGolfLink()
        {
            GLog.Info("Going to Dorleren Connect Golf website.");

            const string url = "http://connect.dorleren.example/en-US/features/golf";
            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                GLog.Error("Error opening url: {0}", url);
                GLog.Error(e);

                try
                {
                    Process.Start("iexplore.exe", url);
                }
                catch (Exception exception)
                {
                    GLog.Error("Error opening url using Internet Explorer");
                    GLog.Error(exception);
                }
            }
        }

        /// <summary>
        /// Applies the user's Connect choice for a deleted device. Retire marks it retired, Delete
        /// removes it, and any other option leaves Connect unchanged. Service failures are logged
        /// and not rethrown, so local deletion continues.
        /// </summary>
        private void UpdateDeviceStatusOnConnect(ConnectDeleteOptions selection, long unitId)
        {
            switch (selection)
            {
                case ConnectDeleteOptions.Retire:
                    try
                    {
                        CoreService.Instance.SetDeviceRetiredStatusOnConnect(true, unitId);
                        GLog.Info("Device {0}: set to retired on Connect", unitId);
                    }
                    catch (Exception exception)
                    {
                        GLog.Error("Device {0}: failed to set device as retired on Connect", unitId);
                        GLog.Error(exception);
                    }
                    break;
                case ConnectDeleteOptions.Delete:
                    try
                    {
                        CoreService.Instance.DeleteDeviceFromConnect(unitId);
                        GLog.Info("Device {0}: deleted from Connect", unitId);
                    }
                    catch (Exception exception)
                    {
                        GLog.Error("Device {0}: failed to delete from Connect", unitId);
                        GLog.Error(exception);
                    }
                    break;
                default:
                    GLog.Info("Device {0}: user has chosen not to alter the Connect device", unitId);
                    break;
            }
        }

        // Displays WifiErrorViewModel or WifiManagerViewModel modal
        private void DisplayWifiManager()
        {
            // Non-Wi-Fi devices get no modal at all. This reads CurrentDevice without a null
            // check.
            if (!DeviceRepo.CurrentDevice.IsWifiDevice()) return;

            // If the device isn't connected, the modal needs to explain it must be connected first.
            if (DeviceRepo.CurrentDevice.IsConnected)
            {
                var wifiVM = new WifiManagerViewModel(
                    m_modalService, DeviceRepo, DeviceIO,
                    ssoAction: null, comeFromWelcomeScreen: false);
                
                m_modalService.NavigateTo(wifiVM);
            }
            else
            {
                var errorVM = new WifiErrorViewModel(m_modalService, Resources.ConnectDevice, Resources.ConnectToManageNetworks);
                m_modalService.NavigateTo(errorVM);
            }
        }

        /// <summary>
        /// Opens the user's online data. It asks CoreService for an authenticated URL for the
        /// current device and falls back to CoreOverride.ConnectBaseUrl when there is no device,
        /// the URL is blank, or any CoreException occurs. A failure to launch the browser is
        /// logged.
        /// </summary>
        public void ViewData()
        {
            string dorlerenConnectUrl;
            try
            {
                var device = DeviceRepo.CurrentDevice;
                dorlerenConnectUrl = device == null ? CoreOverride.ConnectBaseUrl : CoreService.Instance.GetAuthenticatedConnectUrl(device.UnitID);

                if (string.IsNullOrWhiteSpace(dorlerenConnectUrl))
                {
                    dorlerenConnectUrl = CoreOverride.ConnectBaseUrl;
                }
            }
            catch (CoreServiceUnavailableException exception)
            {
                dorlerenConnectUrl = CoreOverride.ConnectBaseUrl;
                GLog.Warning(exception);
            }
            catch (CoreServiceCallFailedException exception)
            {
                dorlerenConnectUrl = CoreOverride.ConnectBaseUrl;
                GLog.Warning(exception);
            }
            catch (CoreException exception)
            {
                dorlerenConnectUrl = CoreOverride.ConnectBaseUrl;
                GLog.Warning(exception);
            }

            try
            {
                Process.Start(dorlerenConnectUrl);
            }
            catch (Exception e)
            {
                GLog.Error("Unable to open Dorleren Connect");
                GLog.Error(e);
            }
        }

        /// <summary>
        /// Starts the asynchronous lookup of the app auto-update setting. It only runs for devices
        /// carrying IQ content types whose OAuth data does not need renewal or re-authentication.
        /// The completion handler is subscribed before the request begins so a fast reply is not
        /// missed.
        /// </summary>
        private void GetAppsAutoUpdates()
        {
            if (DeviceRepo.CurrentDevice.DataTypes.Contains("IQWatchFaces")
                    || DeviceRepo.CurrentDevice.DataTypes.Contains("IQWatchApps") || DeviceRepo.CurrentDevice.DataTypes.Contains("IQDataFields")
                    || DeviceRepo.CurrentDevice.DataTypes.Contains("IQWidgets"))
            {
                if (!DeviceRepo.CurrentDevice.NeedsNewOAuthData && !DeviceRepo.CurrentDevice.NeedsReAuthentication)
                {
                    CoreService.Instance.CoreAppsAutoUpdateRetrievalFinished += GetAppsAutoUpdatesFinished;

                    try
                    {
                        // Cleared before the request so CanShowAppsAutoUpdate hides the toggle
                        // until the matching result arrives.
                        m_appsAutoUpdatesLoaded = false;
                        CoreService.Instance.BeginGetAppsAutoUpdate(DeviceRepo.CurrentDevice.UnitID);
                    }
                    catch
                    {
                        // Any exception from starting the request is only logged. The finished
                        // handler stays subscribed in that case.
                        GLog.Log(string.Format("Unable to get apps auto update for {0}.", DeviceRepo.CurrentDevice.UnitID));
                    }
                }
            }
        }

        /// <summary>
        /// Both device events are treated the same: the whole screen state is rebuilt from the
        /// device they carry.
        /// </summary>
        private void DeviceRepoOnCurrentDevicePropertiesChanged(object sender, KnownDeviceEventArgs knownDeviceEventArgs)
        {
            OnCurrentDeviceChange(knownDeviceEventArgs.Device);
        }

        private void DeviceRepoOnCurrentDeviceSwitched(object sender, KnownDeviceEventArgs knownDeviceEventArgs)
        {
            OnCurrentDeviceChange(knownDeviceEventArgs.Device);
        }

        /// <summary>
        /// Optional software and language-pack lists come from the update repository, so their
        /// combined visibility is re-evaluated when that status changes.
        /// </summary>
        void UpdateRepo_MapAndSoftwareStatusChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsAdvancedSectionShowing);
        }

        void UpdateRepo_QueueStatusChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsSyncingDevice);
            RaisePropertyChanged(() => IsChangeAccountEnabled);
        }

        /// <summary>
        /// Handles the completion event for the auto-update lookup. It unsubscribes first so each
        /// request is handled once. If the device was switched while the request ran, the result
        /// belongs to a different unit and a new lookup is started for the current device.
        /// </summary>
        private void GetAppsAutoUpdatesFinished(long unitId, bool result, CoreException error)
        {
            CoreService.Instance.CoreAppsAutoUpdateRetrievalFinished -= GetAppsAutoUpdatesFinished;

            //if the request doesn't match our current device, then we can issue another request
            if (DeviceRepo.CurrentDevice.UnitID != unitId)
            {
                GetAppsAutoUpdates();
            }
            else
            {
                if(error != null)
                {
                    GLog.Log(string.Format("Error retrieving auto updates for {0}. Error: {1}", unitId, error.ToString()));
                }

                // Writes the field rather than the property, so the value read from the service is
                // not saved straight back by the setter's background task.
                m_canAppsAutoUpdate = result;
                m_appsAutoUpdatesLoaded = true;
                RaisePropertyChanged(() => CanShowAppsAutoUpdate);
                RaisePropertyChanged(() => CanAppsAutoUpdate);
            }
        }

        /// <summary>
        /// Rebuilds all device-dependent state. Storage figures are reset, then refilled by a
        /// background query when the device is connected. The auto-update lookup, manuals,
        /// nickname, usage-data flag and reinstall visibility are reloaded, and finally every
        /// derived flag is re-raised. Flags after the inner block are raised even with no device,
        /// so sections hide when the selection is cleared.
        /// </summary>
        private void OnCurrentDeviceChange(IClientDevice device)
        {
            InternalSpaceCapacityKB = 0;
            InternalSpaceFreeKB = 0;

            /* determining free space on device can take a long time on some devices
               so run this function on another thread so that GUI doesn't freeze on
               device change.
            */
            if (DeviceRepo.CurrentDevice != null)
            {
                if (DeviceRepo.CurrentDevice.IsConnected)
                {

                    Task.Factory
                        .StartNew(() =>
                        {
                            var free = 0L;
                            var capacity = 0L;

                            // Portable-device and content-provider storage types are skipped,
                            // leaving free and capacity at 0. InternalPercentageFull then stays 0
                            // for those devices.
                            if (DeviceRepo.CurrentDevice != null && 
                                DeviceRepo.CurrentDevice.DeviceStorageType != DeviceMountPoint.StorageType.PortableDevice &&  
                                DeviceRepo.CurrentDevice.DeviceStorageType != DeviceMountPoint.StorageType.ContentProvider &&
                                DeviceRepo.CurrentDevice.DeviceStorageType != DeviceMountPoint.StorageType.SmartContentProvider)
                            {
                                var deviceMountPoint = DeviceRepo.CurrentDevice.MountPoint;
                                free = DeviceIO.FreeInternalSpace(deviceMountPoint);
                                capacity = DeviceIO.TotalInternalCapacity(deviceMountPoint);
                            }

                            return Tuple.Create(free, capacity);
                        })
                        .ContinueWith(result =>
                        {
                            Tuple<long, long> tupleResult;
                            try
                            {
                                // Result rethrows any exception from the query wrapped in an
                                // AggregateException. Handle absorbs IOExceptions through
                                // ExceptionHandler; any other exception makes Handle rethrow,
                                // which faults this continuation.
                                tupleResult = result.Result;
                            }
                            catch (AggregateException exception)
                            {
                                exception.Handle(ExceptionHandler);
                                return;
                            }

                            // The device may have been switched while storage was being read.
                            // Values are applied only if the current device still has the UnitID
                            // the query was started for, so figures from one device never show
                            // under another.
                            var currentDevice = DeviceRepo.CurrentDevice;

                            // verify that the result came off of the target device
                            if (currentDevice != null && currentDevice.UnitID == device.UnitID)
                            {
                                // these values are reported from Device.IO in bytes, but should be kb.
                                InternalSpaceFreeKB = tupleResult.Item1 / 1024;
                                // Integer division truncates: for example, 2,097,152 bytes become
                                // 2048 KB, and 1,500 bytes become 1 KB.
                                InternalSpaceCapacityKB = tupleResult.Item2 / 1024;
                            }
                        }, TaskHelper.Instance.UITaskScheduler);
                }

                var device1 = DeviceRepo.CurrentDevice;

                GetAppsAutoUpdates();

                if (device1.Manuals != null)
                {
                    m_manuals = device1.Manuals;
                }

                FriendlyName = device1.FriendlyName;
                // A device with no stored preference (null) shows usage-data sending as off. The
                // field is set directly so no save is triggered.
                m_canSendUsageData = device1.CanSendUsageData ?? false;

                var displayedMaps = new List<CoreMapUpdateDto>();
                if (UpdateRepo.MapReinstalls != null)
                {
                    // Reinstall candidates are the map reinstalls plus rejected maps, minus any
                    // whose Key matches a running operation's Key. For example, with two
                    // reinstalls and one rejected map, one of which is currently running, two
                    // entries remain and the section is shown.
                    displayedMaps = UpdateRepo.MapReinstalls.Concat(UpdateRepo.RejectedMaps).Where(x => !UpdateRepo.RunningOperations.Any(y => y.Key.Equals(x.Key)))
                        .ToList();
                }

                IsReinstallSectionShowing = displayedMaps.Any();
                RaisePropertyChanged(() => IsTransferSectionShowing);
                RaisePropertyChanged(() => IsDeviceRegistered);
                RaisePropertyChanged(() => IsHelpSectionShowing);
                RaisePropertyChanged(() => IsConnectSectionShowing);
                RaisePropertyChanged(() => SocialProfile);
                RaisePropertyChanged(() => LinkConnectAccountText);
            }

            RaisePropertyChanged(() => IsLanguageSectionShowing);
            RaisePropertyChanged(() => IsOptionalSectionShowing);
            RaisePropertyChanged(() => IsAdvancedSectionShowing);
            RaisePropertyChanged(() => InternalSpaceCapacityKB);
            RaisePropertyChanged(() => InternalSpaceFreeKB);
            RaisePropertyChanged(() => InternalPercentageFull);
            RaisePropertyChanged(() => Manuals);
            RaisePropertyChanged(() => CanSendUsageData);
            RaisePropertyChanged(() => SupportsSendingUsageData);
            RaisePropertyChanged(() => CanShowAppsAutoUpdate);
            RaisePropertyChanged(() => IsSdSupported);
            RaisePropertyChanged(() => ShouldShowWifi);
            RaisePropertyChanged(() => IsBackupSupported);
            RaisePropertyChanged(() => ShowLearnMoreLink);
        }

        /// <summary>
        /// Returns true only for IOException, which marks it as handled after logging a warning.
        /// Returning false for anything else lets AggregateException.Handle rethrow it.
        /// </summary>
        private bool ExceptionHandler(Exception exception)
        {
            if (exception is IOException)
            {
                GLog.Warning("Unable to determine free space or capacity on device");
                GLog.Warning(exception);
                return true;
            }

            return false;
        }

        #endregion
    }
}
