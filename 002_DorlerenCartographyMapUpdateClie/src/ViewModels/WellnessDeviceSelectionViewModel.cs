using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Shown when the account already has an activity tracker: the user picks which of the
    /// choices the server offered applies to the device being linked (for example, make it the
    /// active tracker or keep the current one). The choice goes back as a
    /// RegistrationOverrideOptions; None means the user cancelled.
    /// </summary>
    public class WellnessDeviceSelectionViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly IModalService m_modalService;
        private readonly IDeviceRepository m_deviceRepo;
        private RegistrationOverrideOptions m_selectedOverride;

        /// <summary>
        /// The choices the server allows, never including None.
        /// </summary>
        public List<RegistrationOverrideOptions> Overrides { get; private set; }

        public RegistrationOverrideOptions SelectedOverride
        {
            get { return m_selectedOverride; }
            set
            {
                m_selectedOverride = value;
                RaisePropertyChanged(() => SelectedOverride);
                ContinueCommand.RaiseCanExecuteChanged();
            }
        }

        public IClientDeviceInfo Device { get; private set; }

        /// <summary>
        /// The tracker the account has now.
        /// </summary>
        public long CurrentTrackerId { get; private set; }

        public string CurrentTrackerName { get; private set; }

        /// <summary>
        /// True when the account's current tracker is one this computer knows too.
        /// </summary>
        public bool IsCurrentTrackerKnown
        {
            get { return m_deviceRepo.AllDevices.Any(x => x.UnitID == CurrentTrackerId); }
        }

        public RelayCommand ContinueCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public WellnessDeviceSelectionViewModel(IModalService modalService, IDeviceRepository deviceRepo,
                                                IEnumerable<RegistrationOverrideOptions> overrides, IClientDeviceInfo device,
                                                long currentTrackerId, string currentTrackerName)
        {
            GLog.Info("Wellness device selection loaded");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => overrides, "overrides");

            m_modalService = modalService;
            m_deviceRepo = deviceRepo;
            Device = device;
            CurrentTrackerId = currentTrackerId;
            CurrentTrackerName = currentTrackerName;
            Overrides = overrides.Where(x => x != RegistrationOverrideOptions.None).Distinct().ToList();

            ContinueCommand = new RelayCommand(Continue, () => SelectedOverride != RegistrationOverrideOptions.None, keepTargetAlive: true);
            CancelCommand = new RelayCommand(Cancel);

            // The first choice offered is preselected.
            SelectedOverride = Overrides.FirstOrDefault();
        }

        private void Continue()
        {
            GLog.Info("Registering device with override {0}", SelectedOverride);
            m_modalService.GoBackward(SelectedOverride);
        }

        private void Cancel()
        {
            m_modalService.GoBackward(RegistrationOverrideOptions.None);
        }
    }
}
