/*
 * Backs a dialog with two buttons that both report through the injected modal service's
 * GoBackward. Continue passes true and NavBack passes false, so the caller that opened the dialog
 * receives the choice as a boolean. The service is the only state and is fixed at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Provides properties that can be bound to the top-level user control for deleting activity files.
    /// </summary>
    public class DeleteActivitiesViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteActivitiesViewModel"/> class.
        /// </summary>
        /// <param name="modalService">Service for showing movable dialog boxes.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "All the properties that call the virtual functions are set within the constructor")]
        public DeleteActivitiesViewModel(IModalService modalService)
        {
            // A null service is rejected with an ArgumentException before any field or command is
            // set, so a constructed instance always has a service for both handlers.
            if (modalService == null)
            {
                throw new ArgumentException("modalService");
            }
            m_modalService = modalService;
            
            // Each RelayCommand wraps its handler with no CanExecute check, so both buttons stay
            // enabled for the life of the dialog.
            NavBackCommand = new RelayCommand(NavBack);
            ContinueCommand = new RelayCommand(Continue);
        }

        #endregion

        #region Commands

        public RelayCommand NavBackCommand { get; private set; }
        
        public RelayCommand ContinueCommand { get; private set; }

        #endregion

        #region Command Handlers

        public void Continue()
        {
            m_modalService.GoBackward(true);
        }

        public void NavBack()
        {
            m_modalService.GoBackward(false);
        }

        #endregion

        #region Fields

        private readonly IModalService m_modalService;

        #endregion
    }
}
