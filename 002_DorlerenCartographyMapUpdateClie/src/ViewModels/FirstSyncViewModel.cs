using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Provides properties that can be bound to the FirstSync modal box.
    /// </summary>
    public class FirstSyncViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FirstSyncViewModel"/> class.
        /// </summary>
        /// <param name="modalService">The service managing modal box display and interaction.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "All the properties that call the virtual functions are set within the constructor")]
        public FirstSyncViewModel(IModalService modalService, IUpdateRepository updateRepo, IClientDeviceInfo device, CoreService service)
        {
            GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => device, "device");
            GAssert.ArgumentIsNotNull(() => service, "service");

            m_modalService = modalService;
            m_updateRepo = updateRepo;
            m_device = device;
            m_service = service;

            // Reads the current progress once before subscribing, so the binding has a value
            // before the first queue event arrives; the repository is passed as sender because the
            // handler casts sender.
            UpdateRepositoryOnQueueChanged(m_updateRepo, null);
            m_updateRepo.QueueStatusChanged += UpdateRepositoryOnQueueChanged;
            // Both subscriptions stay until OnClose removes them; if the dialog closed any other
            // way, the repository and service would keep this view model alive.
            m_service.SyncComplete += CoreServiceOnSyncComplete;
        }

        #endregion

        #region Public Properties and Accessors

        /// <summary>
        /// The progress for completing the entire update operation, including all sub operations.
        /// </summary>
        public IOperationQueueProgress CumulativeProgress { get; set; }

        /// <summary>
        /// Computed on every read from the device model; no change notification is raised for it.
        /// </summary>
        public string SyncMessage { get { return String.Format(Properties.Resources.FirstSyncMessage, m_device.Model); } }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the modals parameters and closes the window
        /// </summary>
        /// <param name="success">bool: success or failure</param>
        private void OnClose(bool success)
        {
            // Unsubscribes before closing so a later sync or queue event cannot call back into a
            // closed dialog or close it twice.
            m_service.SyncComplete -= CoreServiceOnSyncComplete;
            m_updateRepo.QueueStatusChanged -= UpdateRepositoryOnQueueChanged;
            m_modalService.GoBackward(success);
        }

        /// <summary>
        /// This method handles the event call from the repo class when our event, queuestatus changes is raised
        /// </summary>
        private void UpdateRepositoryOnQueueChanged(object sender, EventArgs e)
        {
            // The sender must be an IUpdateRepository; any other sender throws
            // InvalidCastException.
            IUpdateRepository updateRepo = (IUpdateRepository)sender;
            CumulativeProgress = updateRepo.CurrentQueueProgress;
            RaisePropertyChanged(() => CumulativeProgress);
        }

        /// <summary>
        /// Returns a response to the coreservice if the first sync has been completed
        /// </summary>
        private void CoreServiceOnSyncComplete(long unitId)
        {
            // SyncComplete is raised for any unit, so only the unit this dialog was opened for
            // closes it.
            if (unitId == m_device.UnitID)
            {
                List<CoreSyncStatusDto> statuses = m_service.GetSyncStatusesForDevice(m_device.UnitID);
                // Success only when every status has ErrorCode NONE; an empty list also counts as
                // success, because All is true on an empty sequence.
                bool success = statuses.All(x => x.ErrorCode == CoreSyncErrorCode.None);
                try
                {
                    // The event may arrive on a worker thread, so closing is marshalled to the UI
                    // thread; the catch only covers scheduling, not errors raised later inside
                    // OnClose.
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OnClose(success));
                }
                catch (Exception e)
                {
                    GLog.Error("Exception backing out of firstSyncViewModel {0}", e);
                }
            }
        }

        #endregion

        #region Fields

        private readonly IModalService m_modalService;

        /// <summary>
        /// Reference to the UpdateRepository
        /// </summary>
        private readonly IUpdateRepository m_updateRepo;
        private readonly IClientDeviceInfo m_device;
        private readonly CoreService m_service;

        private readonly RelayCommand m_closeCommand;
        #endregion
    }
}
