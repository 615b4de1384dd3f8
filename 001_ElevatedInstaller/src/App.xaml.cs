/*
 * Runs an application that waits for install requests from CoreService and carries out a computer
 * install of a map bundle. It points the bundle at its install path in the registry, makes sure
 * the MapSource and WebUpdater registry keys and folders exist, and links the default install
 * folder to a custom one with a shortcut. It then runs the MSI and touches the TDB file. Progress
 * and the collected installer messages go back out as broadcast messages. An abort message or an
 * unhandled exception removes the message subscription and queues a shutdown on the dispatcher.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Messages;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Win32;
using System;
using System.Collections.Generic;
using System.IO;

namespace ElevatedInstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        #region Static Fields

        /// <summary>
        /// Set once and never cleared, so only the first unhandled exception is logged and queues a
        /// shutdown; later ones return at once.
        /// </summary>
        private static bool s_isHandlingUncaughtException;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public App()
        {
            GLog.Initialize(GetType().Namespace);
            GPath.ApplicationFolderName = "Express";

            CoreService.Instance.ClientName = "Elevated Installer";

            // Any exception not caught elsewhere ends up here, is logged as fatal and leads to a
            // queued shutdown.
            AppDomain.CurrentDomain.UnhandledException +=
                CurrentDomain_UnhandledException;

            // Incoming messages drive all install work; Shutdown removes this subscription, so no
            // new install starts once shutdown is queued.
            CoreService.Instance.MessageReceived += CoreService_MessageReceived;

            // Set here so installer_InstallMessage always has a list; PerformComputerInstall
            // replaces it at the start of each run.
            m_messages = new List<String>();

            //try and talk right away
            String[] commandLineArgs = Environment.GetCommandLineArgs();
            // Element 0 of GetCommandLineArgs is the executable, so a length of 2 means exactly
            // one argument, e.g. ["ElevatedInstaller.exe", "dorleren"].
            if ((commandLineArgs != null) && (commandLineArgs.Length == 2))
            {
                String commandLinePath = commandLineArgs[1];
                // String.Equals is an ordinal, case-sensitive comparison, so "Dorleren" would not
                // announce availability.
                if (commandLinePath != null && commandLinePath.Equals("dorleren"))
                {
                    SendAvailableMessage();
                }
            }
        }

        /// <summary>
        /// Shuts the application down.
        /// </summary>
        private void Shutdown()
        {
            using (GLogScope logScope = new GLogScope(GLogLevel.Info))
            {
                logScope.Log("Queueing shutdown.");
                // Unsubscribing before the shutdown runs means messages that arrive in the
                // meantime are ignored.
                CoreService.Instance.MessageReceived -= CoreService_MessageReceived;

                // BeginInvoke posts the shutdown to the dispatcher thread and returns without
                // waiting, so this can be called from the unhandled-exception handler or a message
                // callback on another thread.
                Dispatcher.BeginInvoke((Action)(() =>
                    {
                        GLog.Info("Shutting down.");
                        App.Current.Shutdown();
                    }));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles the CurrentDomain UnhandledException event.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (s_isHandlingUncaughtException)
            {
                return;
            }

            s_isHandlingUncaughtException = true;

            using (GLogScope scope = new GLogScope(GLogLevel.Fatal))
            {
                scope.Log("Uncaught exception. IsTerminating={0}", e.IsTerminating);
                scope.Log((Exception)e.ExceptionObject);

                // Current is null or not an App when there is no such application object; then
                // nothing is shut down here.
                App app = Current as App;
                if (app != null)
                {
                    app.Shutdown();
                }
            }
        }

        /// <summary>
        /// Received a message. As this is running inline so nobody else can do work, don't hog the thread.
        /// </summary>
        private void CoreService_MessageReceived(CoreMessage message)
        {
            GLog.Info("Message Received: {0}", message.Type);
            // Message types other than these two are logged and otherwise ignored.
            switch (message.Type)
            {
                case CoreMessageType.ComputerInstallStart:
                    // The cast relies on the message type matching the concrete class; a mismatch
                    // throws InvalidCastException.
                    CoreComputerInstallStartMessage msg = (CoreComputerInstallStartMessage)message;
                    // The install runs synchronously on the thread that raised the event.
                    PerformComputerInstall(msg.InstallDetails);
                    break;
                case CoreMessageType.ComputerInstallAbort:
                    Shutdown();
                    break;
            }
        }

        /// <summary>
        /// Performs the computer install.
        /// </summary>
        private void PerformComputerInstall(CoreComputerInstallDto installDetails)
        {
            using (GLogScope logScope = new GLogScope(GLogLevel.Info))
            {
                logScope.Log("Starting computer install.");

                // A fresh list per run keeps the completion message to this install's messages
                // only.
                m_messages = new List<String>();

                String msi = installDetails.MsiPath;
                String tdb = installDetails.TdbPath;
                String bundleName = installDetails.BundleName;
                String path = installDetails.InstallPath;
                String restorePath = installDetails.RestorePath;
                String language = installDetails.Language;

                try
                {
                    //Make sure we know where to install to.
                    logScope.Log("Setting install path for bundle {0} to {1}", bundleName, path);
                    // The path is set before the MSI runs; the finally block puts back restorePath
                    // if one was given, otherwise the new path stays.
                    CoreRegistry.SetBundleInstallPath(bundleName, path);

                    //Ensure the registry keys and folders exist.
                    logScope.Log("Ensuring MapSource key and directory exist.");
                    // An existing InstallDir value is kept; only when it is missing or empty is a
                    // default under Program Files written back, so later runs reuse it.
                    Microsoft.Win32.RegistryKey mapsourceKey = GRegistry.CreateKeyLM("SOFTWARE\\Dorleren\\MapSource\\Products");
                    String mapSourcePath = (String)mapsourceKey.GetValue("InstallDir");
                    if (String.IsNullOrEmpty(mapSourcePath))
                    {
                        mapSourcePath = GPath.SafeCombine(GPath.ProgramFilesPath, "Dorleren");
                        mapsourceKey.SetValue("InstallDir", mapSourcePath);
                    }
                    Directory.CreateDirectory(mapSourcePath);

                    logScope.Log("Ensuring WebUpdater key and directory exist.");
                    Microsoft.Win32.RegistryKey webupdaterKey = GRegistry.CreateKeyLM("SOFTWARE\\Dorleren\\WebUpdater");
                    String webUpdaterPath = (String)webupdaterKey.GetValue("InstallDir");
                    if (String.IsNullOrEmpty(webUpdaterPath))
                    {
                        webUpdaterPath = Path.Combine(GPath.ProgramFilesPath, "Dorleren\\WebUpdater");
                        webupdaterKey.SetValue("InstallDir", webUpdaterPath);
                    }
                    Directory.CreateDirectory(webUpdaterPath);

                    String defaultPath = CoreConstants.DefaultComputerInstallPath;
                    Directory.CreateDirectory(defaultPath);

                    // The comparison is exact, so a path that differs only in case or by a
                    // trailing backslash counts as custom and gets a shortcut.
                    if (!CoreConstants.DefaultComputerInstallPath.Equals(path))
                    {
                        logScope.Log("Creating shortcut to custom install path.");

                        Directory.CreateDirectory(path);

                        IWshRuntimeLibrary.IWshShell_Class shell = new IWshRuntimeLibrary.IWshShell_Class();
                        String shortcutName = String.Format("{0}.lnk", bundleName);
                        String shortcutPath = Path.Combine(defaultPath, shortcutName);
                        // The shortcut, named after the bundle, goes in the default folder and
                        // targets the bundle folder under the custom path, e.g. bundle "Europe"
                        // with path "D:\Maps" gives "<default>\Europe.lnk" pointing at
                        // "D:\Maps\Europe".
                        IWshRuntimeLibrary.WshShortcut shortcut = (IWshRuntimeLibrary.WshShortcut)shell.CreateShortcut(shortcutPath);
                        shortcut.TargetPath = Path.Combine(path, bundleName);
                        shortcut.Description = "Dorleren Maps";
                        shortcut.Save();
                    }

                    logScope.Log("Running MSI.");

                    MsiInstaller installer = new MsiInstaller();
                    installer.MsiPath = msi;
                    installer.TargetDirectory = path;
                    installer.Language = language;
                    installer.InstallProgress += installer_InstallProgress;
                    installer.InstallMessage += installer_InstallMessage;
                    // Install blocks; the progress and message handlers fire during this call.
                    installer.Install();
                    installer.InstallMessage -= installer_InstallMessage;
                    installer.InstallProgress -= installer_InstallProgress;

                    logScope.Log("MSI Finished.");

                    String mapPath = String.Empty;
                    if (!String.IsNullOrEmpty(tdb))
                    {
                        // Everything up to and including the first "IMG\" is dropped, e.g.
                        // "C:\Data\IMG\Europe\map.tdb" becomes "Europe\map.tdb", joined under the
                        // install path. Without "IMG\" the whole trimmed string is used, and
                        // Path.Combine returns it unchanged if it is rooted.
                        int imgIndex = tdb.IndexOf("IMG\\");
                        mapPath = Path.Combine(path, tdb.Substring(imgIndex < 0 ? 0 : imgIndex + "IMG\\".Length).Trim());
                    }
                    if (!String.IsNullOrEmpty(mapPath))
                    {
                        logScope.Log("Updating TDB file write time.");
                        // Setting attributes to Normal clears read-only and the other flags before
                        // the write time is changed; a missing file throws and the install is
                        // reported as failed.
                        File.SetAttributes(mapPath, FileAttributes.Normal);
                        File.SetLastWriteTime(mapPath, DateTime.Now);
                    }

                    logScope.Log("Computer install complete.");
                    // Progress is forced to 100 whatever the installer last reported.
                    SendProgressMessage(100);
                    SendCompleteMessage(true, m_messages);
                }
                catch (Exception e)
                {
                    // Any failure is reported as an unsuccessful completion, with the messages
                    // collected so far; the exception is not rethrown.
                    GLog.Error("Computer Install Failed!");
                    GLog.Error(e);
                    SendCompleteMessage(false, m_messages);
                }
                finally
                {
                    // Runs on success and on failure, so the bundle path is restored even when the
                    // MSI throws.
                    if (!String.IsNullOrEmpty(restorePath))
                    {
                        logScope.Log("Restoring bundle install path to {0}", restorePath);
                        CoreRegistry.SetBundleInstallPath(bundleName, restorePath);
                    }
                }
            }
        }

        /// <summary>
        /// Installer Install Progress event handler.
        /// </summary>
        private void installer_InstallProgress(Int32 progress)
        {
            GLog.Info("Install Progress: {0}", progress);
            // Each installer progress value is passed straight on as a broadcast.
            SendProgressMessage(progress);
        }

        /// <summary>
        /// Installer Install Message event handler.
        /// </summary>
        private void installer_InstallMessage(String message)
        {
            GLog.Info("Install Message: {0}", message);
            // Collected for the completion message, which carries the list itself.
            m_messages.Add(message);
        }

        /// <summary>
        /// Sends the available message.
        /// </summary>
        private void SendAvailableMessage()
        {
            // Broadcast failures are logged as warnings and swallowed, so startup goes on without
            // a listener; only CoreException is caught, other exceptions propagate.
            CoreMessage message = new CoreMessage(CoreMessageType.ComputerInstallAvailable);
            try
            {
                CoreService.Instance.BroadcastMessage(message);
            }
            catch (CoreException e)
            {
                GLog.Warning("Unable to broadcast available message.");
                GLog.Warning(e);
            }
        }

        /// <summary>
        /// Sends the progress message.
        /// </summary>
        private void SendProgressMessage(Int32 progress)
        {
            CoreComputerInstallProgressMessage message = new CoreComputerInstallProgressMessage(progress);
            try
            {
                // A failed progress broadcast is logged and the install carries on.
                CoreService.Instance.BroadcastMessage(message);
            }
            catch (CoreException e)
            {
                GLog.Warning("Unable to broadcast available message.");
                GLog.Warning(e);
            }
        }

        /// <summary>
        /// Sends the complete message.
        /// </summary>
        private void SendCompleteMessage(Boolean success, List<String> messages)
        {
            CoreComputerInstallCompleteMessage message = new CoreComputerInstallCompleteMessage(success, messages);
            try
            {
                // A failed completion broadcast is only logged; the install result itself is not
                // affected.
                CoreService.Instance.BroadcastMessage(message);
            }
            catch (CoreException e)
            {
                GLog.Warning("Unable to broadcast available message.");
                GLog.Warning(e);
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Shared by the message handler and the completion message; replaced at the start of each
        /// install.
        /// </summary>
        private List<String> m_messages;

        #endregion
    }
}
