using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight.Command;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// One box of the apps pod for one kind of Connect IQ app (watch faces, apps, widgets or data
    /// fields): its title, the icon of an installed app of that kind (a default icon until the
    /// pod has one), and the command that opens the screen managing that kind.
    /// </summary>
    public class AppBoxViewModel : NotifyOnUIThreadViewModelBase
    {
        private readonly IDeviceRepository m_deviceRepo;
        private readonly IDeviceIO m_deviceIO;
        private readonly CoreService m_coreService;
        private string m_appIconUrl;

        public AppBoxViewModel(AppType appType, IDeviceRepository deviceRepo, IDeviceIO deviceIO, CoreService coreService)
        {
            GAssert.ArgumentIsNotNull(() => deviceRepo, "deviceRepo");

            AppType = appType;
            m_deviceRepo = deviceRepo;
            m_deviceIO = deviceIO;
            m_coreService = coreService;
            m_appIconUrl = DefaultIconUrl;

            ManageAppsCommand = new RelayCommand(ManageApps);
        }

        public AppType AppType { get; private set; }

        public string Title
        {
            get
            {
                switch (AppType)
                {
                    case AppType.WatchFace:
                        return Resources.WatchFaces;
                    case AppType.WatchApp:
                        return Resources.Applications;
                    case AppType.Widget:
                        return Resources.Widgets;
                    case AppType.DataField:
                        return Resources.DataFields;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// The icon shown until an installed app's icon arrives.
        /// </summary>
        public string DefaultIconUrl
        {
            get
            {
                switch (AppType)
                {
                    case AppType.WatchFace:
                        return string.Format(Client.Core.Constants.DefaultWatchFacesImage, GetType().Assembly.GetName().Name);
                    case AppType.Widget:
                        return string.Format(Client.Core.Constants.DefaultWidgetsImage, GetType().Assembly.GetName().Name);
                    case AppType.DataField:
                        return string.Format(Client.Core.Constants.DefaultDataFieldsImage, GetType().Assembly.GetName().Name);
                    default:
                        return string.Format(Client.Core.Constants.DefaultAppsImage, GetType().Assembly.GetName().Name);
                }
            }
        }

        /// <summary>
        /// A blank value falls back to the default icon.
        /// </summary>
        public string AppIconUrl
        {
            get { return m_appIconUrl; }
            set
            {
                m_appIconUrl = string.IsNullOrWhiteSpace(value) ? DefaultIconUrl : value;
                RaisePropertyChanged(() => AppIconUrl);
            }
        }

        public RelayCommand ManageAppsCommand { get; private set; }

        /// <summary>
        /// Opens the apps screen on this kind; the main window reads the "AppManage" argument.
        /// </summary>
        private void ManageApps()
        {
            var args = new Dictionary<string, object>
            {
                {"AppManage", AppType}
            };

            ChangeScreenMessage.Send(ScreenType.AppsManage, args);
        }
    }
}
