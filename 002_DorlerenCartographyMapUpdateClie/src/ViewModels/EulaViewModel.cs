using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Services;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Shows the licence agreements the user has not accepted yet, downloaded from their
    /// addresses, and asks for acceptance. Accepting records them with the EULA service, so they
    /// are not asked for again, and goes back with true; declining goes back with false.
    /// </summary>
    public class EulaViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly IEulaServiceAgent m_eulaService;
        private readonly IModalService m_modalService;
        private readonly List<string> m_eulaUrls;
        private List<string> m_eulaTexts = new List<string>();
        private bool m_isLoading;

        /// <summary>
        /// All the agreements as one text, separated by blank lines.
        /// </summary>
        public string EulaText
        {
            get { return string.Join("\n\n", m_eulaTexts); }
        }

        public IEnumerable<string> EulaUrls
        {
            get { return m_eulaUrls; }
        }

        public bool IsLoading
        {
            get { return m_isLoading; }
            private set
            {
                m_isLoading = value;
                RaisePropertyChanged(() => IsLoading);
                AcceptCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand AcceptCommand { get; private set; }
        public RelayCommand DeclineCommand { get; private set; }

        public EulaViewModel(IEnumerable<string> newEulas, IEulaServiceAgent eulaService, IModalService modalService)
        {
            GLog.Info("Eula loaded");
            GAssert.ArgumentIsNotNull(() => newEulas, "newEulas");
            GAssert.ArgumentIsNotNull(() => eulaService, "eulaService");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            // Copied at once: GetNewEulas returns a lazy query over the accepted set, which
            // would be empty once the agreements are accepted.
            m_eulaUrls = newEulas.Distinct().ToList();
            m_eulaService = eulaService;
            m_modalService = modalService;

            AcceptCommand = new RelayCommand(Accept, () => !IsLoading, keepTargetAlive: true);
            DeclineCommand = new RelayCommand(Decline);

            LoadEulas();
        }

        /// <summary>
        /// The texts are downloaded off the UI thread.
        /// </summary>
        private void LoadEulas()
        {
            IsLoading = true;
            Task.Factory.StartNew(() => m_eulaService.DownloadEulas(m_eulaUrls))
                .ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        GLog.Warning("Unable to download the licence agreements");
                        GLog.Warning(task.Exception);
                    }
                    else
                    {
                        m_eulaTexts = task.Result;
                        RaisePropertyChanged(() => EulaText);
                    }

                    IsLoading = false;
                });
        }

        private void Accept()
        {
            m_eulaService.AcceptEulas(m_eulaUrls);
            m_modalService.GoBackward(true);
        }

        private void Decline()
        {
            m_modalService.GoBackward(false);
        }
    }
}
