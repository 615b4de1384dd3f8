using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

using Dorleren.Cartography.MapUpdate.TrayApplication.Utility;

namespace Dorleren.Cartography.MapUpdate.TrayApplication
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        ///     The common application data path
        /// </summary>
        private static string CommonAppDataPath {
            // This is the machine-wide data folder, so the keep-running file applies to every
            // user.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorleren\\Express"); }
        }

        /// <summary>
        ///     Full path to the configuration file indicating whether the tray should keep running
        /// </summary>
        private static string KeepRunningConfig {
            get { return Path.Combine(CommonAppDataPath, "keeprunning.config"); }
        }

        /// <summary>
        ///     The exit reason used while logging the core exit event
        /// </summary>
        public static CoreExitReason ExitReason {
            // Shutdown code sets this before exiting. Otherwise the exit event reports NotSet.
            get { return s_exitReason; }
            set { s_exitReason = value; }
        }

        /// <summary>
        ///     Retrieves the FileVersionInfo.ProductVersion string and converts any
        ///     stars (*) to 0 (zero) later for logging purposes
        /// </summary>
        /// <returns>FileVersionInfo.ProductVersion</returns>
        private static string GetClientVersion()
        {
            // The version comes from the assembly that calls this method. The constructor is the
            // only caller, so it is the tray's own assembly.
            Assembly callingAssembly        = Assembly.GetCallingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(callingAssembly.Location);

            // Each star becomes a zero, so "1.2.*" is logged as "1.2.0".
            return fileVersionInfo.ProductVersion.Replace('*', '0');
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        public App()
        {
            // Ensure that only one instance can run at a time
            m_trayMutex = new System.Threading.Mutex(true, "DorlerenExpressTrayMutex", out bool wasCreated);
            // The flag is false when another process already holds the named mutex. That copy is
            // told to show itself, and this one stops.
            if(!wasCreated)
            {
                // If another instance is running, send a 'show me' message to it and then die here
                NativeMethods.PostMessage(
                    (IntPtr) NativeMethods.HWND_BROADCAST,
                    NativeMethods.WM_SHOWME,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    ref wasCreated);
                // Returning here skips the start time, the Exit handler and the launch event, so a
                // second copy reports neither launch nor exit.
                Current.Shutdown();
                return;
            }

            // Record the time the application started
            s_appStartTime = DateTime.UtcNow;

            // Initialize the logging
            GLog.Initialize(GetType().Namespace);

            // Configure the common paths
            GPath.ApplicationFolderName  = "Express";

            // Check whether this installation should proceed to restart
            try
            {
                if(File.Exists(KeepRunningConfig))
                {
                    GLog.Info("Express configuration file found: {0}", KeepRunningConfig);
                    string keepRunningValue = File.ReadAllText(KeepRunningConfig);
                    // Only the exact text "0" stops startup. A trailing newline, extra spaces or a
                    // missing file lets the tray run.
                    if(keepRunningValue == "0")
                    {
                        GLog.Info("Express configuration has disabled restarting the tray when Windows starts.");

                        // Exit if the config says so
                        Current.Shutdown();
                        // This return also comes before the handlers are attached, so a disabled
                        // start reports no launch or exit events.
                        return;
                    }
                }

                GLog.Info("Proceeding with tray startup.");
            }
            catch(Exception ex)
            {
                // A read failure is only logged. An unreadable file never stops the tray.
                GLog.Info("Exception reading configuration during tray startup {0}", ex);
            }

            CoreService coreService                                          = CoreService.Instance;
            coreService.ClientName                                           = "Express Tray";
            CoreEventReporter.ApplicationComponent                           = "Tray";
            CoreEventReporter.ApplicationVersion                             = GEnvironment.GetApplicationVersion();


            // Log the major system version numbers
            try
            {
                GLog.Info("Tray Version: {0}", GetClientVersion());
                GLog.Info("Operating System Version: {0}", GEnvironment.GetOSVersion());
            }
            catch (Exception ex)
            {
                GLog.Warning("Unable to log system information");
                GLog.Warning(ex);
            }

            // The handlers are attached only after both early returns, so only a copy that fully
            // started reports its exit.
            Exit += Application_Exit;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Log the core launched event
            LogLaunchEvent(CoreLaunchMethod.StartupTray);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The flag stops re-entry if reporting the crash throws again. It is never reset, so
            // only the first uncaught exception is logged.
            if (s_isHandlingUncaughtException)
            {
                return;
            }
            s_isHandlingUncaughtException = true;

            using (var scope = new GLogScope(GLogLevel.Error, null))
            {
                var message   = $"Uncaught exception. IsTerminating={e.IsTerminating}";
                var exception = (Exception) e.ExceptionObject;

                scope.Log(message);
                scope.Log(exception);
                CoreEventReporter.LogErrorEvent(exception.GetType().Name, exception);

                // A non-terminating exception gets only the error event. An exit event with the
                // crash reason is sent only when the process is ending.
                if (e.IsTerminating)
                {
                    var now = DateTime.UtcNow;
                    CoreEventReporter.LogAnalyticEvent(new CoreExitEvent
                    {
                        Duration = { TimeStarted = s_appStartTime, TimeEnded = now },
                        ExitReason = CoreExitReason.ApplicationCrash
                    });
                }
            }
        }
        /// <summary>
        ///     Invoked when the tray application is exiting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Release the mutex if we have it
            if(m_trayMutex != null && m_trayMutex.WaitOne(TimeSpan.Zero, true))
            {
                // The exit event is sent only when this thread can take the mutex at once, which
                // it can because it created and owns it.
                m_trayMutex.ReleaseMutex();

                {
                    var now = DateTime.UtcNow;

                    // Log the core exit event
                    CoreEventReporter.LogAnalyticEvent(new CoreExitEvent
                    {
                        Duration  = { TimeStarted  = s_appStartTime, TimeEnded = now },
                        ExitReason = s_exitReason
                    });
                }
            }
        }

        /// <summary>
        ///     Sends a CoreLaunchEvent event
        /// </summary>
        /// <param name="launchMethod"></param>
        private void LogLaunchEvent(CoreLaunchMethod launchMethod)
        {
            // A failure to report the launch is logged as a warning and does not stop startup.
            try
            {
                CoreEventReporter.LogAnalyticEvent(
                    new CoreLaunchEvent
                    {
                        Timestamp = DateTime.UtcNow,
                        LaunchMethod = launchMethod
                    });
            }
            catch(Exception ex)
            {
                GLog.Warning(ex);
            }
        }

        /// <summary>
        ///     Mutex to ensure there is only 1 instance of the tray running
        /// </summary>
        private System.Threading.Mutex m_trayMutex;

        /// <summary>
        ///     The time the tray started
        /// </summary>
        private static DateTime s_appStartTime;

        /// <summary>
        ///     Used while logging the core exit reason.
        ///
        ///     This value should be set by code that is shutting down the Tray
        /// </summary>
        private static CoreExitReason s_exitReason = CoreExitReason.Unspecified;

        private static bool s_isHandlingUncaughtException = false;
    }
}
