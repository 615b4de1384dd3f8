/*
 * Represents one stored Wi-Fi access point in a list and exposes its SSID, whether it uses
 * security and whether it is a favorite as bindable properties. The same refresh routine runs at
 * construction and after an edit, so the displayed values follow the StoredAccessPoint that is
 * held. EditCommand opens the edit modal for that entry, passing the config manager's favorite
 * limit, and applies the returned access point unless the modal was cancelled.
 */
using System;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes.Wifi;
using Dorleren.Cartography.MapUpdate.Client.renu.FitnessProto;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class WifiAccessPointItemViewModel : NotifyOnUIThreadViewModelBase
    {
        #region Fields

        private readonly IModalService m_modalService;
        /// <summary>
        /// Supplies the favorite limit and whether it is reached, both handed to the edit modal
        /// each time it opens.
        /// </summary>
        private readonly WifiConfigManager m_wifiConfigManager;
        private string m_ssid;
        private bool m_hasSecurity;
        private bool m_isPreferred;

        #endregion Fields

        #region Properties

        public string SSID
        {
            get { return m_ssid; }
            set
            {
                m_ssid = value;
                RaisePropertyChanged(() => SSID);
            }
        }

        public bool HasSecurity
        {
            get { return m_hasSecurity; }
            set
            {
                m_hasSecurity = value;
                RaisePropertyChanged(() => HasSecurity);
            }
        }

        public bool IsPreferred
        {
            get { return m_isPreferred; }
            set
            {
                m_isPreferred = value;
                RaisePropertyChanged(() => IsPreferred);
            }
        }

        /// <summary>
        /// The underlying access point; it is replaced only by UpdateStoredAccessPoint and may be
        /// the same instance the edit modal changed in place.
        /// </summary>
        public StoredAccessPoint StoredAccessPoint { get; private set; }

        public RelayCommand EditCommand { get; private set; }

        #endregion Properties

        #region Constructors

        public WifiAccessPointItemViewModel(StoredAccessPoint storedAccessPoint, IModalService modalService, WifiConfigManager wifiConfigManager)
        {
            GAssert.ArgumentIsNotNull(() => storedAccessPoint, "storedAccessPoint");
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            GAssert.ArgumentIsNotNull(() => wifiConfigManager, "wifiConfigManager");

            m_modalService = modalService;
            m_wifiConfigManager = wifiConfigManager;

            UpdateStoredAccessPoint(storedAccessPoint);

            EditCommand = new RelayCommand(ShowWifiEditModal);
        }

        #endregion Constructors

        #region Methods

        private void ShowWifiEditModal()
        {
            // The favorite values are read when the modal opens, so each edit sees the manager's
            // state at that moment.
            var wifiEditViewModel = new WifiEditViewModel(m_modalService, StoredAccessPoint, m_wifiConfigManager.HasMaxedFavorites, m_wifiConfigManager.MaxFavorites);
            // The result's first item is true on cancel, when the second item is null, and false
            // on OK, when the second item is the saved access point.
            m_modalService.NavigateTo<Tuple<bool, StoredAccessPoint>>(wifiEditViewModel, (result) =>
            {
                // Going backward with cancel.
                if (result.Item1)
                {
                    return;
                }

                UpdateStoredAccessPoint(result.Item2);
            });
        }

        private void UpdateStoredAccessPoint(StoredAccessPoint storedAccessPoint)
        {
            StoredAccessPoint = storedAccessPoint;
            SSID = storedAccessPoint.ssid;
            // Any security type other than OPEN, such as WEP, WPA or WPA2, counts as secured.
            HasSecurity = (storedAccessPoint.security_type != SecurityType.OPEN);
            IsPreferred = storedAccessPoint.favorite;
        }

        #endregion Methods
    }
}
