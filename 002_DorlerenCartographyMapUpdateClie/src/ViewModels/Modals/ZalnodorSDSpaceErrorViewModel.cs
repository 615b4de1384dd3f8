/*
 * Backs an SD-card-too-small dialog. BodyText formats the recommended content's install size,
 * rounded up to whole gigabytes, into a resource string, OK calls the modal service's GoBackward,
 * and the link command opens a fixed web address.
 */
using System;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight.Command;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System.Diagnostics;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals
{
    public class ZalnodorSDSpaceErrorViewModel : NotifyOnUIThreadViewModelBase
    {
        public string BodyText
        {
            get
            {
                long minimumRecommended = m_update.RecommendedContent.GetTotalInstallKB();
                // Kilobytes are divided by 1024 twice and rounded up; for example, 3,500,000 KB
                // gives about 3.34 and shows as 4. The value is recomputed on each read of
                // BodyText.
                double totalSize = Math.Ceiling((double)minimumRecommended / 1024 / 1024);
                return String.Format(Resources.ZalnodorSDCardTooSmall, totalSize);
            }
        }

        public RelayCommand OkButtonPressedCommand { get; private set; }

        public RelayCommand LinkButtonPressedCommand { get; private set; }

        public ZalnodorSDSpaceErrorViewModel(IModalService modalService, CoreMapUpdateDto update)
        {
            GAssert.ArgumentIsNotNull(() => modalService, "modalService");
            m_modalService = modalService;
            GAssert.ArgumentIsNotNull(() => update, "update");
            m_update = update;

            OkButtonPressedCommand = new RelayCommand(OkButtonPressed);
            LinkButtonPressedCommand = new RelayCommand(LinkButtonPressed);

            GLog.Info("ZalnodorSDSpaceErrorViewModel loaded");
        }

        private void LinkButtonPressed()
        {
            // Process.Start given an address hands it to the shell, which opens it with the
            // default handler for web links.
            Process.Start("https://sdcard-maps.example/sdcard/");
        }

        private void OkButtonPressed()
        {
            m_modalService.GoBackward();
        }

        private readonly IModalService m_modalService;
        private readonly CoreMapUpdateDto m_update;
    }
}
