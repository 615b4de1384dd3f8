/*
 * Keeps the list of newly discovered devices for the new-device screen, builds one item view model
 * per device, and closes the screen once no pending device is left. SetDiscoveredDevices seeds the
 * pending dictionary, and ActivateCommand then subscribes to the CoreService and DeviceRepo events
 * and builds the first list. Every handler changes the shared collections under a lock on
 * m_newDeviceInfos and then calls SetupNewDevices, which rebuilds NewDevices on the UI thread.
 * OnClose undoes the subscriptions, stops polling and clears all three collections, so the screen
 * can be activated again from scratch.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

#endregion

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.NewDevice
{
    public class NewDeviceViewModel : NotifyOnUIThreadViewModelBase
    {
        /// <summary>
        /// The same id is passed to PollForDevice and StopPollingForDevice, so polling started by a
        /// scan is stopped either when the scan ends or when the screen closes.
        /// </summary>
        private const long PollingUserSpecifiedId = -1L;
        private const string MapUpdaterUrl = "http://download.mapupdates.example/lmu/MapUpdater.exe";

        private readonly IModalService m_modalService;
        private readonly IDeviceIO m_deviceIo;

        private bool m_isAntHelpShowing;
        private List<NewDeviceItemViewModel> m_newDevices = new List<NewDeviceItemViewModel>();
        private bool m_isScanningForDevices;
        /// <summary>
        /// Pending devices keyed by UnitId. The dictionary also serves as the lock object for all
        /// three collections.
        /// </summary>
        private readonly Dictionary<long, IClientDeviceInfo> m_newDeviceInfos = new Dictionary<long, IClientDeviceInfo>();
        /// <summary>
        /// Devices ignored in this session. They are sent with the pending ones to
        /// GetNewAntDeviceAsync, and the list is cleared only on close.
        /// </summary>
        private readonly List<IClientDeviceInfo> m_ignoredDevices = new List<IClientDeviceInfo>();
        /// <summary>
        /// Every UnitId that has been pending since activation. A device stays listed, as an added
        /// device, after it leaves m_newDeviceInfos. OnNewDeviceAttached also uses this set to skip
        /// units it has already seen.
        /// </summary>
        private readonly HashSet<long> m_knownNewDevices = new HashSet<long>();

        public RelayCommand ActivateCommand { get; private set; }
        public RelayCommand ScanCommand { get; private set; }
        public RelayCommand<NewDeviceItemViewModel> IgnoreDeviceCommand { get; private set; }
        public RelayCommand ShowAntHelpCommand { get; private set; }
        public RelayCommand<NewDeviceItemViewModel> DownloadOnetimeCommand { get; private set; }

        public IDeviceRepository DeviceRepo { get; private set; }
        public IUpdateRepository UpdateRepo { get; private set; }
        public bool IsShowing { get; private set; }

        public string HeaderText
        {
            get
            {
                // With two or more pending devices the header is MultipleDevicesFound, and with
                // one it is NewDeviceFound. With none it is chosen by the known count: for
                // example, 0 pending and 2 known gives DevicesAdded.
                if (m_newDeviceInfos.Count() > 1)
                    return Resources.MultipleDevicesFound;

                if (m_newDeviceInfos.Any())
                    return Resources.NewDeviceFound;

                return m_knownNewDevices.Count > 1 ? Resources.DevicesAdded : Resources.DeviceAdded;
            }
        }

        public List<NewDeviceItemViewModel> NewDevices
        {
            get { return m_newDevices; }
            set
            {
                m_newDevices = value;
                RaisePropertyChanged(() => NewDevices);
                // HeaderText is only re-raised here, so the header changes when the list is
                // replaced.
                RaisePropertyChanged(() => HeaderText);
            }
        }

        public bool IsScanningForDevices
        {
            get { return m_isScanningForDevices; }
            set
            {
                m_isScanningForDevices = value;
                RaisePropertyChanged(() => IsScanningForDevices);
            }
        }

        public NewDeviceViewModel(IDeviceRepository deviceRepo, IUpdateRepository updateRepo, IModalService modalService, IDeviceIO io)
        {
            GLog.Info("NewDeviceViewModel loading");
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => io, "io");

            DeviceRepo = deviceRepo;
            UpdateRepo = updateRepo;
            m_modalService = modalService;
            m_deviceIo = io;

            ActivateCommand = new RelayCommand(OnActivate);
            IgnoreDeviceCommand = new RelayCommand<NewDeviceItemViewModel>(IgnoreDevice);
            ScanCommand = new RelayCommand(ScanForDevices);
            ShowAntHelpCommand = new RelayCommand(ShowAntHelp);
            DownloadOnetimeCommand = new RelayCommand<NewDeviceItemViewModel>(DownloadOnetime);

            GLog.Info("NewDeviceViewModel loaded");
        }

        /// <summary>
        /// Null entries are skipped, and a repeated UnitId overwrites the earlier entry. Nothing is
        /// rebuilt here, so this must be called before ActivateCommand for the devices to appear.
        /// </summary>
        public void SetDiscoveredDevices(IEnumerable<CoreDeviceDto> discovered)
        {
            if (discovered != null)
            {
                foreach (var dev in discovered.Where(x => x != null).ToList())
                    m_newDeviceInfos[dev.UnitId] = new ClientDeviceInfo(dev);
            }
        }

        /// <summary>
        /// If nothing is pending, SetupNewDevices produces no models and calls OnClose, which
        /// removes these subscriptions again.
        /// </summary>
        private void OnActivate()
        {
            IsShowing = true;
            CoreService.Instance.DevicesUpdated += OnDevicesUpdated;
            CoreService.Instance.DevicesAttachedV2 += OnNewDeviceAttached;
            CoreService.Instance.DevicesDetachedV2 += OnNewDeviceDetached;
            DeviceRepo.DeviceAttached += OnDeviceAttached;
            SetupNewDevices();
        }

        private void OnClose()
        {
            // A second call returns at once, so handlers are not removed twice and PopAll is not
            // repeated.
            if (!IsShowing)
                return;

            IsShowing = false;

            DeviceRepo.StopPollingForDevice(PollingUserSpecifiedId);

            CoreService.Instance.DevicesUpdated -= OnDevicesUpdated;
            CoreService.Instance.DevicesAttachedV2 -= OnNewDeviceAttached;
            CoreService.Instance.DevicesDetachedV2 -= OnNewDeviceDetached;
            DeviceRepo.DeviceAttached -= OnDeviceAttached;

            m_knownNewDevices.Clear();
            m_newDeviceInfos.Clear();
            m_ignoredDevices.Clear();

            m_modalService.PopAll();
        }

        private void IgnoreDevice(NewDeviceItemViewModel newDeviceItem)
        {
            newDeviceItem.DisableButtons = true;
            try
            {
                CoreService.Instance.IgnoreDevice(newDeviceItem.Device.UnitID, true);
                lock (m_newDeviceInfos)
                {
                    // Remove returns true only for a still-pending device, so ignoring an already
                    // added device does not put it in m_ignoredDevices.
                    if (m_newDeviceInfos.Remove(newDeviceItem.Device.UnitID))
                        m_ignoredDevices.Add(newDeviceItem.Device);

                    SetupNewDevices();
                }
            }
            catch (CoreException e)
            {
                GLog.Warning("Unable to ignore device {0}", newDeviceItem.Device.UnitID);
                GLog.Warning(e);
            }
        }

        /// <summary>
        /// A failure to open the URL is only logged. The device is ignored either way.
        /// </summary>
        private void DownloadOnetime(NewDeviceItemViewModel newDeviceItem)
        {
            newDeviceItem.DisableButtons = true;
            try
            {
                Process.Start(MapUpdaterUrl);
            }
            catch (Exception e)
            {
                GLog.Error("Error opening Map Updater url");
                GLog.Error(e);
            }
            IgnoreDevice(newDeviceItem);
        }

        /// <summary>
        /// Pending devices get fresh info. Known devices that are no longer pending only trigger a
        /// rebuild, so their models are recreated from DeviceRepo. If no unit matches, nothing is
        /// rebuilt.
        /// </summary>
        private void OnDevicesUpdated(List<CoreDeviceDto> devices, List<CoreDeviceDetailRetrievalStatus> statuses)
        {
            bool doSetup = false;
            lock (m_newDeviceInfos)
            {
                foreach (var information in devices)
                {
                    if (m_newDeviceInfos.ContainsKey(information.UnitId))
                    {
                        doSetup = true;
                        m_newDeviceInfos[information.UnitId] = new ClientDeviceInfo(information);
                    }
                    else if (m_knownNewDevices.Contains(information.UnitId))
                    {
                        doSetup = true;
                    }
                }
                if (doSetup)
                    SetupNewDevices();
            }
        }

        private void OnDeviceAttached(object sender, KnownDeviceEventArgs args)
        {
            lock (m_newDeviceInfos)
            {
                // The device is no longer pending, but its UnitId stays in m_knownNewDevices, so
                // the rebuild lists it from DeviceRepo.AllDevices as added.
                m_newDeviceInfos.Remove(args.Device.UnitID);
                SetupNewDevices();
            }
        }

        private void OnNewDeviceAttached(IEnumerable<CoreDeviceDto> knowndevices, IEnumerable<CoreDeviceDto> newdevices)
        {
            // The filter is a deferred LINQ query, so it is evaluated again by Any and by the loop
            // below.
            newdevices = newdevices.Where(x => !m_knownNewDevices.Contains(x.UnitId));

            if (newdevices.Any())
            {
                lock (m_newDeviceInfos)
                {
                    foreach (var device in newdevices)
                        m_newDeviceInfos[device.UnitId] = new ClientDeviceInfo(device);

                    SetupNewDevices();
                }
            }
        }

        /// <summary>
        /// A device is dropped from both sets here, so it disappears from the list entirely instead
        /// of showing as added.
        /// </summary>
        private void OnNewDeviceDetached(IEnumerable<CoreDeviceDto> known, IEnumerable<CoreDeviceDto> unknown)
        {
            if (unknown.Any())
            {
                lock (m_newDeviceInfos)
                {
                    foreach (var device in unknown)
                    {
                        m_newDeviceInfos.Remove(device.UnitId);
                        m_knownNewDevices.Remove(device.UnitId);
                    }

                    SetupNewDevices();
                }
            }
        }

        private void SetupNewDevices()
        {
            // CheckBeginInvokeOnUI may queue the delegate and run it after the caller has released
            // its lock. The lock is therefore taken again inside, and Monitor reentrancy lets a
            // UI-thread caller already holding it proceed.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                lock (m_newDeviceInfos)
                {
                    // Old models are cleaned up before they are replaced.
                    NewDevices.ForEach(deviceModel => { deviceModel.Cleanup(); });

                    var newModels = new List<NewDeviceItemViewModel>();
                    foreach (var knownDevice in m_newDeviceInfos)
                    {
                        // Recording the UnitId here is what later lets the device show as added
                        // once it is no longer pending.
                        m_knownNewDevices.Add(knownDevice.Key);
                        var model = new NewDeviceItemViewModel(knownDevice.Value, DeviceRepo, UpdateRepo, false,
                            m_modalService, m_deviceIo);
                        // Models whose SetupDevice returns false are left out of the list.
                        if (model.SetupDevice())
                            newModels.Add(model);
                    }

                    // The screen closes when no pending device could be set up, even if added
                    // devices exist. For example, when the last pending device reaches DeviceRepo,
                    // OnDeviceAttached removes it, newModels is empty and the screen closes.
                    if (newModels.Count <= 0)
                    {
                        OnClose();
                        return;
                    }
                    // Repo devices seen during this session are appended after the pending ones,
                    // with the flag set to true.
                    foreach (var device in DeviceRepo.AllDevices)
                    {
                        if (!m_knownNewDevices.Contains(device.UnitID))
                            continue;

                        var model = new NewDeviceItemViewModel(device, DeviceRepo, UpdateRepo, true, m_modalService,
                            m_deviceIo);
                        newModels.Add(model);
                    }
                    NewDevices = newModels;
                }
            });
        }

        private async void ScanForDevices()
        {
            // The flag check stops a second scan from starting while one is still running.
            if (IsScanningForDevices)
                return;
            IsScanningForDevices = true;
            try
            {
                DeviceRepo.PollForDevice(PollingUserSpecifiedId);
                // The sleep task keeps polling running for at least 25 seconds, or longer if the
                // lookup takes longer. Finding a device clears IsScanningForDevices early, but
                // polling still waits for this task.
                Task delay = Task.Factory.StartNew(() => { Thread.Sleep(TimeSpan.FromSeconds(25)); });

                // Pending and ignored devices are converted to CoreDeviceDto and passed to the
                // lookup.
                var devices = m_newDeviceInfos.Values.Concat(m_ignoredDevices);
                var newDevices =
                    await
                        CoreService.Instance.GetNewAntDeviceAsync(
                            devices.Select(x => new CoreDeviceDto(x)).ToList());

                if (newDevices != null)
                {
                    lock (m_newDeviceInfos)
                    {
                        // A returned device becomes pending under its UnitId, replacing any entry
                        // with the same id.
                        m_newDeviceInfos[newDevices.UnitId] = new ClientDeviceInfo(newDevices);
                        SetupNewDevices();
                        IsScanningForDevices = false;
                    }
                }

                await delay;
            }
            catch (Exception e)
            {
                GLog.Warning("Error searching for devices.");
                GLog.Warning(e);
            }
            finally
            {
                // Whether the scan succeeds, finds nothing or throws, polling is stopped and the
                // flag is cleared.
                DeviceRepo.StopPollingForDevice(PollingUserSpecifiedId);
                IsScanningForDevices = false;
            }
        }

        private void ShowAntHelp()
        {
            m_isAntHelpShowing = true;
            var model = new AntHelpViewModel(m_modalService, true);
            // The callback receives the dialog's result. True starts a new scan, which returns at
            // once if one is already running.
            m_modalService.NavigateTo<bool>(model, didRetry =>
            {
                m_isAntHelpShowing = false;
                if (didRetry)
                    ScanForDevices();
            });
        }
    }
}
