using System;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    /// View model for freeing device space by removing a language pack.
    /// </summary>
    public class FreeDeviceSpaceViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly IOperationQueue m_queue;
        private readonly IDeviceOpProgress m_opProgress;
        private readonly IMapInstallOptions m_options;
        private readonly IModalService m_modalService;
        private bool m_canContinue;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="queue">Operation queue.</param>
        /// <param name="opProgress">Device operation progress.</param>
        /// <param name="options">Map install options.</param>
        /// <param name="modalService">Modal service.</param>
        public FreeDeviceSpaceViewModel(IOperationQueue queue, IDeviceOpProgress opProgress, IMapInstallOptions options,
            IModalService modalService)
        {
            // Logged before the argument checks, so the screen load is recorded even when an
            // argument is null.
            GLog.Info("Free device space screen loaded"); 
            GAssert.ArgumentIsNotNull(() => queue);
            GAssert.ArgumentIsNotNull(() => opProgress);
            GAssert.ArgumentIsNotNull(() => options);
            GAssert.ArgumentIsNotNull(() => modalService);

            m_queue = queue;
            m_opProgress = opProgress;
            m_options = options;
            m_modalService = modalService;

            // OrderBy is deferred, so the list is sorted again each time it is enumerated.
            LocaleList = m_options.LanguagePacks.OrderBy(x => x.DisplayName);
            // The alphabetically first pack is preselected. An empty list gives null.
            SelectedLocal = LocaleList.FirstOrDefault();
            // CanContinue is set only here, so it reflects whether any pack existed at load and
            // does not track later selection changes.
            CanContinue = (SelectedLocal != null);

            ContinueCommand = new RelayCommand(Continue);
            NavBackCommand = new RelayCommand(NavBack);
        }

        /// <summary>
        /// Gets and sets whether the continue button is enabled.
        /// </summary>
        public bool CanContinue
        {
            get { return m_canContinue; }
            set
            {
                // PropertyChanged is raised on every set, even when the value is unchanged.
                m_canContinue = value;
                RaisePropertyChanged(() => CanContinue);
            }
        }

        /// <summary>
        /// Gets and sets the selected locale.
        /// </summary>
        public LanguagePack SelectedLocal { get; set; }

        /// <summary>
        /// All locales on the connected device.
        /// </summary>
        public IEnumerable<LanguagePack> LocaleList { get; set; }

        /// <summary>
        /// Gets the continue command.
        /// </summary>
        public RelayCommand ContinueCommand { get; private set; }

        /// <summary>
        /// Gets the back command.
        /// </summary>
        public RelayCommand NavBackCommand { get; private set; }

        /// <summary>
        /// Continues the map install.
        /// </summary>
        public void Continue()
        {
            // If the operation has already failed, no install is continued, but the modal still
            // closes below.
            if (m_opProgress.Phase != OperationPhase.Failed)
            {
                MapInstallStrategy strategy = MapInstallStrategy.CreateFileRemovalStrategy(m_options, SelectedLocal.Locale);
                m_queue.ContinueMapInstall(strategy);
            }
            // The modal closes with true in both branches.
            m_modalService.GoBackward<Boolean>(true);
        }

        /// <summary>
        /// Cancels the install.
        /// </summary>
        public void NavBack()
        {
            // Sends an empty string under the token; only receivers registered for that token
            // handle it, and nothing is queued here.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(string.Empty, (object)"InterrogatorMenuChangeToken");
        }     
    }
}
