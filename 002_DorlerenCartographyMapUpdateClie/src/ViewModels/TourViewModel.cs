using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.renu.Views.Modals;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// The help tour opened over the content area: a few pages, one per part of the program,
    /// stepped through with next and back, and closed back to the screen underneath.
    /// </summary>
    public class TourViewModel : NotifyOnUIThreadViewModelBase
    {
        public class TourPage
        {
            public string Title { get; set; }
            public string Body { get; set; }
        }

        private readonly ContentGridModal m_contentGridModal;
        private int m_pageIndex;

        public TourViewModel(ContentGridModal contentGridModal)
        {
            GLog.Info("Tour loaded");
            GAssert.ArgumentIsNotNull(() => contentGridModal, "contentGridModal");

            m_contentGridModal = contentGridModal;

            Pages = new List<TourPage>
            {
                new TourPage { Title = Resources.TourUpdatesTitle, Body = Resources.TourUpdatesBody },
                new TourPage { Title = Resources.TourDeviceTitle, Body = Resources.TourDeviceBody },
                new TourPage { Title = Resources.TourAppsTitle, Body = Resources.TourAppsBody },
                new TourPage { Title = Resources.TourSettingsTitle, Body = Resources.TourSettingsBody }
            };

            NextCommand = new RelayCommand(Next, () => HasNext);
            BackCommand = new RelayCommand(Back, () => HasPrevious);
            CloseCommand = new RelayCommand(Close);
        }

        public List<TourPage> Pages { get; private set; }

        public int PageIndex
        {
            get { return m_pageIndex; }
            private set
            {
                m_pageIndex = value;
                RaisePropertyChanged(() => PageIndex);
                RaisePropertyChanged(() => CurrentPage);
                RaisePropertyChanged(() => HasNext);
                RaisePropertyChanged(() => HasPrevious);
                NextCommand.RaiseCanExecuteChanged();
                BackCommand.RaiseCanExecuteChanged();
            }
        }

        public TourPage CurrentPage
        {
            get { return Pages[m_pageIndex]; }
        }

        public bool HasNext
        {
            get { return m_pageIndex < Pages.Count - 1; }
        }

        public bool HasPrevious
        {
            get { return m_pageIndex > 0; }
        }

        public RelayCommand NextCommand { get; private set; }
        public RelayCommand BackCommand { get; private set; }
        public RelayCommand CloseCommand { get; private set; }

        private void Next()
        {
            if (HasNext)
            {
                PageIndex = m_pageIndex + 1;
            }
        }

        private void Back()
        {
            if (HasPrevious)
            {
                PageIndex = m_pageIndex - 1;
            }
        }

        /// <summary>
        /// Going back runs the main window's callback, which marks help as closed.
        /// </summary>
        private void Close()
        {
            m_contentGridModal.GoBackward();
        }
    }
}
