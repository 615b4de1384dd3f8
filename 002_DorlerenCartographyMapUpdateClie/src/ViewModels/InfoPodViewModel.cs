/*
 * Serves as the base for info pods that show a list of cards, each with an image, header, body
 * text and a button command. Derived classes fill in the cards, set the repository fields and
 * implement the button action.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public abstract class InfoPodViewModel : ScreenViewModel
    {
        public struct InfoHolder
        {
            public string ImageSource { get; set; }
            public string Header { get; set; }
            public string Body { get; set; }
            public string ButtonMessage { get; set; }
            public RelayCommand MoreInfoCommand { get; set; }
        }

        public List<InfoHolder> Infos 
        {
            get
            {
                return m_infos;
            }
            protected set
            {
                // Assigning a new list also re-raises IsVisible, which by default depends on it;
                // adding to the existing list directly raises neither.
                m_infos = value;
                RaisePropertyChanged(() => Infos);
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public virtual bool IsVisible
        {
            get { return Infos.Any(); }
        }

        private List<InfoHolder> m_infos = new List<InfoHolder>();
        protected IDeviceRepository m_deviceRepo;
        protected IUpdateRepository m_updateRepo;
        /// <summary>
        /// Derived pods supply what a card's button does.
        /// </summary>
        protected abstract void MoreInfoAction();
    }
}
