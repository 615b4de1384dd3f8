using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels;
using Dorleren.Cartography.MapUpdate.Client.renu.Views;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Messages;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System.Globalization;
using GalaSoft.MvvmLight.Messaging;
using System.Configuration;
using System.IO;

namespace Dorleren.Cartography.MapUpdate.Client.renu
{
    public partial class MainWindow : Window
    {
        #region ExitCodes

        /// <summary>
        /// Stays true until the user picks Quit in the close prompt; once false, a later close is
        /// no longer cancelled for running queues.
        /// </summary>
        private bool m_cancelClose = true;

        #endregion

        #region Public Constant Properites
        //Messages from Windows
        public const int WM_MAXIMIZE = 0x0024;

        // WM_ENDSESSION is used when shutdown/reboot is initiated
        private const Int32 WM_ENDSESSION = 0x0016;

        #endregion

        #region Constructor

        /// <summary>
        /// Core service setup is wrapped so a failure only logs a warning and the window still
        /// opens.
        /// </summary>
        public MainWindow()
        {
            try
            {
                // Disable tray notifications while MapInstall is open
                // Tray notifications are always handled by CoreService

                CoreTrayEnableBalloonMessage trayNotificationMessage =
                    new CoreTrayEnableBalloonMessage(false);

                // The tray balloon message is sent through the core service instance before the
                // client language is set on it.
                CoreService core = CoreService.Instance;

                core.BroadcastMessage(trayNotificationMessage);

                // We used to send the message with to core service with the current client language
                // but we no longer need to do this since we now use ICanSendFileWithLanguage.  Removing
                // breaks mixed language updates (except on updates with the old firmware.

                core.SetClientLanguage(Utilities.UICulture.Name);
            }
            catch (Exception e)
            {
                GLog.Warning("Error connecting to core service");
                GLog.Warning(e);
            }

            // Either the formatting culture or the UI culture being right-to-left flips the whole
            // window.
            if (CultureInfo.CurrentCulture.TextInfo.IsRightToLeft || CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            GLog.Info("Client Version: {0}", Utilities.GetClientVersion());

            // Runs before InitializeComponent so bound settings are already migrated or the
            // corrupt file removed.
            UpgradeUserSettings();

            InitializeComponent();

            // Bring to front now
            BringWindowToFront();

            // Runs last, after the window is built and brought to front.
            TaskHelper.Initialize();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Centers window
        /// </summary>
        private void CenterWindow()
        {
            // First throws if no screen reports itself as primary; LoadWindowState catches that,
            // the constructor does not call this.
            var screen = System.Windows.Forms.Screen.AllScreens.First(x => x.Primary);

            var top = screen.WorkingArea.Top;
            var bottom = screen.WorkingArea.Bottom;
            var left = screen.WorkingArea.Left;
            var right = screen.WorkingArea.Right;

            // Offset is taken from zero, not from the work area's Top and Left, so a work area
            // starting away from the origin is not accounted for. Example: Top 0, Bottom 1040,
            // Height 640 gives Top 200.
            Top = (bottom - top - Height)/2;
            Left = (right - left - Width)/2;
        }

        /// <summary>
        /// Loads window state from user settings
        /// </summary>
        private void LoadWindowState()
        {
            try
            {
                // Make sure window height is less than screen height
                bool windowTooLarge = false;
                // Height is always set to MaxHeight, clamped to the work area; a clamp in either
                // dimension pins the window to the work area's corner with a resize grip.
                if (MaxHeight > System.Windows.SystemParameters.WorkArea.Height)
                {
                    Height = System.Windows.SystemParameters.WorkArea.Height;
                    windowTooLarge = true;
                }
                else
                {
                    Height = MaxHeight;
                }
                // Make sure window width is less than screen width
                if (MaxWidth > System.Windows.SystemParameters.WorkArea.Width)
                {
                    Width = System.Windows.SystemParameters.WorkArea.Width;
                    windowTooLarge = true;
                }
                else
                {
                    Width = MaxWidth;
                }

                if (windowTooLarge)
                {
                    ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                    Top = System.Windows.SystemParameters.WorkArea.Top;
                    Left = System.Windows.SystemParameters.WorkArea.Left;
                }
                else
                {
                    // On first run there are no saved coordinates, so the window is centered
                    // instead.
                    if (Properties.Settings.Default.IsFirstRun)
                    {
                        CenterWindow();
                    }
                    else
                    {
                        Top = Properties.Settings.Default.Top;
                        Left = Properties.Settings.Default.Left;
                    }

                    // Determine if the left and top coordinates are within a valid screen area
                    bool windowInBounds = false;
                    foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                    {
                        int top = screen.WorkingArea.Top;
                        int bottom = screen.WorkingArea.Bottom;
                        int left = screen.WorkingArea.Left;
                        int right = screen.WorkingArea.Right;

                        // Only the top-left corner is tested, with strict bounds, so a window
                        // exactly on a screen edge counts as out of bounds and is recentered.
                        if (Left > left && Left < right && Top > top && Top < bottom)
                        {
                            windowInBounds = true;
                            break;
                        }
                    }

                    // If the left and top coordinates are out of bounds center instead
                    if (!windowInBounds)
                    {
                        CenterWindow();
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading settings or screens falls back to centering.
                CenterWindow();
            }
        }

        /// <summary>
        /// Save main window top and left to user settings file
        /// </summary>
        private void SaveWindowState()
        {
            Properties.Settings.Default.Top = Top;
            Properties.Settings.Default.Left = Left;
            // Persists only position; size is recomputed from MaxHeight and MaxWidth on every
            // load.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Upgrades User Settings when needed
        /// </summary>
        private void UpgradeUserSettings()
        {
            Properties.Settings settings = Properties.Settings.Default;

            try
            {
                // Upgrade copies settings from an earlier version's user.config once; the Upgraded
                // flag keeps it from running on every start.
                if (!settings.Upgraded)
                {
                    settings.Upgrade();
                    GLog.Info("Settings upgraded from previous version");

                    // Mark the settings file as upgraded
                    settings.Upgraded = true;
                    settings.Save();
                }
            }
            catch (ConfigurationErrorsException configException)
            {
                GLog.Warning("Failed to upgrade user settings.  user.config may be corrupted.");
                GLog.Warning(configException);

                string settingsFilename = configException.Filename;

                // Sometimes the configuration exception doesn't have the settings file
                // name, we need to retrieve it from the inner exceptions.
                ConfigurationErrorsException currentException = configException;
                // Walks nested ConfigurationErrorsExceptions until one names a file; stops at the
                // first inner exception of another type.
                while (string.IsNullOrWhiteSpace(settingsFilename))
                {
                    ConfigurationErrorsException innerException = currentException.InnerException as ConfigurationErrorsException;
                    if (innerException == null)
                        break;

                    settingsFilename = innerException.Filename;
                    currentException = innerException;
                }

                if (String.IsNullOrWhiteSpace(settingsFilename) || !File.Exists(settingsFilename))
                {
                    GLog.Error("Cannot find settings file to delete. Program will probably crash now.");
                }
                else
                {
                    try
                    {
                        GLog.Info("Settings file is corrupt. Deleting.");
                        // Deleting the corrupt user.config lets the next load fall back to default
                        // settings.
                        File.Delete(settingsFilename);
                    }
                    catch (Exception deleteException)
                    {
                        GLog.Error("Unable to delete corrupt settings file. Program will probably crash now.");
                        GLog.Error(deleteException);
                    }
                }
            }
        }
        #endregion

        #region UI Message Event Handlers

        /// <summary>
        /// Makes main window draggable.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount 1 limits dragging to single clicks; DragMove can throw when the button is
            // no longer pressed, so failures are only logged.
            base.OnMouseLeftButtonDown(e);

            // Single left-click
            if (e.ClickCount == 1)
            {
                try
                {
                    // Set app to "drag window" state
                    DragMove();
                }
                catch (Exception ex)
                {
                    GLog.Error("Drag move has failed");
                    GLog.Error(ex);
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            //try to delte temp file
            if (File.Exists(Constants.TempFilepath))
            {
                try
                {
                    File.Delete(Constants.TempFilepath);
                }
                catch
                {

                }

            }
            // Logged before Close so the exit reason is recorded even if closing is then cancelled
            // by the running-queue prompt.
            AnalyticsManager.LogExitEvent(CoreExitReason.UserExit);

            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var dataContext = (MainWindowViewModel)DataContext;
            var opQueueRepo = dataContext.OperationQueueRepository;

            var hasRunningQueue = opQueueRepo.AllOperationQueues.Any(x => x.QueueProgress.IsRunning);

            // Cancels the first close while any queue is running and asks the user; choosing Quit
            // clears m_cancelClose, resets all queues and calls Close again, which then passes
            // through.
            if (hasRunningQueue && m_cancelClose)
            {
                e.Cancel = m_cancelClose;

                //Opens a modal indicating closing the application will end the currently running syncs.
                var alertTitle = Properties.Resources.Alert;
                var alertMessage = Properties.Resources.AppClosingCaption;

                var alertModalService = new ModalService(ui_mainGrid);
                var alertModalView = new MessageBoxView(MessageBoxView.Buttons.QuitContinue , alertTitle, alertMessage, alertModalService);
                alertModalService.NavigateTo<bool>(alertModalView, (quit) =>
                {
                    // Continue keeps m_cancelClose true, so the next close attempt prompts again.
                    m_cancelClose = !quit;

                    if (quit)
                    {
                        GLog.Info("Stopping devices");
                        opQueueRepo.AllOperationQueues.ForEach(x => x.ResetQueue());
                        Close();
                    }
                });
            }

            // Runs on every close attempt, including ones that were cancelled above.
            SaveWindowState();
        }

        /// <summary>
        /// Scrolls the window into view and hooks to WndProc in order to receive windows messages.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle only exists once the window is loaded, so the hook cannot be added in the
            // constructor.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);

            LoadWindowState();

            // Receivers registered on WindowLoadedToken are told the window is ready after
            // position is restored; the payload is unused.
            Messenger.Default.Send(string.Empty, "WindowLoadedToken");
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //if we start a new instance of the app it sends this message to bring this instance of the app to the front if it is still running
            //this occurs when a device gets connected but this instance is running
            if (msg == ClientNativeMethods.WM_RENUSHOWME)
            {
                // Deferred to the dispatcher so the file and view-model work does not run inside
                // the message hook.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    BringWindowToFront();
                    var dataContext = (MainWindowViewModel)this.DataContext;

                    //look for temp unit id file. if it exists check to see if there is a device with unit id 
                    if (File.Exists(Constants.TempUnitIdPath))
                    {
                        GLog.Info("Launched with command args from another process");
                        //command line arguments aren't passed to other instances that are already running so use a temp file to store unit id
                        var unitId = File.ReadAllText(Constants.TempUnitIdPath);
                        long addr;

                        //only set current device if there is no current device and device requested in command line args is contained in repo
                        if (long.TryParse(unitId, out addr))
                        {
                            // The sync starts only for a unit id already in the device repository;
                            // otherwise the id is just logged.
                            if (dataContext.DeviceRepository.AllDevices.Any(x => x.UnitID == addr))
                            {
                                GLog.Info("Launch called with unit id: {0}", addr);
                                GLog.Info("Setting current device");
                                dataContext.DeviceRepository.SetCurrentDevice(addr);
                                dataContext.StartSyncForDevice(addr, true);
                            }
                            else
                            {
                                GLog.Info("Unable to set current device from command line args");
                                GLog.Info("Unknown unit id: {0}", addr);
                            }
                        }

                        // The file is always removed after reading, even when the id does not
                        // parse or is unknown, so it is not acted on again by a later launch.
                        File.Delete(Constants.TempUnitIdPath);
                    }
                    else
                    {
                        // Without a handed-over unit id, all connected devices are synced instead.
                        dataContext.SyncConnectedDevices();
                    }
                }));
            }
            else if (msg == WM_ENDSESSION)
            {
                // Only logs the exit reason; the message is not marked handled, so normal shutdown
                // continues.
                AnalyticsManager.LogExitEvent(CoreExitReason.SystemRestart);
            }
            // This is User action to Maximize
            else if (msg == WM_MAXIMIZE)
            {
                NativeMethods.WmGetMinMaxInfo(hwnd, lParam);
            }

            // handled is never set, so WPF still processes every message after this hook.
            return IntPtr.Zero;
        }

        private void BringWindowToFront()
        {
            Activate();

            // Activate alone does not restore a minimized window.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
        }

        #endregion
    }
}
