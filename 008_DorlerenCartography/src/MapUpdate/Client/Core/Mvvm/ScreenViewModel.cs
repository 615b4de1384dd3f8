/*
 * Gives screen view models a one-time initialization hook and a repeatable activation hook, and
 * tracks whether the screen is active. Activate runs OnInitialize only on the first activation and
 * OnActivate on every activation. Deactivate clears the active flag and calls Cleanup. Both
 * methods return early when the screen is already in the requested state, so a repeated Activate
 * or Deactivate does nothing.
 */
using GalaSoft.MvvmLight.Messaging;

using Dorleren.Cartography.MapUpdate.GLib.Logging;
using IGLog = Dorleren.Cartography.MapUpdate.GLib.Logging.IGLog;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Mvvm
{
    /// <summary>
    /// Helper class for ScreenViewModels,
    /// which have always have a view that uses them.
    /// </summary>
    public abstract class ScreenViewModel : NotifyOnUIThreadViewModelBase, IActivatable
    {
        /// <summary>
        /// Set on the first Activate and never cleared, not even by Deactivate, so OnInitialize
        /// runs at most once per instance.
        /// </summary>
        private bool m_isInitialized;

        /// <summary>
        /// Gets a value indicating whether the screen
        /// has been activated with its data initialized
        /// or not.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Activates <see cref="MvvmLight.ViewModelBase"/>.
        /// </summary>
        /// <remarks>
        /// The OnInitiailize method will be called the
        /// first time this method is run.
        /// The OnActivate method will be called
        /// everytime this method is run.
        /// </remarks>
        public void Activate()
        {
            if (IsActive)
            {
                // We are already Active. Call to this method should have been ignored by the Mvvm framework...
                return;
            }

            // Check to see if we have never been initialized.
            // If we have not, initialize before we call OnActivate()
            if (!m_isInitialized)
            {
                // The flag is set before OnInitialize runs, so if OnInitialize throws, a later
                // Activate will not retry initialization and IsActive stays false.
                m_isInitialized = true;
                OnInitialize();
            }

            // IsActive becomes true before OnActivate runs, so an Activate call made from inside
            // OnActivate returns immediately.
            IsActive = true;
            OnActivate();
        }

        /// <summary>
        /// Deactivates <see cref="MvvmLight.ViewModelBase"/>.
        /// </summary>
        public void Deactivate()
        {
            if (!IsActive)
            {
                // We are already deactivated. Call to this method should have been ignored by the Mvvm framework...
                return;
            }

            IsActive = false;
            // Cleanup runs on every deactivation, but OnInitialize is not repeated on the next
            // Activate. Anything Cleanup tears down that the screen needs again must be set up in
            // OnActivate, not OnInitialize.
            Cleanup();
        }

        /// <summary>
        /// Called when initializing <see cref="MvvmLight.ViewModelBase"/>.
        /// It will only be called once per instance of the viewmodel.
        /// </summary>
        protected virtual void OnInitialize()
        {
        }

        /// <summary>
        /// Called when activating <see cref="MvvmLight.ViewModelBase"/>.
        /// It may occur multiple times per instance of teh viewmodel as we go
        /// back/fwd through pages.
        /// </summary>
        protected virtual void OnActivate()
        {
        }
    }
}
