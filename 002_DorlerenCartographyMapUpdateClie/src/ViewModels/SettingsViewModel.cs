/*
 * Backs the settings modal. On construction it reads three on/off flags from small config files,
 * and it reads the current proxy settings from the core service. The flag commands save as soon as
 * they are toggled. The schedule and proxy choices are saved only when the modal is closed, just
 * before it navigates back. SubmitLogs collects logs through the core service and uploads them
 * with the entered product key on a background task. It then turns the server's answer into a
 * colour, an icon and a message for the view. Proxy changes go both to the process-wide default
 * web proxy and to the core service.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.renu.Views.Modals;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using System.IO;

namespace Dorleren.Cartography.MapUpdate.Client.renu.ViewModels
{
    /// <summary>
    /// Represents the state/data bindings of the settings modal
    /// </summary>
    public class SettingsViewModel : NotifyOnUIThreadViewModelBase
    {
        /// <summary>
        /// Access to navigate to other modal contents
        /// </summary>
        private readonly IModalService m_modalService;

        /// <summary>
        /// Our content grid modal
        /// </summary>
        private readonly ContentGridModal m_contentGridModal;
        /// <summary>
        /// True while SubmitLogs waits on the core service calls.
        /// </summary>
        private bool m_isWorking;
        private bool m_isSetToKeepRunning;
        private bool m_isSetToLaunch;
        private bool m_isSetToAutoInstall;
        /// <summary>
        /// The three validity fields hold the SubmitLogs outcome as a colour string, an image path
        /// and a message. They are cleared at the start of each submission.
        /// </summary>
        private string m_productKeyValidityColor;
        private string m_productKeyValidityImage;
        private string m_productKeyValidityText;
        private string m_productKey;

        /// <summary>
        /// The proxy fields are filled by UpdateProxyOptions and read back by SaveProxyOptions. The
        /// port stays a string, and an empty or unparsable entry is saved as port 0.
        /// </summary>
        private ProxyOption m_selectedProxyOption;
        private string m_proxyHost;
        private string m_proxyPort;
        private string m_proxyUsername;
        private string m_proxyPassword;

        /// <summary>
        /// Constructs an instance of SettingsViewModel.
        /// </summary>
        public SettingsViewModel(ScheduleViewModel scheduleVM, AboutViewModel aboutVM,
            ContentGridModal contentGridModal, IModalService modalService)
        {
            GLog.Info("Settings loaded");

            GAssert.ArgumentIsNotNull(() => scheduleVM, "scheduleVM");
            GAssert.ArgumentIsNotNull(() => aboutVM, "aboutVM");
            GAssert.ArgumentIsNotNull(() => contentGridModal, "contentGridModal");

            ScheduleVM = scheduleVM;
            AboutVM = aboutVM;
            m_contentGridModal = contentGridModal;

            m_modalService = modalService;

            // The setters only store the value and raise notifications, so loading the flags here
            // writes no config file back.
            IsSetToKeepRunning = GetRenuKeepRunningSetting();
            IsSetToLaunch = GetRenuAutoLaunchSetting();
            IsSetToAutoInstall = GetRenuAutoInstallSetting();

            // Any exception from the core service call inside UpdateProxyOptions propagates out of
            // this constructor.
            UpdateProxyOptions();

            CloseSettingsCommand = new RelayCommand(OnCloseSettings);
            SetToKeepRunningCheckedCommand = new RelayCommand(SaveKeepRunningSettings);
            SetToLaunchCheckedCommand = new RelayCommand(SaveLaunchSettings);
            SetToAutoInstallCheckedCommand = new RelayCommand(SaveAutoInstallConfig);
            SubmitLogsCommand = new RelayCommand(SubmitLogs);
        }

        #region Commands

        public RelayCommand SetToKeepRunningCheckedCommand { get; private set; }
        public RelayCommand SetToLaunchCheckedCommand { get; private set; }
        public RelayCommand SetToAutoInstallCheckedCommand { get; private set; }
        public RelayCommand SubmitLogsCommand { get; private set; }
        public RelayCommand CloseSettingsCommand { get; private set; }
        #endregion

        #region Public Properties

        public ScheduleViewModel ScheduleVM { get; private set; }
        public AboutViewModel AboutVM { get; private set; }

        public bool IsWorking
        {
            get { return m_isWorking; }
            set
            {
                m_isWorking = value;
                RaisePropertyChanged(() => IsWorking);
            }
        } 
        
        public bool IsSetToKeepRunning
        {
            get { return m_isSetToKeepRunning; }
            set
            {
                m_isSetToKeepRunning = value;
                RaisePropertyChanged(() => IsSetToKeepRunning);
            }
        }

        public bool IsSetToLaunch
        {
            get { return m_isSetToLaunch; }
            set
            {
                m_isSetToLaunch = value;
                RaisePropertyChanged(() => IsSetToLaunch);
            }
        }

        public bool IsSetToAutoInstall
        {
            get { return m_isSetToAutoInstall; }
            set
            {
                m_isSetToAutoInstall = value;
                RaisePropertyChanged(() => IsSetToAutoInstall);
            }
        }

        public string ProductKeyValidityColor
        {
            get { return m_productKeyValidityColor; }
            set
            {
                m_productKeyValidityColor = value;
                RaisePropertyChanged(() => ProductKeyValidityColor);
            }
        }

        public string ProductKeyValidityImage
        {
            get { return m_productKeyValidityImage; }
            set
            {
                m_productKeyValidityImage = value;
                RaisePropertyChanged(() => ProductKeyValidityImage);
            }
        }

        public string ProductKeyValidityText
        {
            get { return m_productKeyValidityText; }
            set
            {
                m_productKeyValidityText = value;
                RaisePropertyChanged(() => ProductKeyValidityText);
            }
        }

        public string ProductKey
        {
            get { return m_productKey; }
            set
            {
                // Keys are stored trimmed and upper-cased, e.g. " ab12-cd " becomes "AB12-CD", so
                // SubmitLogs sends the normalised form whatever was typed.
                m_productKey = value.Trim().ToUpper();
                RaisePropertyChanged(() => ProductKey);
            }
        }

        public ProxyOption SelectedProxyOption
        {
            get
            {
                return m_selectedProxyOption;
            }
            set
            {
                // Set raises the notification for SelectedProxyOption only when the value changes.
                // IsManualProxy is raised every time because it is derived from this value.
                Set(() => SelectedProxyOption, ref m_selectedProxyOption, value);
                RaisePropertyChanged(() => IsManualProxy);
            }
        }

        /// <summary>
        /// Has no backing field; its change notification comes from the SelectedProxyOption setter.
        /// </summary>
        public bool IsManualProxy
        {
            get { return SelectedProxyOption == ProxyOption.Manual; }
        }

        public string ProxyHost
        {
            get { return m_proxyHost; }
            set { Set(() => ProxyHost, ref m_proxyHost, value); }
        }

        public string ProxyPort
        {
            get { return m_proxyPort; }
            set { Set(() => ProxyPort, ref m_proxyPort, value); }
        }

        public string ProxyUsername
        {
            get { return m_proxyUsername; }
            set { Set(() => ProxyUsername, ref m_proxyUsername, value); }
        }

        public string ProxyPassword
        {
            get { return m_proxyPassword; }
            set { Set(() => ProxyPassword, ref m_proxyPassword, value); }
        }

        #endregion Public Properties
        #region Private Methods
        /// <summary>
        /// Both saves run before GoBackward leaves the modal. SaveSchedule logs its own
        /// core-service failures, but an exception from SaveProxyOptions ends this method before
        /// the navigation.
        /// </summary>
        private void OnCloseSettings()
        {
            ScheduleVM.SaveSchedule();
            SaveProxyOptions();
            m_contentGridModal.GoBackward();
        }

        public void SaveKeepRunningSettings()
        {
            try
            {

                // Creates the config file's folder first; CreateDirectory does nothing when the
                // folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(CoreConstants.KeepRunningConfig));
                if (IsSetToKeepRunning)
                {
                    File.WriteAllText(CoreConstants.KeepRunningConfig, "1");
                    GLog.Info("Service/Tray enabled in config {0}", CoreConstants.KeepRunningConfig);
                }
                else
                {
                    // Turning the flag off needs confirmation through a modal. A true result
                    // writes "0". A false result writes "1" back and re-checks the box through the
                    // property, so the bound view matches the file.
                    var confirmStopViewModel = new ConfirmStopViewModel(m_modalService);
                    m_modalService.NavigateTo<bool>(confirmStopViewModel, result =>
                    {
                        if (result)
                        {
                        File.WriteAllText(CoreConstants.KeepRunningConfig, "0");
                        GLog.Info("Service/Tray disabled in config {0}", CoreConstants.KeepRunningConfig);
                        }
                        else
                        {
                            GLog.Info("User canceled after warning; Service/Tray enabled in config {0}", CoreConstants.KeepRunningConfig);
                            File.WriteAllText(CoreConstants.KeepRunningConfig, "1");
                            IsSetToKeepRunning = true;
                        }
                    });
                }

            }
            catch (Exception e) 
            {
                GLog.Warning("Unable to save keep running setting.");
                GLog.Warning(e);
            }
        }

        public void SaveLaunchSettings()
        {
            try
            {
                Directory.CreateDirectory(Constants.AppDataPath);
                // Writes "1" or "0"; GetRenuAutoLaunchSetting reads back exactly "1" as on and
                // anything else as off.
                File.WriteAllText(Constants.AutoLauchConfig, IsSetToLaunch ? "1" : "0");
            }
            catch (Exception e)
            {
                GLog.Warning("Unable to save launch setting.");
                GLog.Warning(e);
            }
        }

        public void SaveAutoInstallConfig()
        {
            try
            {
                // Uses the same "1"/"0" format as the other flags, read back by
                // GetRenuAutoInstallSetting.
                File.WriteAllText(Constants.AutoInstallConfig, IsSetToAutoInstall ? "1" : "0");
            }
            catch (Exception e)
            {
                GLog.Warning("Unable to save auto install setting.");
                GLog.Warning(e);
            }
        }

        /// <summary>
        /// Builds a new settings object from the selected option and the manual fields. It applies
        /// that object only when it differs from what the core service reports. Because the object
        /// starts from the DTO's defaults, Off clears any URL, port and credentials.
        /// </summary>
        private void SaveProxyOptions()
        {

            CoreProxySettingsDto prevProxySettings = CoreService.Instance.GetProxySettings();
            CoreProxySettingsDto proxySettings = new CoreProxySettingsDto();

            switch (SelectedProxyOption)
            {
                case ProxyOption.Auto:
                    // Switching to Auto from a non-automatic setting asks the system proxy which
                    // proxy it would use for the CoreOverride.OmtBaseUrl address. GetProxy returns
                    // the destination itself when no proxy applies, so a differing host means a
                    // proxy is in use, and its host and port are recorded. Example: a proxy on
                    // port 8080 gives Port 8080 and the proxy's host name as Url.
                    if (!prevProxySettings.UseSystemSettings && !prevProxySettings.AutoDetect)
                    {
                        proxySettings.UseSystemSettings = false;
                        proxySettings.AutoDetect = true;
                        IWebProxy iWebProxy = WebRequest.GetSystemWebProxy();
                        Uri HostURLAddress = new Uri(CoreOverride.OmtBaseUrl);
                        Uri ProxyAddress = iWebProxy.GetProxy(HostURLAddress);
                        if (HostURLAddress.Host != ProxyAddress.Host)
                        {
                            proxySettings.Url = ProxyAddress.Host;
                            proxySettings.Port = ProxyAddress.Port;
                        }
                    }
                    else
                    {
                        // When the setting is already automatic, the previous object is reused as
                        // is, so the Equals check below sees no change and nothing is saved.
                        proxySettings = prevProxySettings;
                    }
                break;
                case ProxyOption.Off:
                    proxySettings.UseSystemSettings = false;
                    break;
                case ProxyOption.Manual:
                    proxySettings.UseSystemSettings = false;
                    proxySettings.Url = ProxyHost;
                    proxySettings.Username = ProxyUsername;
                    proxySettings.Password = ProxyPassword;

                    ushort port;
                    // A failed parse leaves port at 0. For example, "", "abc" and "70000" (above
                    // UInt16's 65535) all give 0, while "8080" gives 8080.
                    UInt16.TryParse(ProxyPort, out port);
                    proxySettings.Port = port;
                    break;
            }

            if (!proxySettings.Equals(prevProxySettings))
            {
                SetDefaultProxy(proxySettings);
            }
        }

        /// <summary>
        /// Collects the logs from the Core and sends them to the server together
        /// with the product key, then shows whether the key was accepted.
        /// </summary>
        public void SubmitLogs()
        {
            // The previous result is cleared before the work starts, so a blank key leaves the
            // result area empty.
            ProductKeyValidityColor = string.Empty;
            ProductKeyValidityImage = string.Empty;
            ProductKeyValidityText = string.Empty;
            bool isKeyValid = false;

            // Need to do this work on a new task to free up UI thread while waiting for service to respond
            Task.Factory.StartNew(() => {
                // A blank or whitespace-only key returns before IsWorking is set and before any
                // core service call.
                if (string.IsNullOrWhiteSpace(ProductKey))
                {
                    return;
                }

                IsWorking = true;

                CoreLogCollectorResults res = null;

                int serverCode;
                bool hasServerResponse;
                try
                {
                    res = CoreService.Instance.CollectLogs();
                    // Server codes are read this way: 0 means no response, -1 means the key was
                    // accepted, and any other value means a response that rejected the key.
                    serverCode = CoreService.Instance.SendLogsToServer(res.LogData, ProductKey);
                    hasServerResponse = serverCode != 0;
                    isKeyValid = serverCode == -1;
                }
                catch(Exception e)
                {
                    GLog.Error("SubmitLogs failed.");
                    GLog.Error(e);
                    // Any failure counts as no server response and leads to the generic error
                    // message, even when CollectLogs had already succeeded; isKeyValid keeps its
                    // false value.
                    hasServerResponse = false;
                }
                
                // res stays null if CollectLogs threw, and then logs count as absent.
                bool hasLogs = res != null && res.HasLogs;

                IsWorking = false;

                // There are four outcomes. A valid key with logs gives the green check. A valid
                // key without logs, a rejected key, and no response each give the yellow warning
                // with their own message. Example: serverCode 5 gives hasServerResponse true and
                // isKeyValid false, so the ProductKeyInvalid text is shown.
                if (hasServerResponse && isKeyValid && hasLogs)
                {
                    ProductKeyValidityColor = "#c9e4bb";
                    ProductKeyValidityImage = "../Resources/Graphics/checkmark_circle_temp.png";
                    ProductKeyValidityText = Resources.ProductKeyValidConfirm;
                }
                else if (hasServerResponse && isKeyValid && !hasLogs)
                {
                    ProductKeyValidityColor = "#ffffcb";
                    ProductKeyValidityImage = "../Resources/Graphics/temp_warning_triangle_2.png";
                    ProductKeyValidityText = Resources.ProductKeyValidNoLogs;
                }
                else if (hasServerResponse && !isKeyValid)
                {
                    ProductKeyValidityColor = "#ffffcb";
                    ProductKeyValidityImage = "../Resources/Graphics/temp_warning_triangle_2.png";
                    ProductKeyValidityText = Resources.ProductKeyInvalid;
                }
                else
                {
                    ProductKeyValidityColor = "#ffffcb";
                    ProductKeyValidityImage = "../Resources/Graphics/temp_warning_triangle_2.png";
                    ProductKeyValidityText = Resources.ErrorDownloadGeneric;
                }
            });
        }

        /// <summary>
        /// Maps the core service's settings onto the three options. System settings or auto-detect
        /// give Auto; otherwise an empty URL gives Off and any URL gives Manual.
        /// </summary>
        public void UpdateProxyOptions()
        {
            CoreProxySettingsDto proxySettings = CoreService.Instance.GetProxySettings();

            if (proxySettings.UseSystemSettings || proxySettings.AutoDetect)
            {
                SelectedProxyOption = ProxyOption.Auto;
                // For Auto, the fields below are filled from a fresh DTO, so the manual boxes show
                // its defaults instead of the stored proxy details.
                proxySettings = new CoreProxySettingsDto();
            }
            else if (string.IsNullOrEmpty(proxySettings.Url))
            {
                SelectedProxyOption = ProxyOption.Off;
            }
            else
            {
                SelectedProxyOption = ProxyOption.Manual;
            }

            ProxyHost = proxySettings.Url;
            // Port 0 shows as an empty box. Other ports are formatted with the invariant culture,
            // e.g. 8080 as "8080" with no group separator.
            ProxyPort = proxySettings.Port == 0 ? string.Empty : proxySettings.Port.ToString(CultureInfo.InvariantCulture);
            ProxyUsername = proxySettings.Username;
            ProxyPassword = proxySettings.Password;
        }

        /// <summary>
        /// The three setting readers share one rule: a missing file or a read error gives true, the
        /// exact text "1" gives true, and any other content gives false, including "1" followed by
        /// a newline.
        /// </summary>
        private bool GetRenuKeepRunningSetting()
        {
            try
            {
            if (File.Exists(CoreConstants.KeepRunningConfig))
            {
               return File.ReadAllText(CoreConstants.KeepRunningConfig) == "1";
            }
            }
            catch (Exception ex)
            {
                GLog.Warning("Unable to get keep running setting.");
                GLog.Warning(ex);
            }

            return true;
        }

        private bool GetRenuAutoLaunchSetting()
        {
            try
            {
                if (File.Exists(Constants.AutoLauchConfig))
                {
                   return File.ReadAllText(Constants.AutoLauchConfig) == "1";
                }
            }
            catch (Exception ex)
            {
                GLog.Warning("Unable to get autolaunch setting.");
                GLog.Warning(ex);
            }

            return true;
        }

        private bool GetRenuAutoInstallSetting()
        {
            try
            {
                if (File.Exists(Constants.AutoInstallConfig))
                {
                    return File.ReadAllText(Constants.AutoInstallConfig) == "1";
                }
            }
            catch (Exception ex)
            {
                GLog.Warning("Unable to get autoinstall setting.");
                GLog.Warning(ex);
            }

            return true;
        }

        /// <summary>
        /// With UseSystemSettings, the settings only go to the core service and the process default
        /// proxy is left as it is. Otherwise a WebProxy is built first. An empty URL gives a
        /// WebProxy with no address, while a URL gives a proxy at that host and port. Auto-detect
        /// adds the logged-on user's default network credentials, and otherwise a set username adds
        /// a NetworkCredential.
        /// </summary>
        private void SetDefaultProxy(CoreProxySettingsDto proxySettings)
        {
            if (proxySettings.UseSystemSettings)
            {
                CoreService.Instance.SetProxySettings(proxySettings);
            }
            else
            {
                WebProxy webProxy;

                if (string.IsNullOrEmpty(proxySettings.Url))
                {
                    webProxy = new WebProxy();
                }
                else
                {
                    webProxy = new WebProxy(proxySettings.Url, proxySettings.Port);

                    if (proxySettings.AutoDetect)
                    {
                        webProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                    else if (!string.IsNullOrEmpty(proxySettings.Username))
                    {
                        webProxy.Credentials = new NetworkCredential(proxySettings.Username, proxySettings.Password);
                    }
                }

                // Replaces the default proxy for WebRequest traffic in this process; the core
                // service then receives the same settings separately.
                WebRequest.DefaultWebProxy = webProxy;
                CoreService.Instance.SetProxySettings(proxySettings);
            }
        }

        #endregion
    }
}
