/*
 * On start, the program writes a fresh log in the temp folder and hooks an assembly resolver that
 * loads missing libraries from embedded resources. It then registers three related applications,
 * each with a process name and an MSI upgrade code. Next it copies each numbered device XML from a
 * per-user config folder into its own per-device folder. For each one it appends a "unitId,name"
 * line to a names file, using the friendly name from lmuconfig.xml, or the unit id when that name
 * is missing or unreadable. Finally, for every registered application it kills matching processes
 * and silently uninstalls each installed product that shares its upgrade code, logging failures
 * and moving on.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Deployment.WindowsInstaller;
using System.Reflection;

namespace LifetimeUninstaller
{
    class Program
    {
        /// <summary>
        /// Main fills this list before RemoveRelatedDorlerenApps runs, and that method walks it in
        /// insertion order.
        /// </summary>
        static List<RelatedApplication> m_relatedApplications = new List<RelatedApplication>();
        /// <summary>
        /// Source folder scanned for device XML files and read for lmuconfig.xml; if it is absent,
        /// no device files are handled but the uninstall step still runs.
        /// </summary>
        private static string m_lifetimeConfigDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            @"Dorleren\Lifetime Map Update");
        /// <summary>
        /// Main truncates this log; every later write appends to it without adding line breaks
        /// unless the text includes them.
        /// </summary>
        private static string m_logFile = Path.Combine(Path.GetTempPath(), "Dorleren_Express_4_Lifetime_Removal.log");

        static void Main(string[] args)
        {
            // WriteAllText replaces any log left by an earlier run, so the file holds only this
            // run.
            File.WriteAllText(m_logFile, "Entered Lifetime Removal\n");

            // Microsoft.Deployment.WindowsInstaller.dll will not be found on disk, 
            // so add an AssemblyResolve handler, which loads the 
            // managed library from the appropriate embedded resource.
            AppDomain.CurrentDomain.AssemblyResolve +=
                (sender, a) =>
                {
                    Assembly executing = Assembly.GetExecutingAssembly();
                    String assemblyName = new AssemblyName(a.Name).Name;
                    // Resources are looked up under the namespace of the first exported type, e.g.
                    // a request for "Microsoft.Deployment.WindowsInstaller, Version=..." becomes
                    // "LifetimeUninstaller.Resources.Microsoft.Deployment.WindowsInstaller.dll".
                    String nameSpace = executing.GetExportedTypes()[0].Namespace;
                    String resourceName = String.Format("{0}.Resources.{1}.dll", nameSpace, assemblyName);
                    using (Stream s = executing.GetManifestResourceStream(resourceName))
                    {
                        // Returning null tells the runtime this handler cannot supply the
                        // assembly, so the load fails as it would without the handler.
                        if (s == null) return null;
                        Byte[] data = new Byte[s.Length]; s.Read(data, 0, data.Length);
                        return Assembly.Load(data);
                    }
                };

            // Each entry pairs a process name to kill with an upgrade code used to enumerate
            // installed MSI products.
            RelatedApplication dorlerenExpress = new RelatedApplication
            {
                ProcessName = "DorlerenLifetime",
                UpgradeCode = "{84940cbd-c62c-4066-b9cc-96c813f5bcf5}"
            };

            RelatedApplication expressFit = new RelatedApplication
            {
                ProcessName = "ExpressFit",
                UpgradeCode = "{20CF8128-1B19-412A-9A46-FD317EA4221D}"
            };
            
            RelatedApplication agent = new RelatedApplication
            {
                ProcessName = "ANT Agent",
                UpgradeCode = "{85B9DEBB-C790-47AA-B629-C42B67162E84}"
            };

            m_relatedApplications.Add(dorlerenExpress);
            m_relatedApplications.Add(expressFit);
            m_relatedApplications.Add(agent);

            // Anything escaping the removal is logged with its stack trace, so the program still
            // exits normally.
            try
            {
                RemoveRelatedDorlerenApps();
            }
            catch (Exception ex)
            {
                File.AppendAllText(m_logFile, ex.Message);
                File.AppendAllText(m_logFile, ex.StackTrace);
            }
        }

        static void RemoveRelatedDorlerenApps()
        {
            string dorlerenDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Dorleren\Express\Lifetime Conversion");
            string uninstallFriendlyNamesFile = Path.Combine(dorlerenDataDir, "LifetimeNames.txt");
            List<string> lifetimeSettingsFiles = new List<string>();
            // The target folder is created only when the source folder exists, since otherwise no
            // device files are copied.
            if (Directory.Exists(m_lifetimeConfigDir))
            {
                // Make sure the temp lifetime uninstaller directory exists
                Directory.CreateDirectory(dorlerenDataDir);

                // get the files
                File.AppendAllText(m_logFile, "Retrieving lifetime device xmls");
                lifetimeSettingsFiles = Directory.GetFiles(m_lifetimeConfigDir, "*.xml", SearchOption.TopDirectoryOnly).ToList();
            }
            
            foreach (string xmlFile in lifetimeSettingsFiles)
            {
                File.AppendAllText(m_logFile, "Scanning through results");
                // The test runs on the full path; e.g. "...\12345.xml" matches and gives unit id
                // "12345".
                if (Regex.IsMatch(xmlFile, @".*[0-9]+.xml", RegexOptions.IgnoreCase))
                {
                    string unitId = Path.GetFileNameWithoutExtension(xmlFile);
                    // e.g. unit 12345 gives <data dir>\12345\Dorleren, the per-device layout
                    // described below.
                    string unitIdDir = Path.Combine(dorlerenDataDir, unitId, "Dorleren");

                    // Create the storage folder for each device and move the settings file there.
                    // This is NOT an unintentional mistake, the express lifetime importer app expects all
                    // the devices to be in a sub-folder for each device called "Dorleren"
                    Directory.CreateDirectory(unitIdDir);
                    // Overwrite is allowed so a rerun replaces copies left by an earlier run.
                    File.Copy(xmlFile, Path.Combine(unitIdDir, "DorlerenDevice.xml"), true);

                    // retrieve the stored friendly name
                    try
                    {
                        // lmuconfig.xml is reloaded for every device file. A missing Devices
                        // element, or a Device without UnitId, makes ElementAnyNS return null and
                        // throws, which sends this device to the fallback in the catch.
                        XElement maps4lTransactionProcessorSettings = XElement.Load(Path.Combine(m_lifetimeConfigDir, "lmuconfig.xml"));
                        XElement device = maps4lTransactionProcessorSettings.ElementAnyNS("Devices").ElementsAnyNS("Device")
                            .FirstOrDefault(x => x.ElementAnyNS("UnitId").Value.Equals(unitId));

                        if (device != null)
                        {
                            string friendlyName = device.ElementAnyNS("FriendlyName").Value;
                            if (!String.IsNullOrEmpty(friendlyName))
                            {
                                File.AppendAllText(m_logFile, "Saving device with friendly name: " + unitId + " - " + friendlyName);
                                // The names file is appended, never truncated, so each run adds
                                // its lines after any existing ones.
                                File.AppendAllText(uninstallFriendlyNamesFile, String.Format("{0},{1}\n", unitId, friendlyName));
                            }
                            else
                            {
                                File.AppendAllText(m_logFile, "Unable to save friendly name for device " + unitId);
                                // The fallback writes the unit id in both fields, e.g.
                                // "12345,12345".
                                File.AppendAllText(uninstallFriendlyNamesFile, String.Format("{0},{1}\n", unitId, unitId));
                            }
                        }
                        else
                        {
                            File.AppendAllText(m_logFile, "Unable to save friendly name for device " + unitId);
                            File.AppendAllText(uninstallFriendlyNamesFile, String.Format("{0},{1}\n", unitId, unitId));
                        }
                    }
                    catch(Exception)
                    {
                        File.AppendAllText(m_logFile, "Unable to save friendly name for device " + unitId);
                        File.AppendAllText(uninstallFriendlyNamesFile, String.Format("{0},{1}\n", unitId, unitId));
                    }
                }
            }

            // remove related applications (Dorleren Express, Express Fit, ANT Agent)
            File.AppendAllText(m_logFile, "Attempting to remove related Dorleren applications\n");
            foreach (RelatedApplication app in m_relatedApplications)
            {
                try
                {
                    File.AppendAllText(m_logFile, "Searching for process: " + app.ProcessName);
                    // An empty array results when no process with that name runs, so the kill loop
                    // is skipped.
                    Process[] runningProcesses = Process.GetProcessesByName(app.ProcessName);
                    foreach (Process proc in runningProcesses)
                    {
                        File.AppendAllText(m_logFile, "\nClosing application: " + proc.ProcessName);
                        proc.Kill();
                    }

                    // Silent UI keeps ConfigureProduct from showing installer dialogs.
                    Installer.SetInternalUI(InstallUIOptions.Silent);
                    // 39 characters fit a 38-character braced GUID plus the terminating null.
                    StringBuilder sbProductCode = new StringBuilder(39);
                    // The call returns 0 while a product exists at iIndex; any other code ends the
                    // loop, and iIndex advances after every call.
                    for (int iIndex = 0; 0 == MsiEnumRelatedProducts(app.UpgradeCode, 0, iIndex++, sbProductCode); )
                    {
                        File.AppendAllText(m_logFile, "\nRemoving product " + sbProductCode.ToString());
                        // REMOVE=ALL on the command line uninstalls all features. A throw here
                        // skips this application's remaining products, but the loop continues with
                        // the next application.
                        Installer.ConfigureProduct(productCode: sbProductCode.ToString(),
                            installLevel: 0, installState: InstallState.Default, commandLine: "REMOVE=ALL");
                    }
                }
                catch (Exception ex)
                {
                    File.AppendAllText(m_logFile, "\nUnable to remove related application: " + app.ProcessName);
                    File.AppendAllText(m_logFile, ex.Message);
                    File.AppendAllText(m_logFile, ex.StackTrace);
                }
            }

            File.AppendAllText(m_logFile, "\nCompleted lifetime removal process");
        }

        /// <summary>
        /// CharSet.Auto selects the Unicode entry point on current Windows, so StringBuilder
        /// receives the product code as UTF-16.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint MsiEnumRelatedProducts(
                string strUpgradeCode,
                int reserved,
                int iIndex,
                StringBuilder sbProductCode);
        /// <summary>
        /// Plain holder used only by Main and RemoveRelatedDorlerenApps.
        /// </summary>
        private class RelatedApplication
        {
            public string ProcessName { get; set; }
            public string UpgradeCode { get; set; }
        }
    }
}
