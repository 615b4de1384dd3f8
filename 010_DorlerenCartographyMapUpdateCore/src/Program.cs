/*
 * Runs the program as a Windows service around a single `Program` instance. The static constructor
 * creates that instance and hooks the unhandled-exception handler before `Main` runs. `Main` sets
 * up event reporting and logging, then either exits early on a keep-running setting of "0" or
 * calls `Run`. `Run` loads persisted settings and module state, logs a launch event and queues
 * network housekeeping on the thread pool. It then blocks in `ServiceBase.Run` with a
 * `ServiceMain` that owns the device notifier. `Save` and `Load` share one settings file holding
 * "Program" and "GLog" sections, after which each manager saves or loads its own state.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.Download;
using Dorleren.Cartography.MapUpdate.CoreService.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.Sync;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.Device.Detection;
using Dorleren.Cartography.MapUpdate.Device.Detection.DotNet;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Globalization;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreService
{
    /// <exclude />
    public class Program : IGSerializable, IGLoggable
    {
        /// <exclude />
        public static Program Instance
        {
            // Returns the instance built in the static constructor, so it already exists when
            // `Main` first uses it.
            get { return s_instance; }
        }

        /// <exclude />
        public static string PersistFilePath
        {
            // Recomputed on each access; the "Program" and "GLog" sections are written to and read
            // from this same file.
            get { return GPath.MakeAppDataPath("core_service_settings.xml"); }
        }

        /// <summary>Gets / sets the installation guid.</summary>
        public string InstallationGuid { get; set; }

        /// <summary>Gets / sets the client language.</summary>
        public string ClientLanguage
        {
            get
            {
                // A null or empty stored value falls back to the current culture name. For
                // example, the constructor stores "", so the getter returns the culture's name,
                // such as "en-US", until another value is set or loaded.
                return string.IsNullOrEmpty(m_clientLanguage) ?
                    GCulture.GetCurrentCulture().Name :
                    m_clientLanguage;
            }
            set { m_clientLanguage = value; }
        }

        #region Section: static methods and variables

        /// <summary>
        /// Assigned once in the static constructor and never replaced.
        /// </summary>
        static readonly Program s_instance;

        /// <exclude />
        static Program()
        {
            // Running the private constructor here subscribes the unhandled-exception handler
            // before any code in `Main` executes.
            s_instance = new Program();
        }

        /// <exclude />
        static void Main()
        {
            // Pass the application version to the event reporter.
            CoreEventReporter.ApplicationComponent = "CoreService";
            // These reporter settings are assigned before anything in the process can log an
            // event.
            CoreEventReporter.ApplicationVersion = GEnvironment.GetApplicationVersion();
            CoreEventReporter.ShouldNotifyService = false;

            // Set before logging is initialized and before any settings file is read.
            GPath.ApplicationFolderName = "Core Update Service";

            // Initialize .NET exception handling
            GLog.Initialize(Instance.GetType().Namespace);

            GLog.Info("CoreService.Program.Main()");
            using (var scope = new GLogScope())
            {
                GLog.Info("CoreService.Program.Main() looking for configuration file {0}", CoreConstants.KeepRunningConfig);
                // A missing file lets the service run. Only file text exactly equal to "0" stops
                // it; the text is not trimmed, so "0" followed by a newline still runs the
                // service.
                if (File.Exists(CoreConstants.KeepRunningConfig))
                {
                    var text = File.ReadAllText(CoreConstants.KeepRunningConfig);
                    GLog.Info("Configuration value {0}", text);
                    if (text == "0")
                    {
                        scope.Log("Express configuration has disabled restarting the service when Windows starts.");
                        return;
                    }
                }
                // Does not return until the service dispatcher in `Run` returns.
                Instance.Run();
            }
        }

        #endregion

        /// <exclude />
        private Program()
        {
            // Empty start values: `Load` generates a guid when none is read from the file, and an
            // empty language makes `ClientLanguage` fall back to the culture.
            InstallationGuid = string.Empty;
            ClientLanguage = string.Empty;

            // Registered once, because the singleton is the only instance constructed.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <exclude />
        public void Run()
        {
            using (var scope = new GLogScope())
            {
                // Settings and module state are loaded before the launch event is logged and
                // before the service is handed to the dispatcher.
                Load();
                LogLaunchEvent(CoreLaunchMethod.Startup);

                // Just queue this thread to clean things up.
                ThreadPool.QueueUserWorkItem(
                    state =>
                        {
                            // Runs concurrently with service startup. The empty outer catch keeps
                            // any failure inside this thread-pool item, where an unhandled
                            // exception would otherwise end the process.
                            using (new GLogScope("Program.Run.BackgroundThread"))
                            {
                                try
                                {
                                    // Done first in this work item, ahead of the report
                                    // transmissions and bandwidth measurement that follow.
                                    GInternet.DetectDefaultProxy();
                                    
                                    // Report failures are caught separately so the bandwidth check
                                    // below still runs.
                                    try
                                    {
                                        CoreEventReportTransmitter.Instance.TransmitQueuedErrorEventReports();
                                        CoreEventReportTransmitter.Instance.TransmitQueuedHandledExceptionEventReports();
                                    }
                                    catch (Exception exception)
                                    {
                                        GLog.Warning(@"Failed to transmit queued event reports.");
                                        GLog.Warning(exception);
                                    }
                                    
                                    // A value of zero triggers a fresh measurement; any nonzero
                                    // value is kept as is.
                                    if (CoreDownloadManager.Instance.LastKnownBandwidth == 0)
                                    {
                                        CoreDownloadManager.Instance.CalculateBandwidth();
                                    }

                                    // Logs through the scope captured from `Run`, from the
                                    // background thread.
                                    scope.Log(CoreDownloadManager.Instance.LastKnownBandwidth, @"LastKnownBandwidth");
                                }
                                catch
                                {
                                }
                            }
                        });

                // The notifier is started later, once `ServiceMain` has a service handle.
                var deviceNotifier = new DeviceNotifier_Release();
                ServiceMain serviceMain = new ServiceMain(deviceNotifier);
                // Blocks until the service stops; the logging scope ends only after that.
                ServiceBase.Run(serviceMain);
            }
        }

        #region Implementation: GSerializable

        public XElement Serialize(string elementName)
        {
            // Writes the raw `m_clientLanguage`, not the property, so an empty language stays
            // empty and the culture fallback is re-evaluated on each read. `ApplicationVersion` is
            // written but not read back by `Deserialize`.
            return new XElement(elementName)
                       .AddElement("InstallationGuid", InstallationGuid)
                       .AddElement("ClientLanguage", m_clientLanguage)
                       .AddElement("ApplicationVersion", GEnvironment.GetApplicationVersion());
        }

        /// <summary>
        /// Deserialize the service from XML
        /// </summary>
        /// <param name="xml"></param>
        public void Deserialize(XElement xml)
        {
            // Reads only the guid and language; other elements in the section are ignored.
            InstallationGuid = xml.ParseElementAnyNS<string>("InstallationGuid");
            m_clientLanguage = xml.ParseElementAnyNS<string>("ClientLanguage");
        }

        /// <summary>
        /// Write this instance to a writer
        /// </summary>
        /// <param name="writer"></param>
        public void Log(GLogWriter writer)
        {
            // Uses the `ClientLanguage` property, so the log shows the culture fallback when no
            // language is stored.
            writer.Log(InstallationGuid, "InstallationGuid");
            writer.Log(ClientLanguage, "ClientLanguage");
            writer.Log(GEnvironment.GetApplicationVersion(), "ApplicationVersion");
        }
        #endregion

        internal void Save()
        {
            using (new GLogScope())
            {
                // Both sections go to the same file before the managers save in the same order
                // that `Load` uses.
                this.SerializeToFile("Program", PersistFilePath);
                GLog.Writer.SerializeToFile("GLog", PersistFilePath);

                CoreDeviceManager.Instance.Save();
                CoreUpdateManager.Instance.Save();
                CoreDownloadManager.Instance.Save();
                CoreAnalyticRecorder.Instance.Save();
            }
        }

        internal void Load()
        {
            using (var scope = new GLogScope())
            {
                // load Program
                this.DeserializeFromFile("Program", PersistFilePath);
                // When no guid is loaded, a new one is generated and written straight back to the
                // "Program" section, so later loads reuse it.
                if (string.IsNullOrEmpty(InstallationGuid) == true)
                {
                    scope.Log(@"Generating new installation guid and saving.");
                    InstallationGuid = Guid.NewGuid().ToString();
                    this.SerializeToFile("Program", PersistFilePath);
                }
                scope.Log(this, @"Program");

                // load log-writer
                GLog.Writer.DeserializeFromFile("GLog", PersistFilePath);
                scope.Log(GLog.Writer, @"GLog");
                
                // init legacy IO metadata
                DorlerenMode.DorlerenModeUtil.ConfigureLegacyIoMetaData(
                    GEnvironment.GetApplicationName(),
                    GEnvironment.GetApplicationVersion());

                // init DeviceIO module
                AntManager antManager = new AntManager();
                // One `AntManager` instance is shared by the agent factory, the device IO module,
                // the reader factory and the device manager.
                CoreDeviceIO.Instance = new DeviceIO(
                    new DotNetAgentFactory(antManager, false),
                    antManager);

                // init DeviceManager module                
                var deviceReaderFactory = new DotNetDeviceReaderFactory(
                    CoreDeviceIO.Instance,
                    antManager);
                // The reader factory was built from `CoreDeviceIO.Instance`, so device IO has to
                // be assigned before this step.
                DeviceManager.Instance =
                    new DotNetDeviceManager(
                    deviceReaderFactory,
                        antManager);

                // load state for application modules
                CoreDeviceManager.Instance.Load();
                // Module state is loaded only after the device IO and device manager singletons
                // are in place.
                CoreUpdateManager.Instance.Load();
                CoreDownloadManager.Instance.Load();
                CoreAnalyticRecorder.Instance.Load();


                // The sync manager is built before devices attach: an attach starts a sync while
                // holding the device state lock, which building the sync manager needs too.
                CoreSyncManager.Instance.Initialize();

                // emulate a device connection event for all already connected devices
                CoreDeviceManager.Instance.InitializeDeviceLibrary();
            }
        }

        /// <exclude />
        private void LogLaunchEvent(CoreLaunchMethod launchMethod)
        {
            try
            {
                // Failures are logged as warnings and not rethrown, so startup continues without
                // the launch event.
                CoreEventReporter.LogAnalyticEvent(new CoreLaunchEvent
                                                       {
                                                           Timestamp = DateTime.UtcNow,
                                                           LaunchMethod = launchMethod
                                                       });
            }
            catch (Exception exception)
            {
                GLog.Warning(exception);
            }
        }

        /// <summary>
        /// Set on the first unhandled exception and never reset, so only that first exception is
        /// reported during the process's lifetime.
        /// </summary>
        private bool m_isHandlingUncaughtException;
        private string m_clientLanguage;

        /// <exclude />
        private void CurrentDomain_UnhandledException(
            object sender,
            UnhandledExceptionEventArgs e)
        {
            // Also stops re-entry if reporting itself raises another unhandled exception.
            if (m_isHandlingUncaughtException) return;
            m_isHandlingUncaughtException = true;

            using (var scope = new GLogScope(GLogLevel.Error))
            {
                var message = string.Format("Uncaught exception. IsTerminating={0}", e.IsTerminating);
                scope.Log(message);

                var exception = (Exception)e.ExceptionObject;
                scope.Log(exception);

                // Try to save state in case the app is killed after reporting.
                try
                {
                    // Only the analytics recorder is saved here, and any failure is swallowed so
                    // the error reporting below still runs.
                    CoreAnalyticRecorder.Instance.Save();
                }
                catch { }

                // The error is queued and then both queues are transmitted before the handler
                // returns. When `IsTerminating` is true, the process ends after that.
                CoreEventReporter.LogErrorEvent(exception.GetType().Name, exception);
                CoreEventReportTransmitter.Instance.TransmitQueuedErrorEventReports();
                CoreEventReportTransmitter.Instance.TransmitQueuedHandledExceptionEventReports();
            }
        }
    }
}
