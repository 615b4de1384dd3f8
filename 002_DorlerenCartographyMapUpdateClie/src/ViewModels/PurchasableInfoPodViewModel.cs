/*
 * Builds one info card for each map in the update repository's MapsForSale; every card has the
 * same graphic, message and button text, and its button is bound to MoreInfoAction. The card list
 * is rebuilt when the repository reports a MapsForSale change, while a device switch only
 * announces IsVisible again. The button formats the purchase URL with the current device's unit id
 * and opens it.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Shows a card for each map the current device can buy, from the update repository's maps
    /// for sale; the card's button opens the purchase page for the device.
    /// </summary>
    public class PurchasableInfoPodViewModel : InfoPodViewModel
    {
        public override bool IsVisible
        {
            get
            {
                // Hidden when there is no current device or no map for sale.
                return m_deviceRepo.CurrentDevice != null && Infos.Any();
            }
        }

        public PurchasableInfoPodViewModel(IDeviceRepository deviceRepo, IUpdateRepository updateRepo)
        {
            GLog.Info("Purchasable info pod loaded");
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");
            m_deviceRepo = deviceRepo;
            m_updateRepo = updateRepo;

            // Built before the handlers are attached, from whatever MapsForSale holds at that
            // moment.
            SetUpInfos();

            // Cleanup removes both handlers.
            m_deviceRepo.CurrentDeviceSwitched += DeviceRepo_CurrentDeviceChanged;
            m_updateRepo.PropertyChanged += UpdateRepo_PropertyChanged;
        }

        public override void Cleanup()
        {
            m_deviceRepo.CurrentDeviceSwitched -= DeviceRepo_CurrentDeviceChanged;
            m_updateRepo.PropertyChanged -= UpdateRepo_PropertyChanged;
            base.Cleanup();
        }

        /// <summary>
        /// A new list is assigned, so bindings see the change.
        /// </summary>
        private void SetUpInfos()
        {
            var mapsForSale = m_updateRepo.MapsForSale;
            // A null MapsForSale gives an empty list, which hides the pod; each map's DisplayName
            // becomes the header, while the body, button text and image are the same on every
            // card.
            Infos = mapsForSale == null
                ? new System.Collections.Generic.List<InfoHolder>()
                : mapsForSale.Select(map => new InfoHolder
                      {
                          Header = map.DisplayName,
                          Body = Properties.Resources.PurchasableMapMessage,
                          ButtonMessage = Properties.Resources.PurchasableMapButton,
                          ImageSource = ExpressConstants.MapsHeaderGraphic,
                          MoreInfoCommand = new RelayCommand(MoreInfoAction)
                      }).ToList();
            // Visibility depends on the new list, so it is announced after the assignment.
            RaisePropertyChanged(() => IsVisible);
        }

        protected override void MoreInfoAction()
        {
            // Every card uses this one action, so the URL depends on the current device and not on
            // which map's card was clicked.
            var device = m_deviceRepo.CurrentDevice;
            if (device == null)
            {
                return;
            }

            GLog.Info("Going to Dorleren map purchase website.");
            // Example: unit id 1234 goes into the format slot of MapPurchaseUrl.
            var url = string.Format(Client.Core.Constants.MapPurchaseUrl, device.UnitID);
            // The default handler first, then Internet Explorer, with failures only logged.
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                GLog.Error("Error opening url: {0}", url);
                GLog.Error(ex);

                try
                {
                    Process.Start("iexplore.exe", url);
                }
                catch (Exception tex)
                {
                    GLog.Error("Error opening url using Internet Explorer");
                    GLog.Error(tex);
                }
            }
        }

        void DeviceRepo_CurrentDeviceChanged(object sender, KnownDeviceEventArgs e)
        {
            // The cards do not depend on the device, so only visibility is announced again.
            RaisePropertyChanged(() => IsVisible);
        }

        void UpdateRepo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other repository properties are ignored.
            if (e.PropertyName == "MapsForSale")
            {
                SetUpInfos();
            }
        }
    }
}
