/*
 * Reads the current device's Wi-Fi configuration into a WifiConfigManager on a background task
 * and, back on the UI thread, fills StoredNetworks with item view models and ScannedNetworks with
 * the scanned networks that are not already stored. Adding, editing and removing go through the
 * edit dialog via the modal service and change both the manager's StoredAccessPoints and
 * StoredNetworks together, so the two lists stay in step. Save asks the manager to write the
 * configuration on another background task and closes the dialog on success. IsBusy and a loaded
 * manager gate the Add and Save commands, so nothing can be edited before the read finishes or
 * while a write runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes.Wifi;
using Dorleren.Cartography.MapUpdate.Client.renu.FitnessProto;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    /// <summary>
    /// Lists the Wi-Fi networks stored on the current device and the ones it last scanned, lets
    /// the user add, edit and remove networks, and writes the result back to the device. Opened
    /// from the device screen (no credentials) or right after an account was linked while adding a
    /// device, when the credentials from the login go to the device with the networks.
    /// </summary>
    public class WifiManagerViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Fields

        private readonly IModalService m_modalService;
        private readonly IDeviceRepository m_deviceRepo;
        private readonly IDeviceIO m_deviceIO;
        /// <summary>
        /// May be null; Save passes it to the manager together with a flag that says whether it is
        /// present.
        /// </summary>
        private readonly CoreWifiOAuthConsumerDto m_ssoAction;
        /// <summary>
        /// Captured once in the constructor, so a later device switch does not change which device
        /// is read or written.
        /// </summary>
        private readonly IClientDevice m_device;
        /// <summary>
        /// Null until the background read succeeds; it stays null if that read fails or there is no
        /// device, which keeps CanEdit false.
        /// </summary>
        private WifiConfigManager m_wifiConfigManager;
        private bool m_isBusy;

        #endregion Fields

        #region Properties

        public ObservableCollection<WifiAccessPointItemViewModel> StoredNetworks { get; private set; }

        public ObservableCollection<ScannedAccessPoint> ScannedNetworks { get; private set; }

        /// <summary>
        /// True while the device's files are read or written.
        /// </summary>
        public bool IsBusy
        {
            get { return m_isBusy; }
            set
            {
                m_isBusy = value;
                RaisePropertyChanged(() => IsBusy);
                // Both commands check IsBusy through CanEdit, so they are told to query it again
                // on every change.
                SaveCommand.RaiseCanExecuteChanged();
                AddNetworkCommand.RaiseCanExecuteChanged();
            }
        }

        public string MaxNetworksText
        {
            get
            {
                // Empty until the manager is loaded, and also when it reports no positive limit;
                // otherwise the limit fills the explanation text, so a MaxFavorites of 5 is
                // formatted into Resources.WifiPreferredExplanation.
                return m_wifiConfigManager == null || m_wifiConfigManager.MaxFavorites <= 0
                    ? string.Empty
                    : string.Format(Resources.WifiPreferredExplanation, m_wifiConfigManager.MaxFavorites);
            }
        }

        public RelayCommand AddNetworkCommand { get; private set; }

        public RelayCommand<ScannedAccessPoint> AddScannedNetworkCommand { get; private set; }

        public RelayCommand<WifiAccessPointItemViewModel> RemoveNetworkCommand { get; private set; }

        public RelayCommand SaveCommand { get; private set; }

        public RelayCommand CancelCommand { get; private set; }

        #endregion Properties

        #region Constructors

        public WifiManagerViewModel(IModalService modalService, IDeviceRepository deviceRepo, IDeviceIO deviceIO,
                                    CoreWifiOAuthConsumerDto ssoAction, bool comeFromWelcomeScreen)
        {
            GLog.Info("Wifi manager loaded");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => deviceIO, "deviceIO");

            m_modalService = modalService;
            m_deviceRepo = deviceRepo;
            m_deviceIO = deviceIO;
            m_ssoAction = ssoAction;
            m_device = deviceRepo.CurrentDevice;

            StoredNetworks = new ObservableCollection<WifiAccessPointItemViewModel>();
            ScannedNetworks = new ObservableCollection<ScannedAccessPoint>();

            // The commands must exist before LoadNetworks runs, because its IsBusy assignment
            // calls RaiseCanExecuteChanged on them.
            AddNetworkCommand = new RelayCommand(AddNetwork, CanEdit);
            // The scanned-add and remove commands have no can-execute; their methods return early
            // when the manager is not loaded.
            AddScannedNetworkCommand = new RelayCommand<ScannedAccessPoint>(AddScannedNetwork);
            RemoveNetworkCommand = new RelayCommand<WifiAccessPointItemViewModel>(RemoveNetwork);
            SaveCommand = new RelayCommand(Save, CanEdit);
            CancelCommand = new RelayCommand(Cancel);

            LoadNetworks();
        }

        #endregion Constructors

        #region Methods

        private bool CanEdit()
        {
            // Both the add and the save command use this check, so neither runs during a read or
            // write, or after a failed read.
            return !m_isBusy && m_wifiConfigManager != null;
        }

        /// <summary>
        /// The device files are read off the UI thread; the lists are filled on it.
        /// </summary>
        private void LoadNetworks()
        {
            // With no current device nothing is read and IsBusy is never set, and the commands
            // stay disabled because there is no manager.
            if (m_device == null)
            {
                return;
            }

            IsBusy = true;
            // The WifiConfigManager constructor does the device read; any exception it throws
            // faults the task and shows up as IsFaulted in the continuation.
            Task.Factory.StartNew(() => new WifiConfigManager(m_deviceIO, m_device))
                .ContinueWith(task => DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // A failed read is only logged: the lists stay empty and the manager stays
                    // null.
                    if (task.IsFaulted)
                    {
                        GLog.Error("Failed to read the Wi-Fi networks of device {0}", m_device.UnitID);
                        GLog.Error(task.Exception);
                    }
                    else
                    {
                        m_wifiConfigManager = task.Result;
                        foreach (var storedAccessPoint in m_wifiConfigManager.StoredAccessPoints)
                        {
                            StoredNetworks.Add(new WifiAccessPointItemViewModel(storedAccessPoint, m_modalService, m_wifiConfigManager));
                        }

                        // A scanned network that is already stored is not offered again.
                        foreach (var scanned in m_wifiConfigManager.ScannedAccessPoints.Where(x => StoredNetworks.All(y => y.SSID != x.ssid)))
                        {
                            // Example: stored Home and scanned Home and Cafe leave only Cafe in
                            // ScannedNetworks.
                            ScannedNetworks.Add(scanned);
                        }

                        // MaxNetworksText depends on the manager, so it is announced once the
                        // manager is set.
                        RaisePropertyChanged(() => MaxNetworksText);
                    }

                    // Cleared on both paths so the busy state never sticks after a failed read.
                    IsBusy = false;
                }));
        }

        private void AddNetwork()
        {
            // There is no null check on the manager because the command's CanEdit requires it to
            // be loaded. The dialog is told whether the favorites limit is reached, and what the
            // limit is.
            var editViewModel = new WifiEditViewModel(m_modalService, m_wifiConfigManager.HasMaxedFavorites, m_wifiConfigManager.MaxFavorites);
            // The dialog's answer comes back through AddEditedNetwork.
            m_modalService.NavigateTo<Tuple<bool, StoredAccessPoint>>(editViewModel, AddEditedNetwork);
        }

        private void AddScannedNetwork(ScannedAccessPoint scannedAccessPoint)
        {
            if (scannedAccessPoint == null || m_wifiConfigManager == null)
            {
                return;
            }

            var editViewModel = new WifiEditViewModel(m_modalService, scannedAccessPoint, m_wifiConfigManager.HasMaxedFavorites, m_wifiConfigManager.MaxFavorites);
            m_modalService.NavigateTo<Tuple<bool, StoredAccessPoint>>(editViewModel, result =>
            {
                // When the user did not cancel, the scanned entry leaves ScannedNetworks whether
                // or not the dialog returned an access point; after a cancel it is still offered.
                if (!result.Item1)
                {
                    ScannedNetworks.Remove(scannedAccessPoint);
                }

                AddEditedNetwork(result);
            });
        }

        /// <summary>
        /// The edit dialog answers (cancelled, access point); a network of the same name replaces
        /// the one stored before.
        /// </summary>
        private void AddEditedNetwork(Tuple<bool, StoredAccessPoint> result)
        {
            // A cancel, or a confirm without an access point, changes nothing.
            if (result.Item1 || result.Item2 == null)
            {
                return;
            }

            // Matching is by exact SSID string; the old item leaves both lists through
            // RemoveNetwork before the new one is added, so re-adding a name replaces it instead
            // of duplicating it.
            var existing = StoredNetworks.FirstOrDefault(x => x.SSID == result.Item2.ssid);
            if (existing != null)
            {
                RemoveNetwork(existing);
            }

            // The manager's list changes along with the view list, so the manager holds the edits
            // when Save asks it to write.
            m_wifiConfigManager.StoredAccessPoints.Add(result.Item2);
            StoredNetworks.Add(new WifiAccessPointItemViewModel(result.Item2, m_modalService, m_wifiConfigManager));
        }

        private void RemoveNetwork(WifiAccessPointItemViewModel item)
        {
            if (item == null || m_wifiConfigManager == null)
            {
                return;
            }

            // Removes the network from the manager's list first and then from the view list,
            // keeping the two in step.
            m_wifiConfigManager.StoredAccessPoints.Remove(item.StoredAccessPoint);
            StoredNetworks.Remove(item);
        }

        /// <summary>
        /// Writes the networks, with the login's credentials when there are any, then closes. A
        /// failed write keeps the manager open and says so.
        /// </summary>
        private void Save()
        {
            IsBusy = true;
            // Null credentials make the flag passed to SaveConfigFile false.
            var credentials = m_ssoAction;
            Task.Factory.StartNew(() => m_wifiConfigManager.SaveConfigFile(m_device, credentials, credentials != null))
                .ContinueWith(task => DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // IsBusy is cleared before either outcome, so the commands come back even when
                    // the error dialog is shown.
                    IsBusy = false;
                    if (task.IsFaulted)
                    {
                        GLog.Error("Failed to write the Wi-Fi networks of device {0}", m_device.UnitID);
                        GLog.Error(task.Exception);
                        // The edits stay in the manager and the lists, so Save can be tried again.
                        m_modalService.NavigateTo(new WifiErrorViewModel(m_modalService, Resources.WifiNetworks, Resources.WifiSaveFailed));
                        return;
                    }

                    m_modalService.GoBackward();
                }));
        }

        private void Cancel()
        {
            // Closes without writing anything to the device.
            m_modalService.GoBackward();
        }

        #endregion Methods
    }
}
