/*
 * Registers the program as an automatically starting Windows service running under the
 * LocalService account. The `RunInstaller` attribute lets install tools find this class. After the
 * install commits, the class runs sc.exe twice: once to set the failure recovery action and once
 * to start the service.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private string m_serviceName;
        private ServiceProcessInstaller m_serviceProcessInstaller;
        private ServiceInstaller m_coreServiceInstaller;

        public ProjectInstaller()
        {
            // The same name is used for the service name, the display name and both sc commands.
            // It is the name `ServiceMain` also assigns to itself.
            m_serviceName = CoreConstants.WindowsServiceName;

            m_serviceProcessInstaller = new ServiceProcessInstaller
            {
                Account = ServiceAccount.LocalService,
                Password = null,
                Username = null
            };

            m_coreServiceInstaller = new ServiceInstaller
            {
                ServiceName = m_serviceName,
                DisplayName = m_serviceName,
                Description = CoreConstants.WindowsServiceDescription,
                StartType = ServiceStartMode.Automatic
            };
            // Committed is raised only after the install succeeds, so the service already exists
            // when sc configures and starts it.
            m_coreServiceInstaller.Committed += m_coreServiceInstaller_Committed;

            Installers.AddRange(new Installer[] { m_serviceProcessInstaller, m_coreServiceInstaller });
        }

        private void m_coreServiceInstaller_Committed(object sender, InstallEventArgs e)
        {
            // Sets the failure count to reset after 0 seconds and to restart the service 300000 ms
            // (five minutes) after a failure.
            RunServiceControllerProcess("failure \"" + m_serviceName + "\" reset= 0 actions= restart/300000");
            RunServiceControllerProcess("start \"" + m_serviceName + "\"");
        }

        /// <summary>
        /// Runs sc with a hidden window and waits for it to exit. A nonzero exit code throws
        /// `InvalidOperationException` from the Committed handler, which names the command and
        /// code.
        /// </summary>
        private void RunServiceControllerProcess(string arguments)
        {
            int exitCode;
            using (var process = new Process())
            {
                process.StartInfo.FileName = "sc";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.Arguments = arguments;
                process.Start();
                process.WaitForExit();
                exitCode = process.ExitCode;
                process.Close();
            }
            // The exit code is read before the process object is disposed, then checked
            // afterwards.
            if (exitCode != 0)
            {
                throw new InvalidOperationException(string.Format("The command \"sc.exe {0}\" returned error code {1}", arguments, exitCode));
            }
        }
    }
}
