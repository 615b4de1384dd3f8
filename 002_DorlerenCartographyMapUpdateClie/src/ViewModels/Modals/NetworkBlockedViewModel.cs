/*
 * Backs a network-error dialog that shows one of two title/body pairs, chosen by IsProxyValid, and
 * reports the user's choice through the RequestClose event instead of a modal service. ChangeProxy
 * raises the event with true and OK raises it with false, wrapped in BooleanEventArgs. Whoever
 * opens the dialog must subscribe to RequestClose, since nothing else here closes it.
 */
using System;
using System.CodeDom;
using System.Net.Mime;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    /// <summary>
    /// Immutable carrier for a single boolean result, set once in the constructor.
    /// </summary>
    public class BooleanEventArgs : EventArgs
    {
        private readonly bool m_result;

        public bool Result
        {
            get
            {
                return m_result;
            }
        }

        public BooleanEventArgs(bool result)
        {
            m_result = result;
        }
    }

    public class NetworkBlockedViewModel : ViewModelBase
    {
        private bool m_isProxyValid;
        private RelayCommand m_changeProxyCommand;
        private RelayCommand m_okCommand;

        #region Properties

        /// <summary>
        /// When IsProxyValid is true this selects the ProxyAuthenticationRequired resource, and
        /// when it is false it selects NetworkBlocked; BodyText below follows the same switch, so
        /// title and body always match.
        /// </summary>
        public string TitleText
        {
            get
            {
                return IsProxyValid ?
                    Resources.ProxyAuthenticationRequired :
                    Resources.NetworkBlocked;
            }
        }

        public string BodyText
        {
            get
            {
                return IsProxyValid ?
                    Resources.ErrorProxyAuthentication :
                    Resources.ErrorInternetBlocked;
            }
        }

        public bool IsProxyValid
        {
            get
            {
                return this.m_isProxyValid;
            }
            set
            {
                // Set raises the IsProxyValid notification only when the value actually changes,
                // while the two text notifications that follow are raised on every assignment.
                this.Set(() => this.IsProxyValid, ref this.m_isProxyValid, value);
                // The displayed text depends on the value of IsProxyValid
                this.RaisePropertyChanged(() => this.TitleText);
                this.RaisePropertyChanged(() => this.BodyText);
            }
        }

        public RelayCommand ChangeProxyCommand
        {
            get
            {
                return this.m_changeProxyCommand;
            }
        }

        public RelayCommand OkCommand
        {
            get
            {
                return this.m_okCommand;
            }
        }
        #endregion Properties

        #region Events

        public event EventHandler<BooleanEventArgs> RequestClose;
        #endregion

        #region CTOR

        public NetworkBlockedViewModel()
        {
            this.m_changeProxyCommand = new RelayCommand(this.OnChangeProxy);
            this.m_okCommand = new RelayCommand(this.OnConfirmation);
        }
        #endregion CTOR


        #region Delegates

        private void OnChangeProxy()
        {
            // True means the user chose to change proxy settings, while OnConfirmation sends
            // false.
            this.CloseDialog(true);
        }

        private void OnConfirmation()
        {
            this.CloseDialog(false);
        }
        #endregion Delegates

        #region Support methods

        private void CloseDialog(bool result)
        {
            // Copying the delegate to a local before the null check keeps a handler that is
            // removed between the check and the call from causing a null call; with no subscriber
            // the click is silently ignored.
            EventHandler<BooleanEventArgs> handler = this.RequestClose;
            if (handler != null)
            {
                handler(this, new BooleanEventArgs(result));
            }
        }
        #endregion Support methods

    }
}
