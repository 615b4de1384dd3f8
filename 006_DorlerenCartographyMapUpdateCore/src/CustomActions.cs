/*
 * Windows Installer custom actions for the core update service, each taking the installer Session
 * and logging every step to it. One action reads the service's security descriptor through a
 * generated batch file running sc sdshow and, if an access entry for Authenticated Users is
 * missing, writes it back with sc sdset. Several cleanup actions delete known data folders and an
 * overrides file, sharing DeleteDirectories and DeleteAllFiles, which clear read-only flags before
 * recursive deletes. The remaining pair registers or removes one daily scheduled task that runs
 * the updater; setup calls removal first.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using FileAttributes = System.IO.FileAttributes;
using Microsoft.Win32.TaskScheduler;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.CoreService.InstallerCustomActions
{
    public class CustomActions
    {
        [CustomAction]
        public static ActionResult ChangeCoreServicePermissionsAction(Session session)
        {
            session.Log("ChangeCoreServicePermissionsAction - Start");

            string serviceName = CoreConstants.WindowsServiceName;
            string showBatch = "scshow.bat";
            string setBatch = "scset.bat";

            // The batch files are written relative to the current directory, and the processes
            // below start them by bare name with UseShellExecute off, so both depend on the same
            // working directory.
            using (StreamWriter outputFile = File.CreateText(string.Format("./{0}", showBatch)))
            {
                outputFile.WriteLine("@echo off");
                outputFile.WriteLine("sc sdshow \"{0}\"", serviceName);
            }

            session.Log("ChangeCoreServicePermissionsAction - Running sc sdshow");

            var process = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    CreateNoWindow = true,
                    FileName = showBatch,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                }
            };

            process.Start();
            // Standard output is read to the end before WaitForExit so the child can't block on a
            // full output pipe while this thread waits for it to exit.
            string serviceSDDL = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit();

            session.Log("ChangeCoreServicePermissionsAction - Service default permissions: {0}", serviceSDDL);

            // Authenticated users permissions:
            // CC - query the service configuration
            // LC - query the status of the service
            // SW - enumerate the dependent services
            // LO - interrogate the service
            // CR - send user-defined control codes
            // RC - read the security descriptor
            // RP - start the service
            // WP - stop the service
            // SD - security descriptor string format
            // ref: http://msdn.microsoft.com/en-us/library/windows/desktop/aa379567(v=vs.85).aspx
            if (!serviceSDDL.Contains("(A;;CCLCSWLOCRRCRPWP;;;AU)"))
            {
                using (StreamWriter sdsetfile = File.CreateText(string.Format("./{0}", setBatch)))
                {
                    sdsetfile.WriteLine("@echo off");

                    string newSDDL;
                    // Inserting before "S:(" keeps the new entry in the DACL, ahead of the SACL.
                    // For example, "D:(A;;CC;;;SY)S:(AU;FA;RP;;;WD)" becomes
                    // "D:(A;;CC;;;SY)(A;;CCLCSWLOCRRCRPWP;;;AU)S:(AU;FA;RP;;;WD)".
                    if (serviceSDDL.Contains("S:("))
                    {
                        // The System Access Control List (SACL) section of the security descriptor has at least one access control entry (ACE). All ACEs must be in parentheses.
                        newSDDL = serviceSDDL.Replace("S:(", string.Format("{0}S:(", "(A;;CCLCSWLOCRRCRPWP;;;AU)"));
                    }
                    else
                    {
                        // In case there isn’t a SACL, calling sc sdshow doesn’t show the S part.
                        newSDDL = string.Format("{0}{1}", serviceSDDL, "(A;;CCLCSWLOCRRCRPWP;;;AU)");
                    }

                    // The SDDL is left unquoted on the sc command line, so it goes through cmd as
                    // a single argument only while it holds no spaces.
                    sdsetfile.WriteLine("sc sdset \"{0}\" {1}", serviceName, newSDDL);
                    session.Log("ChangeCoreServicePermissionsAction - New SDDL: {0}", newSDDL);
                }

                session.Log("ChangeCoreServicePermissionsAction - Running sc sdset");
                process = new System.Diagnostics.Process
                {
                    StartInfo =
                    {
                        CreateNoWindow = true,
                        FileName = setBatch,
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    }
                };
                
                process.Start();
                string cmdOutput = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                session.Log("ChangeCoreServicePermissionsAction - Result sc sdset");
                session.Log(cmdOutput);

                // Only the set batch is removed here. The show batch stays on disk because it is
                // run once more below to log the result.
                File.Delete(setBatch);
            }

            session.Log("ChangeCoreServicePermissionsAction - Running sc sdshow again");

            // This run only logs the descriptor after the change. Its output doesn't affect the
            // result.
            process = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    CreateNoWindow = true,
                    FileName = showBatch,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                }
            };

            process.Start();
            serviceSDDL = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit();

            session.Log("ChangeCoreServicePermissionsAction - Service new permissions: {0}", serviceSDDL);
            
            // The show batch is deleted only on this path, after its last use.
            File.Delete(showBatch);
            
            session.Log("ChangeCoreServicePermissionsAction - End");
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult DeleteOutdatedLogsAndEventsAction(Session session)
        {
            session.Log("Starting DeleteOutdatedLogsAndEventsAction");

            var outdatedEventsAndLogsFolders = new List<DirectoryInfo>();

            string commonAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            outdatedEventsAndLogsFolders.Add(new DirectoryInfo(Path.Combine(commonAppDataFolder, @"Dorleren\Events")));
            outdatedEventsAndLogsFolders.Add(new DirectoryInfo(Path.Combine(commonAppDataFolder, @"Dorleren\Logs")));

            foreach (DirectoryInfo dir in outdatedEventsAndLogsFolders)
            {
                // Each folder has its own try, so a failure on the first still lets the second be
                // attempted. The loop repeats DeleteDirectories for a fixed pair of folders.
                try
                {
                    if (dir.Exists)
                    {
                        session.Log(String.Format("Deleting directory {0}", dir.FullName));
                        DeleteAllFiles(dir, session);
                        dir.Delete(true);
                        session.Log(String.Format("Deleted directory {0}", dir.FullName));
                    }
                    else
                    {
                        session.Log(String.Format("Cannot delete directory {0}: Directory does not exist", dir.FullName));
                    }
                }
                catch (Exception exception)
                {
                    session.Log("There was an error deleting the configuration files");
                    session.Log("Exception type: {0}", exception.GetType().ToString());
                    session.Log("Exception message: {0}", exception.Message);
                }
            }

            session.Log("DeleteOutdatedLogsAndEventsAction is done");
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult DeleteCoreOverridesAction(Session session)
        {
            session.Log("Starting DeleteCoreOverridesAction");

            string commonAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string coreOverridesFile = Path.Combine(commonAppDataFolder, @"Dorleren\core_overrides.xml");

            try
            {
                if (File.Exists(coreOverridesFile))
                {
                    session.Log("Deleting override file");
                    File.Delete(coreOverridesFile);
                    session.Log("Deleted override file");
                }
            }
            catch (Exception exception)
            {
                session.Log("There was an error deleting the configuration files");
                session.Log("Exception type: {0}", exception.GetType().ToString());
                session.Log("Exception message: {0}", exception.Message);
                session.Log("DeleteCoreOverridesAction is done");
                return ActionResult.Failure;
            }

            session.Log("DeleteCoreOverridesAction is done");
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult DeleteSensitiveFilesAction(Session session)
        {
            session.Log("Starting DeleteSensitiveFilesAction");

            DeleteDirectories(new List<DirectoryInfo>()
            {
                new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                                        @"Dorleren\Core Update Service\SSO")),
                new DirectoryInfo(@"C:\Documents and Settings\LocalService\Application Data\Dorleren\Core Update Service\SSO"),
                new DirectoryInfo(@"C:\Windows\ServiceProfiles\LocalService\AppData\Roaming\Dorleren\Core Update Service\SSO"),
                new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), 
                                        @"config\systemprofile\AppData\Roaming\Dorleren\Core Update Service\SSO")),
            }, session);

            session.Log("DeleteSensitiveFilesAction is done");
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult DeleteUserFilesAction(Session session)
        {
            session.Log("Starting DeleteUserFilesAction");

            // GetFolderPath resolves ApplicationData, Personal and LocalApplicationData for the
            // account running the custom action, so only that user's copies of these per-user
            // folders are removed.
            var directories = new List<DirectoryInfo>();

            directories.Add(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                                              @"Dorleren\Express")));
            directories.Add(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                              @"Dorleren\Core Update Service")));
            directories.Add(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                              @"Dorleren\Events")));
            directories.Add(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                              @"Dorleren\Logs")));
            directories.Add(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                              @"Dorleren\Passkeys")));
            directories.Add(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                              @"Dorleren\Backups")));
            directories.Add(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                              @"Dorleren\Manuals")));

            // Fixed LocalService and system-profile paths are listed too; DeleteDirectories skips
            // whichever ones don't exist on the machine.
            directories.Add(new DirectoryInfo(@"C:\Documents and Settings\LocalService\Application Data\Dorleren\Core Update Service"));
            directories.Add(new DirectoryInfo(@"C:\Windows\ServiceProfiles\LocalService\AppData\Roaming\Dorleren\Core Update Service"));
            directories.Add(new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86),
                                              @"config\systemprofile\AppData\Roaming\Dorleren\Core Update Service")));

            DirectoryInfo dorlerenFolderInAppData;
            try
            {
                dorlerenFolderInAppData = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dorleren"));
                // Only subfolders of LocalApplicationData\Dorleren whose names start with
                // "Express" are added.
                directories.AddRange(dorlerenFolderInAppData.GetDirectories().Where(x => x.Name.StartsWith("Express")));
            }
            catch (DirectoryNotFoundException)
            {
                // Only a missing Dorleren folder is tolerated here. Any other exception from
                // GetDirectories ends the action.
                session.Log(String.Format("Could not find Dorleren folder in %appdata%")); 
            }

            // Directories that don't exist or fail to delete are logged inside DeleteDirectories
            // and don't stop the rest of this action.
            DeleteDirectories(directories, session);

            string commonAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string coreOverridesFile = Path.Combine(commonAppDataFolder, @"Dorleren\core_overrides.xml");
            // The overrides file is deleted outside any try block, so an exception here leaves
            // this method without reaching its Success return.
            if (File.Exists(coreOverridesFile))
            {
                File.Delete(coreOverridesFile);
            }

            session.Log("DeleteUserFilesAction is done");
            return ActionResult.Success;
        }

        private static void DeleteDirectories(List<DirectoryInfo> directories, Session session)
        {
            foreach (DirectoryInfo dir in directories)
            {
                try
                {
                    if (dir.Exists)
                    {
                        session.Log(String.Format("Deleting directory {0}", dir.FullName));
                        // Read-only flags are cleared first because a recursive Delete throws on
                        // read-only files.
                        DeleteAllFiles(dir, session);
                        dir.Delete(true);
                        session.Log(String.Format("Deleted directory {0}", dir.FullName));
                    }
                    else
                    {
                        session.Log(String.Format("Not possible to delete directory {0}, it does not exist", dir.FullName));
                    }
                }
                catch (Exception exception)
                {
                    session.Log("There was an error deleting the configuration files");
                    session.Log("Exception type: {0}", exception.GetType().ToString());
                    session.Log("Exception message: {0}", exception.Message);
                }
            }
        }

        private static void DeleteAllFiles(DirectoryInfo dir, Session session)
        {
            session.Log("Deleting files from {0}", dir.FullName);

            foreach (FileInfo file in dir.GetFiles())
            {
                // Clearing ReadOnly before Delete is needed because a read-only file can't be
                // deleted directly.
                file.Attributes &= ~FileAttributes.ReadOnly;
                file.Delete();
            }

            foreach (DirectoryInfo subdir in dir.GetDirectories())
            {
                // Files nested at any depth under the subdirectory only get their read-only flag
                // cleared here; the recursive Delete after this block removes them.
                try
                {
                    foreach (FileInfo file in subdir.GetFiles("*", SearchOption.AllDirectories))
                    {
                        file.Attributes &= ~FileAttributes.ReadOnly;
                    }
                }
                catch (Exception)
                {
                    // A failure while clearing flags is only logged. The Delete below still runs
                    // and may then throw on a file that is still read-only.
                    session.Log("Error deleting directory {0}", subdir.FullName);
                }

                subdir.Delete(true);
            }
        }

        /// <summary>
        /// Registers DorlerenUpdaterTask to run the updater daily as SYSTEM. Any existing task of
        /// that name is removed first.
        /// </summary>
        [CustomAction]
        public static ActionResult SetupScheduleUpdateCheckAction(Session session)
        {
            session.Log("Looking for existing scheduled tasks...");
            // This call sits outside the try below. Any exception other than a missing task
            // escapes this action instead of producing a Failure result.
            RemoveScheduleUpdateCheckAction(session);

            try
            {
                using (TaskService ts = new TaskService())
                {
                    session.Log("Creating new scheduled task");
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = "Keeps your Dorleren Software up to date";
                    
                    // The next start is 2 AM tomorrow. From 14:37:25, adding a day gives 14:37:25
                    // tomorrow; removing minutes and seconds gives 14:00:00; adding -14 + 2 = -12
                    // hours gives 02:00:00. Milliseconds are not cleared.
                    DateTime startTime = DateTime.Now.AddDays(1);
                    startTime = startTime.AddMinutes(-startTime.Minute);
                    startTime = startTime.AddSeconds(-startTime.Second);
                    startTime = startTime.AddHours(-startTime.Hour + 2); // 2 AM
                    
                    TriggerCollection triggers = td.Triggers;
                    // The random delay of up to three hours spreads the run across 2 AM to 5 AM,
                    // so machines don't all start at the same moment.
                    DailyTrigger trigger = new DailyTrigger(1)
                    {
                        DaysInterval = 1,
                        StartBoundary = startTime,
                        RandomDelay = System.TimeSpan.FromHours(3)
                    };
                    triggers.Add(trigger);

                    session.Log("Setting action to check for Express updates: {0}", session["UPDATERINSTALLLOCATION"]);
                    // Create an action that will launch the updater whenever the trigger fires
                    td.Actions.Add(new ExecAction(session["UPDATERINSTALLLOCATION"], null, null));
                    td.Settings.AllowDemandStart = true;
                    td.Settings.DisallowStartIfOnBatteries = false;
                    td.Settings.RunOnlyIfIdle = false;
                    td.Settings.StopIfGoingOnBatteries = false;
                    td.Settings.IdleSettings.StopOnIdleEnd = false;
                    td.Settings.WakeToRun = false;
                    // StartWhenAvailable lets a run missed while the machine was off or asleep
                    // start once it becomes available.
                    td.Settings.StartWhenAvailable = true;

                    session.Log("Adjusting permissions for scheduled task");
                    td.Principal.RunLevel = TaskRunLevel.Highest;
                    // The task runs under the SYSTEM account with the highest run level, so the
                    // updater doesn't need a user to be logged on.
                    td.Principal.UserId = "SYSTEM";

                    session.Log("Registering scheduled task");
                    // The task is registered in the scheduler's root folder under the same name
                    // that RemoveScheduleUpdateCheckAction deletes, so those two must stay
                    // identical.
                    ts.RootFolder.RegisterTaskDefinition("DorlerenUpdaterTask", td);
                }
            }
            catch (Exception exception)
            {
                session.Log("Unable to add scheduled task to check for Express updates");
                session.Log(exception.Message);
                session.Log(exception.StackTrace);

                return ActionResult.Failure;
            }

            session.Log("Created and saved scheduled task to check for Express updates");
            
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RemoveScheduleUpdateCheckAction(Session session)
        {
            session.Log("Gettin ready to get rid of things!");

            using (TaskService ts = new TaskService())
            {
                session.Log("Searching for scheduled task to check for Express updates");
                try
                {
                    // A missing task shows up here as FileNotFoundException, which counts as
                    // nothing to remove. Any other exception is not caught and leaves the method.
                    ts.RootFolder.DeleteTask("DorlerenUpdaterTask");
                    session.Log("Removed scheduled task to check for Express updates");
                }
                catch (FileNotFoundException)
                {
                    session.Log("Unable to find DorlerenUpdaterTask. Continuing...");    
                }
                
            }

            session.Log("Finished removal scheduled task to check for Express updates");
            return ActionResult.Success;
        }
    }
}
