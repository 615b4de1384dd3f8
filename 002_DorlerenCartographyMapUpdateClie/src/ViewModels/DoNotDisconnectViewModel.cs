using System.Diagnostics.CodeAnalysis;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Provides properties that can be bound to the DoNotDisconnect modal box.
    /// </summary>
    public class DoNotDisconnectViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DoNotDisconnectViewModel"/> class.
        /// </summary>
        /// <param name="modalService">The service managing modal box display and interaction.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "All the properties that call the virtual functions are set within the constructor")]
        public DoNotDisconnectViewModel(IModalService modalService)
        {
            // Logged before the argument check, so the log line appears even when construction
            // then fails.
            GLog.Info("DoNotDisconnect window loaded");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            m_modalService = modalService;
            ConfirmWarningCommand = new RelayCommand(ConfirmWarning);
            CancelCommand = new RelayCommand(Cancel);
        }

        #endregion

        #region Public Properties and Accessors

        public RelayCommand ConfirmWarningCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        #endregion

        /// <summary>
        /// Reflects True - continue with update, or False - cancel update and exit.
        /// </summary>
        public void ConfirmWarning()
        {
            // True tells the caller to continue with the update.
            m_modalService.GoBackward(true);
        }

        /// <summary>
        /// False tells the caller to cancel the update and exit.
        /// </summary>
        public void Cancel()
        {
            m_modalService.GoBackward(false);
        }

        #region Fields

        private readonly IModalService m_modalService;

        #endregion
    }
}
