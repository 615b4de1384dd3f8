/*
 * Runs the dialog that finds and connects a new device. When activated, it subscribes to the core
 * service's device-attached event and warns first if an "ANT Agent" process is running. It then
 * starts a search that polls the repository and asks the core service for a new ANT device,
 * keeping the search open for at least 25 seconds. Devices from either source go into a shared
 * list, and the first one found schedules OnClose on the UI thread, which stops polling,
 * unsubscribes and hands the list back through the modal service. When a search ends,
 * NoDevicesFound turns true so the header and retry options can change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using System.Runtime.CompilerServices;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.NewDevice
{
    public class ConnectNewDeviceViewModel : NotifyOnUIThreadViewModelBase
    {
        private bool m_noDevicesFound;
        readonly IModalService m_modalService;
        readonly CoreService m_coreService;

        public RelayCommand ActivateCommand { get; private set; }
        public RelayCommand RetryCommand { get; private set; }
        public RelayCommand ClosePressedCommand { get; private set; }
        public RelayCommand DisplayAntHelpCommand { get; private set; }
        public IDeviceRepository DeviceRepo { get; private set; }

        public bool IsShowing { get; set; }

        public bool IsAntHelpShowing { get; set; }

        public String HeaderText	
		{
            get
            {
                // Computed only from NoDevicesFound, so its change notification comes from that
                // property's setter.
                if (!NoDevicesFound)
                {
                    return Resources.AddADevice;
                }
                return Resources.NoDeviceFound;
            }
		}
		
        public bool NoDevicesFound 
        {
            get { return m_noDevicesFound; }
            private set
            {
                m_noDevicesFound = value;            
                RaisePropertyChanged(() => NoDevicesFound);
                // HeaderText has no setter of its own, so bindings to it refresh only through this
                // call.
                RaisePropertyChanged(() => HeaderText);
            }
        }

    	public String AntMessage 
        { 
            get
            {
                // Evaluated on every read by asking the core service, with the false argument
                // passed as is.
                if (m_coreService.IsAntStickConnected(false))
                {
                    return Resources.NoDeviceFoundAnt;
                }
                return Resources.NoDeviceFoundNoAntStick;
            }
        }

        public ConnectNewDeviceViewModel(
            IDeviceRepository deviceRepo,
            IModalService modalService,
            CoreService coreService)
        {
            GLog.Info("ConnectNewDeviceViewModel loading");
            
            // Runs before any field is assigned, so a null dependency stops construction before
            // commands exist.
            GAssert.ArgumentIsNotNull(() => deviceRepo);
            GAssert.ArgumentIsNotNull(() => modalService);
            GAssert.ArgumentIsNotNull(() => coreService);
            
            m_modalService = modalService;
            DeviceRepo = deviceRepo;
            m_coreService = coreService;

            ActivateCommand = new RelayCommand(OnActivate);
            ClosePressedCommand = new RelayCommand(OnClose);
            RetryCommand = new RelayCommand(OnRetry);
            DisplayAntHelpCommand = new RelayCommand(OnDisplayAntHelp);

            GLog.Info("ConnectNewDeviceViewModel loaded");
        }

        /// <summary>
        /// Taken only in OnClose, so two scheduled closes can't interleave their checks of the
        /// showing flags.
        /// </summary>
        private readonly object m_deviceConnectedLock = new Object();
        /// <summary>
        /// Collects the devices found in one session and is returned as the dialog's result when it
        /// closes.
        /// </summary>
        private readonly List<CoreDeviceDto> m_newDevices = new List<CoreDeviceDto>();
        private void OnActivate()
        {
            IsShowing = true;

            IsAntHelpShowing = false;
            
            // Prevents devices from an earlier session being returned again.
            m_newDevices.Clear();

            // Subscribed before any search starts so that devices reported during the search are
            // captured, and removed again in OnClose.
            CoreService.Instance.DevicesAttachedV2 += OnDevicesAttached;

            if (System.Diagnostics.Process.GetProcessesByName("ANT Agent").Any())
            {
                var genericOk = new GenericOkViewModel(m_modalService, Resources.Warning, Resources.OkButton, Resources.AntAgentDetected, "");
                m_modalService.NavigateTo<bool>(genericOk,
                    isOk =>
                    {
                        SearchForDevices();
                    });
            }
            else
            {
                SearchForDevices();
            }
        }

        private void OnClose()
        {            
            lock (m_deviceConnectedLock)
            {
                // The help modal is popped first so that the later GoBackward call pops this
                // dialog itself.
                if (IsAntHelpShowing)
                {
                    IsAntHelpShowing = false;
                    m_modalService.GoBackward(true);
                }
                // This guard makes a second close a no-op, for example when the event handler and
                // the ANT search both schedule OnClose.
                if (IsShowing)
                {
                    IsShowing = false;
                    DeviceRepo.StopPollingForDevice(-1L);
                    // Cleared here so that a search started after the dialog closes is not blocked
                    // by the previous one. The old search's finally block clears it again later
                    // unless a newer search has started.
                    m_isSearching = false;
                    CoreService.Instance.DevicesAttachedV2 -= OnDevicesAttached;
                    m_modalService.GoBackward(m_newDevices);
                }
            }
        }

        private void OnRetry()
        {
            SearchForDevices();
        }
        
        private void OnDevicesAttached(IEnumerable<CoreDeviceDto> knownDevices, IEnumerable<CoreDeviceDto> newDevices)
        {
            // A null list is ignored, and null entries are filtered out below.
            if (newDevices == null)
            {
                return;
            }

            // Only our new device please.
            m_newDevices.AddRange(newDevices.Where(x => x != null));

            // Checks the whole list, so devices added earlier by the ANT search also count.
            if (m_newDevices.Any())
            {
                // Marshals the close onto the UI thread, since the handler runs on whatever thread
                // raised the event.
                DispatcherHelper.CheckBeginInvokeOnUI(OnClose);
            }
        }

        /// <summary>
        /// Stops overlapping searches, for example when Retry is pressed while a search is still
        /// running.
        /// </summary>
        private bool m_isSearching;
        private int m_searchId;
        
        private async void SearchForDevices()
        {
            if (m_isSearching)
            {
                return;
            }
            m_isSearching = true;
            // Each search gets its own id: the first is 1, and if a later search takes 2, the
            // older search's finally sees 1 != 2 and leaves the shared state alone.
            int searchId = ++m_searchId;
            
            NoDevicesFound = false;
            DeviceRepo.PollForDevice(-1L);

            // A timer task that sets the minimum search window, and it is awaited after the ANT
            // lookup.
            Task t = Task.Factory.StartNew(() =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(25));
            });

            try
            {
                // Search for ANT
                try
                {
                    // Passes the devices already found, so the lookup can take them into account.
                    CoreDeviceDto antDevice = await CoreService.Instance.GetNewAntDeviceAsync(m_newDevices);
                    if (antDevice != null)
                    {
                        m_newDevices.Add(antDevice);    
                        DispatcherHelper.CheckBeginInvokeOnUI(OnClose);
                    }
                }
                catch (Exception e)
                {
                    GLog.Warning("Error searching for ANT devices.");
                    GLog.Warning(e);
                }
                
                await t;
            }
            finally
            {
                if (searchId == m_searchId)
                {
                    // Ends polling, shows the no-devices state and allows another search to start.
                    DeviceRepo.StopPollingForDevice(-1L);
                    NoDevicesFound = true;
                    m_isSearching = false;
                }
            }
        }
        
        private void OnDisplayAntHelp()
        {
            // Set so that OnClose knows to pop the help modal first, and reset in the callback,
            // which also retries the search if the user asked for it.
            IsAntHelpShowing = true;
            var antHelpVm = new AntHelpViewModel(m_modalService, true);
            m_modalService.NavigateTo<bool>(antHelpVm, (didRetry) =>
            {
                IsAntHelpShowing = false;
                if (didRetry)
                {
                    OnRetry();
                }
            });
        }

    }
}
