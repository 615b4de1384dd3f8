/*
 * Shows a single aviation info card whose button opens the aviation web page. The pod is visible
 * only while the current device belongs to the Aviation market segment. The constructor stores the
 * repositories in the base class fields, adds the card and subscribes to device switches; Cleanup
 * unsubscribes the same handler. Each switch re-raises IsVisible, so the pod appears or hides as
 * devices change.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Classes;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class AviationInfoPodViewModel : InfoPodViewModel
    {
        public override bool IsVisible
        {
            get
            {
                // Replaces the base rule of showing whenever there are cards; with no current
                // device it is false.
                return m_deviceRepo.CurrentDevice != null &&
                       m_deviceRepo.CurrentDevice.MarketSegment == CoreMarketSegment.Aviation;
            }
        }

        public AviationInfoPodViewModel(IDeviceRepository deviceRepo, IUpdateRepository updateRepo)
        {
            GLog.Info("Purchasable info pod loaded");
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");
            GAssert.ArgumentIsNotNull(() => updateRepo, "updateRepo");
            m_deviceRepo = deviceRepo;
            m_updateRepo = updateRepo;

            Infos.Add(new InfoHolder
                          {
                              Body = Properties.Resources.AviationUpdatesMessage,
                              ButtonMessage = Properties.Resources.AviationUpdatesButton,
                              Header = Properties.Resources.AviationUpdates,
                              ImageSource = ExpressConstants.AviationHeaderGraphic,
                              MoreInfoCommand = new RelayCommand(MoreInfoAction)
                          });

            m_deviceRepo.CurrentDeviceSwitched += DeviceRepo_CurrentDeviceChanged;
        }


        public override void Cleanup()
        {
            m_deviceRepo.CurrentDeviceSwitched -= DeviceRepo_CurrentDeviceChanged;
            base.Cleanup();
        }

        /// <summary>
        /// Tries the shell's default handler first and falls back to Internet Explorer; any
        /// exception from either attempt is logged and swallowed.
        /// </summary>
        protected override void MoreInfoAction()
        {
            GLog.Info("Going to Dorleren map update website.");
            const string url = "http://aviation.mapvendor.example/";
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

        void DeviceRepo_CurrentDeviceChanged(object sender, Core.Repositories.KnownDeviceEventArgs e)
        {
            // Visibility depends on the current device, so only IsVisible needs refreshing here.
            RaisePropertyChanged(() => IsVisible);
        }
    }
}
