/*
 * Drives a screen that pairs a device with the application and reports the result through the
 * modal service. The constructor subscribes to the core service's authentication-failure event and
 * immediately starts an attempt. Authenticate raises the busy flag, prepares failure texts and
 * awaits the core service; success closes the modal with true, while an exception or false result
 * only clears the flag. The failure event swaps in passkey-specific texts and clears the flag,
 * which also stops a still-running attempt from closing the modal. Cleanup must be called to drop
 * the event subscription.
 */
using System;
using System.Diagnostics;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.NewDevice
{
    public class PairAntDeviceViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly IModalService m_modalService;
        private readonly IClientDeviceInfo m_device;
        private readonly CoreService m_coreService;
        /// <summary>
        /// True while an attempt runs; it is also read after the await, so clearing it from the
        /// failure event stops that attempt from finishing as a success.
        /// </summary>
        private bool m_isPairing;
        private string m_pairingFailedText;
        private string m_pairingFailedInfoText;

        public RelayCommand ClosePressedCommand { get; private set; }
        public RelayCommand TryAgainCommand { get; private set; }
        public RelayCommand SearchManualsCommand { get; private set; }

        public bool IsPairing
        {
            get { return m_isPairing; }
            set
            {
                m_isPairing = value;
                RaisePropertyChanged(() => IsPairing);
            }
        }

        public string WaitingText
        {
            get
            {
                // Picked from the device's pairing status each time the view reads it; no change
                // notification is raised, so a later status change shows only when the view reads
                // it again.
                return m_device.PairingStatus == global::Dorleren.Cartography.MapUpdate.Device.DataTypes.PairingStatus.Paired
                    ? Resources.ParingWait
                    : Resources.LoadingDeviceInfo;
            }
        }

        public string PairingTitle
        {
            get
            {
                return m_device.PairingStatus == global::Dorleren.Cartography.MapUpdate.Device.DataTypes.PairingStatus.Paired
                    ? Resources.Pairing
                    : Resources.AllowPairing;
            }
        }

        public string PairingBody
        {
            get
            {
                return m_device.PairingStatus ==
                       global::Dorleren.Cartography.MapUpdate.Device.DataTypes.PairingStatus.Paired
                    ? null
                    : Resources.AllowPairingInfo;
            }
        }

        public string PairingFailedText
        {
            get { return m_pairingFailedText; }
            set
            {
                m_pairingFailedText = value;
                RaisePropertyChanged(() => PairingFailedText);
            }
        }

        public string PairingFailedInfoText
        {
            get { return m_pairingFailedInfoText; }
            set
            {
                m_pairingFailedInfoText = value;
                RaisePropertyChanged(() => PairingFailedInfoText);
            }
        }

        public PairAntDeviceViewModel( IModalService modalService, IClientDeviceInfo device,
                                      CoreService coreService )
        {
            GAssert.ArgumentIsNotNull(() => modalService);
            GAssert.ArgumentIsNotNull(() => device);
            GAssert.ArgumentIsNotNull(() => coreService);
            m_modalService = modalService;
            m_device = device;
            m_coreService = coreService;
            // From here until Cleanup runs, the service holds a reference to this view model
            // through the handler.
            m_coreService.AuthenticationFail += Service_AuthenticationFail;
            ClosePressedCommand = new RelayCommand(Cancel);
            // Retrying reruns the whole attempt, which resets the failure texts and sets the flag
            // again.
            TryAgainCommand = new RelayCommand(Authenticate);
            SearchManualsCommand = new RelayCommand(SearchManuals);

            // Authenticate is async void and runs synchronously up to its first await, so
            // IsPairing is already true when the constructor returns.
            Authenticate();
        }

        public override void Cleanup()
        {
            m_coreService.AuthenticationFail -= Service_AuthenticationFail;
        }

        private void Cancel()
        {
            m_modalService.GoBackward(false);
        }

        private async void Authenticate()
        {
            IsPairing = true;
            // The failure texts are set before the attempt so they are ready when IsPairing turns
            // false; the failure event may overwrite them with passkey texts.
            PairingFailedText =  Resources.PairingFailed;
            if ( m_device.MarketSegment == CoreMarketSegment.Smartband )
            {
                PairingFailedInfoText = Resources.PairingFailedVivoInfo;
            }
            else
            {
                PairingFailedInfoText = Resources.PairingFailedInfo;
            }
            bool authenticated;
			try
            {
				string appName = GEnvironment.GetApplicationName() ?? "Dorleren Updater";
				authenticated = await m_coreService.AuthenticateDeviceAsync( m_device.UnitID, appName );
            }
            catch ( Exception e )
            {
                GLog.Warning( "Failed to pair device {0}. Exception: {1}", m_device.UnitID, e.Message );
                IsPairing = false;
                return;
            }
            // If the failure event already cleared IsPairing, this branch and the success branch
            // are both skipped, so the passkey texts it set stay visible.
            if ( !authenticated && IsPairing )
            {
                GLog.Info( "Failed to pair device {0}", m_device.UnitID );
                IsPairing = false;
                return;
            }
            // For example, if the service returns true but raised the failure event during the
            // await, the flag is false and the modal stays open.
            if(IsPairing)
            {
                GLog.Debug("Pairing device {0} succeeded.", m_device.UnitID);
                m_modalService.GoBackward(true);
            }
        }

        /// <summary>
        /// Can run while Authenticate is suspended at its await, and it decides that attempt's
        /// outcome through IsPairing.
        /// </summary>
        private void Service_AuthenticationFail( CoreException error )
        {
            PairingFailedText = Resources.PasskeyFailed;
            PairingFailedInfoText = Resources.PasskeyFailedInfo;
            IsPairing = false;
        }

        private void SearchManuals()
        {
            GLog.Info( "Going to Dorleren Ant Pairing Help website." );
            var dorlerenSupport = "https://support.example/support/searchSupport/case.faces?caseId=%7B600f3dd0-3e6a-11dd-d7af-000000000000%7D";

            // The first launch hands the address to the shell's default handler; if that throws, a
            // named browser executable is tried, and a second failure is only logged.
            try
            {
                Process.Start( dorlerenSupport );
            }
            catch ( Exception ex )
            {
                GLog.Error( "Error opening url: {0}",dorlerenSupport);
                GLog.Error( ex );
                try
                {
                    Process.Start( "iexplore.exe", dorlerenSupport );
                }
                catch ( Exception exception )
                {
                    GLog.Error( "Error opening url using Internet Explorer" );
                    GLog.Error( exception );
                }
            }
        }
    }
}
