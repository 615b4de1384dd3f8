/*
 * View model for a modal that lets the user link an account, skip, or exit. Each of its three
 * commands hands a different SSOLinkAccountOrSkipResult value back through the modal service's
 * GoBackward, so whoever opened the modal can branch on it. The body text is read from resources
 * according to the device's market segment.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;

using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    public class SSOLinkAccountOrSkipViewModel
    {
        private readonly IModalService m_modalService;
        private readonly IClientDeviceInfo m_device;

        public string BodyText
        {
            get
            {
                // Golf devices get their own wording; every other segment falls back to the
                // generic text.
                return m_device.MarketSegment == CoreMarketSegment.Golf
                    ? Resources.SSOLinkAccountOrSkipBodyGolf
                    : Resources.SSOGenericLinkAccountOrSkipBody;
            }
        }

        /// <summary>
        /// Built once in the constructor, and the private setters keep the view from replacing
        /// them.
        /// </summary>
        public RelayCommand LinkCommand { get; private set; }
        public RelayCommand SkipCommand { get; private set; }
        public RelayCommand ExitCommand { get; private set; }
        
        public SSOLinkAccountOrSkipViewModel(IModalService modalService, IClientDeviceInfo device)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");

            m_modalService = modalService;
            // BodyText reads this on every get, so the device info must be usable before the view
            // binds.
            m_device = device;

            LinkCommand = new RelayCommand(Link);
            SkipCommand = new RelayCommand(Skip);
            ExitCommand = new RelayCommand(Exit);
        }

        private void Link()
        {
            m_modalService.GoBackward(SSOLinkAccountOrSkipResult.Link);
        }

        private void Skip()
        {
            m_modalService.GoBackward(SSOLinkAccountOrSkipResult.Skip);
        }

        private void Exit()
        {
            // The exit button reports Cancel rather than a value named after itself.
            m_modalService.GoBackward(SSOLinkAccountOrSkipResult.Cancel);
        }
    }
}
