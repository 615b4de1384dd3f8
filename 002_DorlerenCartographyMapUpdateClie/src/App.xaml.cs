/*
 * Starts a single WPF client instance, registers its services and view models, and opens the main
 * window. The constructor runs first. It installs the crash handlers and checks two named mutexes;
 * a second copy passes any unit ID to the running copy and exits. It then prepares logging,
 * settings, culture and the keep-running flag file, and launches helper processes.
 * Application_Startup then wires the SimpleIoc container, whose device-repository factory runs
 * migrations and may start syncs when first resolved. Application_Exit undoes the keep-running
 * flag change and tells the service how to behave after the client closes.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu
{
    using GalaSoft.MvvmLight.Ioc;
    using GalaSoft.MvvmLight.Threading;
    // Client.Core has a DispatcherHelper of its own; this code keeps MVVM Light's.
    using DispatcherHelper = GalaSoft.MvvmLight.Threading.DispatcherHelper;
    using Migration;
    using CommonServiceLocator;
    using System.IO;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using Client.Core;
    using Client.Core.Device;
    using Client.Core.Modal;
    using Client.Core.Services;
    using Client.renu.Views.Modals;
    using Cartography.MapUpdate.Client.Core.AnalyticsAsset;
    using Cartography.MapUpdate.Client.Core.MapUpdate;
    using Client.Core.Repositories;
    using Cartography.MapUpdate.CoreLibrary;
    using Cartography.MapUpdate.CoreLibrary.EventReporting;
    using Cartography.MapUpdate.CoreLibrary.Messages;
    using Cartography.MapUpdate.Device.DataTypes;
    using Cartography.MapUpdate.Device.IO;
    using Cartography.MapUpdate.Device.IO.DotNet;
    using Cartography.MapUpdate.Device.IO.DotNet.Ant;
    using Cartography.MapUpdate.GLib;
    using Cartography.MapUpdate.GLib.IO;
    using Cartography.MapUpdate.GLib.Logging;
    using Cartography.MapUpdate.GLib.Win32;
    using ViewModels;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held for the whole run by the first instance; a failed creation with an existing name
        /// marks this process as a second copy, and Application_Exit uses it to tell the owning
        /// instance apart.
        /// </summary>
        private static Mutex m_expressMutex = null;
        /// <summary>
        /// Used only as a presence check for another program holding the same name; the handle is
        /// closed right after the check.
        /// </summary>
        private static Mutex m_fleetMutex = null;

        /// <summary>
        /// Shown without auto-close in the constructor and faded out in Application_Startup, so it
        /// covers the gap until the main window appears.
        /// </summary>
        private readonly SplashScreen m_splashScreen = new SplashScreen("Resources/Graphics/splash_screen.png");

        /// <summary>
        /// Shared by both crash handlers so that only the first unhandled exception is logged and
        /// reported; later ones, such as one raised while the error message box pumps messages,
        /// return at once.
        /// </summary>
        private static bool s_isHandlingUncaughtException = false;

        /// <summary>
        /// Order matters: the handlers come first, then the single-instance checks, which return
        /// early before any logging or service setup, and only then the setup that
        /// Application_Startup relies on.
        /// </summary>
        public App()
        {
            // Move the registration of the top-level unhandled exception handler to occur
            // before any other work is done.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            this.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            bool createdNew;

            // Requests initial ownership; createdNew is false when another process already created
            // the mutex, meaning a copy of this client is running.
            m_expressMutex = new Mutex(true, "ExpressDorlerenSetup", out createdNew);

            if (createdNew == false)
            {
                // Check to see if program was launched with connect path
                String[] args = Environment.GetCommandLineArgs();
                // Environment.GetCommandLineArgs puts the executable path at index 0, so the first
                // real argument is args[1], unlike StartupEventArgs.Args used in
                // Application_Startup.
                if (args.Length > 1)
                {
                    // A zero or negative result means no usable unit ID, so nothing is written and
                    // the running instance is only brought forward.
                    long startupId = GetConnectUnitId(args[1]);
                    if (startupId > 0)
                    {
                        File.WriteAllText(Client.Core.Constants.TempUnitIdPath, startupId.ToString());
                    }
                }

                // HWND_BROADCAST sends the show-me message to every top-level window.
                // The id file is written first so it already exists when the running instance is
                // signalled.
                ClientNativeMethods.PostMessage((IntPtr)ClientNativeMethods.HWND_BROADCAST, ClientNativeMethods.WM_RENUSHOWME, IntPtr.Zero, IntPtr.Zero);

                Current.Shutdown();
                return;
            }

            // Reached only by the first instance of this client; the check stops it from running
            // alongside the other program that holds this mutex name.
            m_fleetMutex = new Mutex(true, "DorlerenFmu", out createdNew);

            if (createdNew == false)
            {
                MessageBox.Show(renu.Properties.Resources.FleetRunningMessage, renu.Properties.Resources.FleetRunningTitle);
                ClientNativeMethods.PostMessage((IntPtr)ClientNativeMethods.HWND_BROADCAST, ClientNativeMethods.WM_FMUSHOWME, IntPtr.Zero, IntPtr.Zero);
                Current.Shutdown();
                return;
            }
            // Closing the handle right away means this process keeps the name only for the
            // duration of the check.
            m_fleetMutex.Close();

            // Passing false keeps the splash open until Application_Startup closes it explicitly.
            m_splashScreen.Show(false);

            // Init the DispatcherHelper
            DispatcherHelper.Initialize();

            // Logging is initialised before VerifyUserSettings and the keep-running check, because
            // both report through GLog.
            GLog.Initialize(this.GetType().Namespace);

            VerifyUserSettings();

            AnalyticsManager.AppStartTime = DateTime.Now;

            // We need the below two calls to prevent autocomplete from randomly converting
            // english street names into french.
            Utilities.Culture = CultureInfo.CurrentCulture;
            Utilities.UICulture = CultureInfo.CurrentUICulture;

            GLog.PushThreshold(GLogLevel.Info);
            try
            {
                GLog.Info("Looking for config in {0}", CoreConstants.KeepRunningConfig);
                // The flag file holds a short text value; "0" is switched to "2" here, and
                // Application_Exit switches "2" back to "0". Other values are left alone. Read or
                // write failures are logged and startup goes on.
                if (File.Exists(CoreConstants.KeepRunningConfig))
                {
                    GLog.Info("Found config");
                    if (File.ReadAllText(CoreConstants.KeepRunningConfig) == "0")
                    {
                        File.WriteAllText(CoreConstants.KeepRunningConfig, "2");
                        GLog.Info("Express has temporarily enabled the service.");
                    }
                }
            }
            catch (Exception e)
            {
                GLog.Warning("Unable to get keep running setting.");
                GLog.Warning(e);
            }

            // These names are set before the launch event is logged and before any service call,
            // so reports and paths made later carry them.
            GPath.ApplicationFolderName = "Express";
            CoreEventReporter.ApplicationComponent = "Express";
            CoreEventReporter.ApplicationVersion = GEnvironment.GetApplicationVersion();

            CoreService.Instance.ClientName = "Express";

            GLog.PrimaryThreshold = GLogLevel.Debug;

            try
            {
                GLog.Info("Client Version: {0}", Utilities.GetClientVersion());
                GLog.Info("Operating System Version: {0}", GEnvironment.GetOSVersion());
                Utilities.LogNETVersion();
            }
            catch (Exception e)
            {
                GLog.Warning("Unable to log system information");
                GLog.Warning(e);
            }

            this.LogLaunchEvent(CoreLaunchMethod.FromExecutable);

            // Close any running Express Fit because we don't support running it at the same time and it's possible we're doing an upgrade scenario
            foreach (var process in Process.GetProcessesByName("ExpressFit").ToList())
            {
                // Each matching process is killed separately, so a failure on one is logged and
                // does not stop the rest.
                GLog.Info("Closing Dorleren Express Fit: " + process.ProcessName);

                try
                {
                    process.Kill();
                }
                catch (Exception e)
                {
                    GLog.Warning("Unable to close Dorleren Express Fit");
                    GLog.Warning(e);
                }
            }

            // Start the tray application from its installed location.
            try
            {
                // If the registry key or value is missing, GetValue or ToString throws; the catch
                // below logs it and startup goes on without the tray process.
                string trayExe = GRegistry.GetKeyLM("Software\\Dorleren\\Express").GetValue("ExpressTrayInstallPath").ToString();
                Process iconProcess = new Process();
                iconProcess.StartInfo = new ProcessStartInfo { FileName = trayExe };
                iconProcess.Start();  
            }
            catch (Exception e)
            {
                GLog.Log("Failed to retrieve Dorleren Express Tray installation directory from the registry.");
                GLog.Log(e);
            }
        }

        /// <summary>
        /// Handles exceptions raised on the WPF dispatcher thread. It logs the whole
        /// inner-exception chain, reports the innermost exception, records a crash exit, shows a
        /// localized message and shuts down with exit code -1.
        /// </summary>
        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (s_isHandlingUncaughtException)
            {
                return;
            }

            s_isHandlingUncaughtException = true;

            GLog.Error("Client Version: " + Cartography.MapUpdate.Client.Core.Utilities.GetClientVersion());
            GLog.Error("ERROR: ");
            var error = e.Exception;
            GLog.Error(error);

            // Walks to the innermost exception, logging each one. For example, a
            // TargetInvocationException wrapping an IOException logs both, and error is left
            // pointing at the IOException.
            while (error.InnerException != null)
            {
                error = error.InnerException;
                GLog.Error(error);
            }

            // The event name is the innermost type's short name, such as "IOException" in the
            // example above, not the outer wrapper's.
            CoreEventReporter.LogErrorEvent(error.GetType().Name, error);
            AnalyticsManager.LogExitEvent(CoreExitReason.ApplicationCrash);

            var caption = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(renu.Properties.Resources.Error);
            MessageBox.Show(renu.Properties.Resources.UnexpectedError, caption, MessageBoxButton.OK, MessageBoxImage.Error);

            // Marking the exception handled stops WPF's default crash behaviour, so shutdown
            // happens through the explicit Shutdown(-1) below.
            e.Handled = true;

            Shutdown(-1);
        }

        /// <summary>
        /// Handles exceptions from any thread that reach the AppDomain. It follows the same log,
        /// report, message and shutdown sequence as the dispatcher handler, with the differences
        /// noted below.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (s_isHandlingUncaughtException)
            {
                return;
            }

            s_isHandlingUncaughtException = true;

            // ExceptionObject is typed as object, so the cast yields null for a thrown value that
            // is not an Exception; the logging loop is skipped in that case.
            var error = e.ExceptionObject as Exception;
            
            GLog.Error("Client Version: " + Cartography.MapUpdate.Client.Core.Utilities.GetClientVersion());
            GLog.Error("ERROR: ");

            if (error != null)
            {
                GLog.Error(error);
                while (error.InnerException != null)
                {
                    error = error.InnerException;
                    GLog.Error(error);
                }
            }

            CoreEventReporter.LogErrorEvent(error.GetType().Name, error);

            // The crash exit is recorded only when the runtime reports the process is terminating.
            if (e.IsTerminating)
            {
                AnalyticsManager.LogExitEvent(CoreExitReason.ApplicationCrash);
            }

            var caption = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(renu.Properties.Resources.Error);
            MessageBox.Show(renu.Properties.Resources.UnexpectedError, caption, MessageBoxButton.OK, MessageBoxImage.Error);

            // Shutdown(-1) sets exit code -1, the same code the dispatcher handler uses.
            Shutdown(-1);
        }

        /// <summary>
        /// Runs only when the exit-time mutex check succeeds. A "2" in the flag file, written at
        /// startup, is restored to "0". When the file then holds "0", the tray service is told to
        /// stop and the method returns early. In every other case, including a missing file or a
        /// read error, the tray balloons are hidden and the download mode is set to full.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Startup may not have succeeded, and running clients have their own mutex
            // but only released m_expressMutex.
            if (m_expressMutex != null && m_expressMutex.WaitOne(TimeSpan.Zero, true))
            {
                m_expressMutex.ReleaseMutex();

                try
                {
                    try
                    {
                        GLog.Info("On exit, looking for config in {0}", CoreConstants.KeepRunningConfig);
                        if (File.Exists(CoreConstants.KeepRunningConfig))
                        {
                            GLog.Info("Found config");
                            // The value is kept in a local so that a "2" just rewritten to "0"
                            // takes the stop-service branch below without reading the file again.
                            string setting = File.ReadAllText(CoreConstants.KeepRunningConfig);
                            if (setting == "2")
                            {
                                File.WriteAllText(CoreConstants.KeepRunningConfig, "0");
                                setting = "0";
                                GLog.Info("reverted setting 2 back to 0.");
                            }

                            // The early return skips hiding the balloons and resetting the
                            // download mode, because the service and tray are being stopped
                            // anyway.
                            if (setting == "0")
                            {
                                var trayServiceStopMessage = new CoreTrayServiceStopMessage();

                                CoreService.Instance.BroadcastMessage(trayServiceStopMessage);
                                GLog.Info("Client exiting, initiated service and tray shutdown");
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        GLog.Warning("Unable to get keep running setting on exit.");
                        GLog.Warning(ex);
                    }

                    // Hide the tray balloons so that they are not pointing at a place that does not exist.
                    var hideBalloonMessage = new CoreTrayEnableBalloonMessage(true);
                    // Failures from either broadcast or from SetDownloadMode go to the outer catch
                    // and are only logged, so exit always completes.
                    CoreService.Instance.BroadcastMessage(hideBalloonMessage);

                    // Switch back to full tracking when the application closes
                    CoreService.Instance.SetDownloadMode(CoreDownloadMode.Full);
                }
                catch (Exception ex)
                {
                    GLog.Warning("Unable to close connection to service");
                    GLog.Warning(ex);
                }
            }
        }

        /// <summary>
        /// Sets SimpleIoc as the ServiceLocator provider, registers services and view models,
        /// builds the main window, binds its view model and replaces the splash with the window.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            var iocSimpleIoc = SimpleIoc.Default;

            // The factory returns the existing CoreService singleton, so resolving through the
            // container and using CoreService.Instance directly give the same object.
            iocSimpleIoc.Register<CoreService>(() => CoreService.Instance);
            iocSimpleIoc.Register<IAntManager>(() => null);

            // The ANT manager is registered as null, and the agent factory also receives a null
            // AntManager.
            iocSimpleIoc.Register<IDeviceAgentFactory>(() => new DotNetAgentFactory((AntManager)null, false));

            iocSimpleIoc.Register<IDeviceIO, DeviceIO>();

            iocSimpleIoc.Register<IOperationQueueRepository, OperationQueueRepository>();
            iocSimpleIoc.Register<IUpdateRepository, UpdateRepository>();

            // SimpleIoc runs this factory on first resolution, not at registration, so the
            // migrations, device load and syncs below happen when something first asks for
            // IDeviceRepository. If the core service is unavailable, an empty repository is
            // returned, so callers still get an instance.
            iocSimpleIoc.Register<IDeviceRepository>(() =>
            {
                try
                {
                    // Currently these migration steps are pretty presumptuous and based on the pattern of devices
                    // since they are device specific we can just make assumptions based on the device.  This is not
                    // great for future migrations that could take a different shape.
                    
                    DeviceInfoMigrator.MigrateLifetimeDevices();
                    DeviceInfoMigrator.MigrateExpressDevicesFromPreV2_3();
                    DeviceInfoMigrator.MigrateAntAgentExpressFitDevices();

                    var deviceDtos = CoreService.Instance.GetAllDevices(false);
                    // ToDictionary keys the devices by UnitID. Duplicate IDs would throw
                    // ArgumentException, which the CoreServiceUnavailableException catch below
                    // does not handle.
                    var deviceDictionary = deviceDtos.Select(x => new ClientDevice(x)).Cast<IClientDevice>().ToDictionary(x => x.UnitID);

                    var repository = new DeviceRepository(deviceDictionary.Values, CoreService.Instance, false);

                    // Syncs are started only when exactly one argument is passed; with no
                    // arguments, the repository is returned without starting any sync.
                    if (e.Args.Length == 1)
                    {
                        GLog.Info("Launched with command args");
                        e.Args.ForEach(x => GLog.Info("\t" + x));

                        var startupId = this.GetConnectUnitId(e.Args[0]);

                        // A known ID becomes the current device and syncs as user-initiated. An
                        // unknown positive ID is only logged. A zero or negative result from an
                        // unparsable argument syncs every device that has a mount point and a
                        // valid social profile, as not user-initiated.
                        if (startupId > 0)
                        {
                            if (repository.AllDevices.Any(x => x.UnitID == startupId))
                            {
                                GLog.Info("Launch called with unit id: {0}", startupId);
                                GLog.Info("Setting current device");
                                repository.SetCurrentDevice(startupId);
                                this.StartSyncForDevice(startupId, true);
                            }
                            else
                            {
                                GLog.Info("Unable to set current device from command line args");
                                GLog.Info("Unknown unit id: {0}", startupId);
                            }
                        }
                        else
                        {
                            // Skip devices without a mount point, e.g. after the computer has hibernated.
                            foreach (var device in repository.AllDevices.Where(x => x.MountPoint != null && x.SocialProfile.IsValid))
                            {
                                // Each sync runs through StartSyncForDevice, so a failure on one
                                // device is logged and the loop goes on to the next.
                                this.StartSyncForDevice(device.UnitID, false);
                            }
                        }
                    }

                    return repository;
                }
                catch (CoreServiceUnavailableException ex)
                {
                    GLog.Error("Unable to communicate with core service.");
                    GLog.Error(ex);
                    return new DeviceRepository(Enumerable.Empty<IClientDevice>(), CoreService.Instance, false);
                }
            });

            iocSimpleIoc.Register<AboutViewModel>();
            iocSimpleIoc.Register<AdvancedUpdateViewModel>();
            iocSimpleIoc.Register<BackupRestoreViewModel>();
            iocSimpleIoc.Register<DeviceInfoViewModel>();
            iocSimpleIoc.Register<DeviceListViewModel>();
            iocSimpleIoc.Register<FreeDeviceSpaceViewModel>();            
            iocSimpleIoc.Register<FreeViewModel>();
            iocSimpleIoc.Register<GlobalProgressMessageViewModel>();
            iocSimpleIoc.Register<MainWindowViewModel>();
            iocSimpleIoc.Register<MergeViewModel>();
            iocSimpleIoc.Register<NavigationViewModel>();
            iocSimpleIoc.Register<ViewModels.NewDevice.NewDeviceViewModel>();
            iocSimpleIoc.Register<ViewModels.NewDevice.ConnectNewDeviceViewModel>();
            iocSimpleIoc.Register<RegionSelectViewModel>();
            iocSimpleIoc.Register<ReinstallViewModel>();
            iocSimpleIoc.Register<ScheduleViewModel>();
            iocSimpleIoc.Register<SdCardInstallViewModel>();
            iocSimpleIoc.Register<SettingsViewModel>();
            iocSimpleIoc.Register<SplashViewModel>();
            iocSimpleIoc.Register<UpdatesViewModel>();
            iocSimpleIoc.Register<WelcomeViewModel>();
            iocSimpleIoc.Register<LanguageFilesViewModel>();
            iocSimpleIoc.Register<MapUpdatePodViewModel>();
            iocSimpleIoc.Register<SoftwareUpdatePodViewModel>();
            iocSimpleIoc.Register<AppsUpdatePodViewModel>();
            iocSimpleIoc.Register<PurchasableInfoPodViewModel>();
            iocSimpleIoc.Register<AviationInfoPodViewModel>();
            iocSimpleIoc.Register<SyncPodViewModel>();
            iocSimpleIoc.Register<ViewModels.Modals.NetworkBlockedViewModel>();
            iocSimpleIoc.Register<AppsPodViewModel>();
            iocSimpleIoc.Register<AppBoxViewModel>();
            iocSimpleIoc.Register<AppsViewModel>();
            iocSimpleIoc.Register<IEulaServiceAgent>(() => new EulaServiceAgent());

            // The modal and content-grid factories capture grids of this window instance, so they
            // can only be registered after it is constructed.
            MainWindow window = new MainWindow();
            // Moving some stuff out of CTOR to make CTOR run faster
            iocSimpleIoc.Register<IModalService>(() => new ModalService(window.ui_mainGrid));
            iocSimpleIoc.Register<ContentGridModal>(() => new ContentGridModal(window.ui_contentGrid));

            // Resolving the main view model here is the first container lookup of it, so SimpleIoc
            // builds it and its dependencies at this point.
            window.DataContext = ServiceLocator.Current.GetInstance<MainWindowViewModel>();

            // Kill the splash screen as fast as possible, but show enough of it to cover the window
            m_splashScreen.Close(TimeSpan.FromMilliseconds(300));

            // The splash fade started just before runs for 300 ms while the window appears
            // underneath.
            window.Show();
        }

        /// <summary>
        /// Starts a sync through the core service. Core, call-failure and service-unavailable
        /// exceptions are logged as warnings; any other exception type goes back to the caller.
        /// </summary>
        private void StartSyncForDevice(long unitId, bool userInitiated)
        {
            try
            {
                CoreService.Instance.StartSync(unitId, userInitiated, false);
            }
            catch (CoreException ex)
            {
                GLog.Warning("Unable to start sync for unit id: {0}", unitId);
                GLog.Warning(ex);
            }
            catch (CoreServiceCallFailedException ex)
            {
                GLog.Warning("Unable to start sync for unit id: {0}", unitId);
                GLog.Warning(ex);
            }
            catch (CoreServiceUnavailableException ex)
            {
                GLog.Warning("Unable to start sync for unit id: {0}", unitId);
                GLog.Warning(ex);
            }
        }

        /// <summary>
        /// Sends a launch analytic event stamped in UTC; any failure is logged as a warning and not
        /// rethrown, so startup is never blocked by reporting.
        /// </summary>
        private void LogLaunchEvent(CoreLaunchMethod launchMethod)
        {
            try
            {
                CoreEventReporter.LogAnalyticEvent(new CoreLaunchEvent
                {
                    Timestamp = DateTime.UtcNow,
                    LaunchMethod = launchMethod
                });
            }
            catch (Exception e)
            {
                GLog.Warning(e);
            }
        }

        /// <summary>
        /// Opens the per-user configuration to find out early whether it can be parsed. If it
        /// can't, the method finds the file named by the error and deletes it. Nothing is rethrown,
        /// so the constructor continues either way.
        /// </summary>
        private void VerifyUserSettings()
        {
            try
            {
                // This is really stupid for light to do, but we cannot proceed if user.config is corrupt,
                // and it is default configured to be deleted on upgrade, so we handle the corrupt case here. 
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ex)
            {
                GLog.Warning("User config file is corrupt. Resetting...");
                GLog.Warning(ex);

                // The outer exception's Filename can be empty, so the loop below walks nested
                // ConfigurationErrorsException instances until one names a file.
                string filename = ex.Filename;
                Exception current = ex;

                // The loop stops at the first non-empty filename or at the first inner exception
                // that is not a ConfigurationErrorsException, leaving filename empty in the latter
                // case.
                while (string.IsNullOrWhiteSpace(filename))
                {
                    ConfigurationErrorsException inner = current.InnerException as ConfigurationErrorsException;
                    
                    if (inner == null)
                    {
                        break;
                    }
                    
                    filename = inner.Filename;
                    current = inner;
                }

                // Without an existing file to delete there is nothing to reset, so the method
                // returns after logging an error.
                if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
                {
                    GLog.Error("Cannot find settings file to delete. Program will probably crash now.");
                    return;
                }

                try
                {
                    GLog.Info("Settings file is corrupt. Deleting.");
                    // Deleting the unreadable file lets the settings system start from defaults on
                    // its next read.
                    File.Delete(filename);
                }
                catch (Exception ex2)
                {
                    GLog.Error("Unable to delete corrupt settings file. Program will probably crash now.");
                    GLog.Error(ex2);
                }
            }            
        }

        /// <summary>
        /// Turns a command-line argument into a unit ID. It returns 0 when the argument is null or
        /// empty, or when it matches no accepted form.
        /// </summary>
        private long GetConnectUnitId(string arg)
        {
            long startupId = 0;

            // A plain integer is accepted directly: "123" gives 123, and "-5" gives -5, which
            // callers reject with their > 0 checks. A failed TryParse leaves startupId at 0 before
            // the regex is tried.
            if (!string.IsNullOrEmpty(arg) && !long.TryParse(arg, out startupId))
            {
                // Case 1, running from the htm file protocol - parse the arg expecting the following format
                // connectagent://launch/?deviceId=3990084056

                var regex = new Regex(@"^connectagent://launch/\?deviceId=([0-9]+)$");
                // On a non-match, Groups[1].Value is an empty string, so the TryParse below fails
                // and the result stays 0. For example, "abc" gives 0.
                var match = regex.Match(arg).Groups[1].Value;
                long.TryParse(match, out startupId);
            }
            return startupId;
        }
    }
}
