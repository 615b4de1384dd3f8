/*
 * Copies files between a device's internal storage and a folder on the computer. Backup lays them
 * out as root\serial-or-unit-id\timestamp\device path under a forced "Dorleren\Backups" root.
 * Restore and merge push files from a backup tree back to the device in one
 * IDeviceIO.TransferFilesToDevice call. BackupDevice lists device files with
 * GetBackupFilesFromDevice, builds a target path with CreateBackupFolderStructure and copies each
 * file with CopyDeviceFileToComputer. It then moves unit-id folders under the serial number and
 * prunes old backups. IOExceptions are logged and turned into a DeviceOpErrorCode, and a backed-up
 * current.gpx goes back to the device as DorlerenExpressImport.gpx.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.BackupRestore
{
    public static class DeviceRestorer
    {
        /// <summary>
        /// selectedFolder must mirror the device root, because each file's device path is its
        /// computer path with the selectedFolder text removed.
        /// </summary>
        public static DeviceOpErrorCode RestoreDevice(IDeviceIO deviceIO, IClientDevice device, string selectedFolder, ProgressDelegate progressDelegate)
        {
            GAssert.IsNotNullOrWhiteSpace(() => selectedFolder, "selectedFolder");

            // A missing folder is the one failure here that throws; the remaining problems come
            // back as an error code.
            if(!(Directory.Exists(selectedFolder)))
            {
                throw new DirectoryNotFoundException("selectedFolder is not a valid directory path");
            }

            // Checked before any file is listed, so a device without a mount point gets WriteError
            // and nothing is read from disk.
            if (device.MountPoint == null)
            {
                GLog.Error("RestoreDevice: MountPoint is null");
                return DeviceOpErrorCode.WriteError;
            }
            var stopWatch = Stopwatch.StartNew();

            var errorCode = DeviceOpErrorCode.None;

            GLog.Info("Selected restore folder: {0}", selectedFolder);

            List<string> backupFiles;

            try
            {
                // The listing is recursive, so nested folders keep their structure on the device.
                // Only IOException is turned into ReadError; other exception types are not caught
                // here.
                backupFiles = Directory.GetFiles(selectedFolder, "*", SearchOption.AllDirectories).ToList();
            }
            catch (IOException exception)
            {
                GLog.Error("Error loading files to be restored");
                GLog.Error(exception);
                return DeviceOpErrorCode.ReadError;
            }

            var filesToRestore = new List<TransferObject>();
            foreach (var backupFile in backupFiles)
            {
                // Example: "C:\Bk\T1\gpx\current.gpx" with selectedFolder "C:\Bk\T1" gives
                // "\gpx\current.gpx", keeping the leading separator.
                var deviceRoot = backupFile.Replace(selectedFolder, null);
                // A backup that already holds a DorlerenExpressImport.gpx, matched anywhere in the
                // relative path and ignoring case, has that file skipped entirely. The import file
                // is produced only from current.gpx below.
                if (deviceRoot.IndexOf("DorlerenExpressImport.gpx", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    if (deviceRoot.IndexOf("current.gpx", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Renamed so the restored copy does not overwrite the device's own
                        // current.gpx; "\gpx\current.gpx" becomes
                        // "\gpx\DorlerenExpressImport.gpx".
                        deviceRoot = deviceRoot.ReplaceIgnoreCase("current.gpx", "DorlerenExpressImport.gpx");
                    }
                    var fileTransfer = TransferObject.CreateFileTransferObject(backupFile, deviceRoot, TransferObject.StorageLocation.Internal);
                    GLog.Info("Restoring file {0} to {1}", backupFile, deviceRoot);
                    filesToRestore.Add(fileTransfer);
                }
            }

            GLog.Info("Performing Restore");

            try
            {
                // Every file goes in a single call, and progress reporting is left to deviceIO. An
                // IOException partway through still yields WriteError, with no record of which
                // files arrived.
                deviceIO.TransferFilesToDevice(device.MountPoint, filesToRestore, progressDelegate);
            }
            catch (IOException exception)
            {
                GLog.Error("Error restoring files to the following device: {0}", device.UnitID);
                GLog.Error(exception);
                errorCode = DeviceOpErrorCode.WriteError;
            }

            // None only when the transfer call did not throw an IOException.
            return errorCode;
        }

        /// <summary>
        /// When isAutomatic is true, at most one backup per device per calendar day is made. Manual
        /// backups always run.
        /// </summary>
        public static DeviceOpErrorCode BackupDevice(IDeviceIO deviceIO, IClientDevice device, string selectedFolder, ProgressDelegate progressDelegate, bool isAutomatic)
        {
            // Unlike RestoreDevice, a missing mount point is reported here as ReadError.
            if (device.MountPoint == null)
            {
                GLog.Warning("BackupDevice - MountPoint is null");
                return DeviceOpErrorCode.ReadError;
            }

            var stopWatch= Stopwatch.StartNew();

            var errorCode = DeviceOpErrorCode.None;

            GAssert.ArgumentIsNotNull(() => deviceIO, "deviceIO");
            GAssert.ArgumentIsNotNull(() => device, "device");

            // Taken once so every file of this run lands in the same timestamp folder, and the
            // same-day check uses the same date.
            var now = DateTime.Now;
            
            // Forcing the Dorleren\Backups suffix gives the same root that CleanUpOldBackups and
            // the same-day check look under.
            selectedFolder = AppendDorlerenBackupFolders(selectedFolder);

            if (isAutomatic)
            {
                // The same serial-else-UnitID choice that CreateBackupFolderStructure makes, so
                // the check looks in the folder where backups are written.
                var serialNumber = string.IsNullOrWhiteSpace(device.SerialNumber)
                                        ? device.UnitID.ToString()
                                        : device.SerialNumber;

                // The timestamp folders use "yyyy-MM-dd (HH.mm.ss)", so any folder made today
                // contains this "yyyy-MM-dd" text and Contains finds it.
                var dateFolder = now.ToString("yyyy-MM-dd");
                var serialFolder = Path.Combine(selectedFolder, serialNumber);

                // Only the folder under the current name is checked; backups still under the
                // unit-id folder do not block today's run.
                if (Directory.Exists(serialFolder))
                {
                    var todaysBackup = Directory.GetDirectories(serialFolder).Any(backup => backup.Contains(dateFolder));
                    if (todaysBackup)
                    {
                        GLog.Info("A Backup was already performed today, skipping automatic backup.");
                        // A skipped automatic backup returns None, so callers see it as a success.
                        return errorCode;
                    }
                }
            }

            List<string> backupFiles;
                try
                {
                    // A failure while listing device files stops the backup before anything is
                    // copied.
                    backupFiles = GetBackupFilesFromDevice(deviceIO, device);
                }
                catch (IOException exception)
                {
                    GLog.Error("There was an error determining the files to backup");
                    GLog.Error(exception);
                    return DeviceOpErrorCode.ReadError;
                }

                var dispBackupFiles = 0;
                // A failed file sets WriteError but the loop continues, so the other files are
                // still copied.
                foreach (var backupFile in backupFiles)
                {
                    try
                    {
                        // device.SerialNumber may be blank; CreateBackupFolderStructure then falls
                        // back to UnitID, matching the check above.
                        var computerPath = CreateBackupFolderStructure(device, selectedFolder, device.SerialNumber,
                                                                       backupFile, now);
                        GLog.Info("Backing up file {0} to {1}", backupFile, computerPath);
                        CopyDeviceFileToComputer(deviceIO, device, backupFile, computerPath);
                    }
                    catch (IOException exception)
                    {
                        GLog.Error("There was an error during the backup process: {0}", backupFile);
                        GLog.Error(exception);
                        errorCode = DeviceOpErrorCode.WriteError;
                    }

                    if (progressDelegate != null)
                    {
                        // Called after each file, whether or not it succeeded; with 3 files it
                        // reports (1,3), (2,3), (3,3).
                        progressDelegate(++dispBackupFiles, backupFiles.Count());
                    }
                }

                // Runs only when a serial number exists. Any earlier backups kept under the
                // unit-id folder are moved into the serial folder before pruning counts them.
                if (!string.IsNullOrWhiteSpace(device.SerialNumber) &&
                    !UpdateBackupFolderNamesToSerialNumbers(device.SerialNumber, device.UnitID, selectedFolder))
                {
                    errorCode = DeviceOpErrorCode.WriteError;
                }

                // Keeps the default of three most recent timestamp folders for this device.
                if (!CleanUpOldBackups(device.SerialNumber, device.UnitID, selectedFolder))
                {
                    errorCode = DeviceOpErrorCode.WriteError;
                }

            // None unless a copy, the folder rename or the cleanup failed.
            return errorCode;
        }

        /// <summary>
        /// Sends back only .trip files and current.gpx (as DorlerenExpressImport.gpx), so other
        /// device data is left alone.
        /// </summary>
        public static DeviceOpErrorCode MergeDevices(IDeviceIO deviceIO, IClientDevice device, string backupPath, ProgressDelegate progressDelegate)
        {
            var stopWatch= Stopwatch.StartNew();

            var filesToMerge = GetFilesToMerge(backupPath);
            
            if (device.MountPoint == null)
            {
                return DeviceOpErrorCode.WriteError;
            }

            try
            {
                deviceIO.TransferFilesToDevice(device.MountPoint, filesToMerge, progressDelegate);
            }
            catch (IOException)
            {
                // Unlike RestoreDevice, the failure is not logged here.
                return DeviceOpErrorCode.WriteError;
            }
            return DeviceOpErrorCode.None;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "File access exceptions are filtered upstream in GetBackupFilesFromDevice.")]
        public static List<TransferObject> GetFilesToMerge(string backupPath)
        {
            // Trip files come first in the list and the gpx file, if any, is added last.
            var tripTransferObjectList = new List<TransferObject>();

            List<string> backupTripFiles;
            try
            {
                // An IOException here makes the method return null rather than an empty list, so
                // callers must handle null.
                backupTripFiles = Directory.GetFiles(backupPath, "*.trip", SearchOption.AllDirectories).ToList();
            }
            catch (IOException)
            {
                return null;
            }

            foreach (var backupTripFile in backupTripFiles)
            {
                // Example: "C:\Bk\Trips\a.trip" with backupPath "C:\Bk" gives the device path
                // "\Trips\a.trip".
                var tripFileDevicePath = backupTripFile.Replace(backupPath, "");
                var fileTransfer = TransferObject.CreateFileTransferObject(backupTripFile, tripFileDevicePath, TransferObject.StorageLocation.Internal);
                GLog.Info("Merging file {0} to {1}", backupTripFile, tripFileDevicePath);
                tripTransferObjectList.Add(fileTransfer);
            }

            string backupCurrentGPXFile = null;
            try
            {
                // Only the first current.gpx returned is merged; any others in other subfolders
                // are ignored.
                string[] backupDbFiles = Directory.GetFiles(backupPath, "current.gpx", SearchOption.AllDirectories);
                if(backupDbFiles != null && backupDbFiles.Length > 0)
                {
                    backupCurrentGPXFile = backupDbFiles[0];
                }
            }
            catch(IOException)
            {
                return null;
            }

            if (backupCurrentGPXFile != null)
            {
                // Renamed to DorlerenExpressImport.gpx under the same relative folder.
                var currentGPXTransferObject = GetCurrentGPXTranferObject(backupCurrentGPXFile, backupPath);
                GLog.Info("Merging file {0} to {1}", currentGPXTransferObject.SourcePath, currentGPXTransferObject.DestinationPath);
                tripTransferObjectList.Add(currentGPXTransferObject);
            }
            return tripTransferObjectList;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Generic exceptions from System.EnumerateInternal may originate from a PnP device.")]
        public static List<string> GetBackupFilesFromDevice(IDeviceIO deviceIO, IClientDevice device)
        {
            // Returns an empty list instead of throwing, so BackupDevice copies nothing and still
            // runs its folder cleanup.
            if (device.MountPoint == null)
            {
                GLog.Warning("GetBackupFilesFromDevice: Unable to enumerate folder for backup - MountPoint is null");
                return new List<string>();
            }

            // Folder paths are deduplicated ignoring case. File entries are lower-cased by
            // StandardizePath, so the default comparer is enough for them.
            var backupFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var filesToBackUp = new HashSet<string>();

            // Files that aren't case sensitive
            var caseInsensitiveFileExtensions = new HashSet<string>
            {
                "gpx",
                ".gpx",
                "gpi",
                ".gpi",
                "db", // case-insensitive
                ".db"
            };

            // DataTypes is grouped, so it is flattened. Only types with a gpx, gpi or db extension
            // add their folder.
            foreach (var dataType in device.DataTypes.SelectMany(group => group))
            {
                if (caseInsensitiveFileExtensions.Contains(dataType.FileExtension.ToLower()))
                {
                    backupFolders.Add(dataType.FilePath);
                }
            }

            foreach (var folderPath in backupFolders)
            {
                GLog.Info("Backup Folders: {0}", folderPath);
                try
                {
                    // Within those folders, only files with one of these extensions are kept. A
                    // folder that fails to enumerate is logged and skipped, and the other folders
                    // still run.
                    foreach (var fileName in deviceIO.EnumerateInternal(device.MountPoint, folderPath, false, null))
                    {
                        var ext = Path.GetExtension(fileName);
                        if (ext != null && caseInsensitiveFileExtensions.Contains(ext.ToLower()))
                        {
                            filesToBackUp.Add(fileName.StandardizePath());
                        }
                    }
                }
                catch (IOException exception)
                {
                    GLog.Warning("Unable to enumerate folder for backup: {0}", folderPath);
                    GLog.Warning(exception);
                }
            }

            // The set is reused for fixed folders whose files are all taken regardless of
            // extension.
            backupFolders.Clear();
            backupFolders.Add("Trips");
            backupFolders.Add("Reports");
            backupFolders.Add(".System\\Trips");

            foreach (var folder in backupFolders)
            {
                GLog.Info("Backup Folders: {0}", folder);

                try
                {
                    var caseSensitiveFiles =
                        deviceIO.EnumerateInternal(device.MountPoint, folder, false, null);
                    // UnionWith drops paths already found through the data-type folders.
                    filesToBackUp.UnionWith(caseSensitiveFiles.Select(x => x.StandardizePath()));
                }
                catch (IOException exception)
                {
                    GLog.Warning("Unable to enumerate folder for backup: {0}", folder);
                    GLog.Warning(exception);
                }
            }

            // Files listed in UpdateFiles are removed so the backup leaves them out. Their path is
            // standardized the same way, e.g. "Map" and "X.IMG" become "map\x.img" on Windows, so
            // Remove can match.
            foreach (var z in device.UpdateFiles)
            {
                foreach (var fileToExclude in z)
                {
                    if (!string.IsNullOrWhiteSpace(fileToExclude.FilePath) &&
                        !string.IsNullOrWhiteSpace(fileToExclude.FileName))
                    {
                        filesToBackUp.Remove(
                            Path.Combine(fileToExclude.FilePath, fileToExclude.FileName).StandardizePath());
                    }
                }
            }
            // Paths come back lower-cased without leading or trailing separators, in no defined
            // order.
            return filesToBackUp.ToList();
        }

        /// <summary>
        /// With keep set to 0 every timestamp folder is deleted, and then the emptied device folder
        /// too.
        /// </summary>
        public static void RemoveAllBackups(IClientDevice device, string backupPath)
        {
            CleanUpOldBackups(device.SerialNumber, device.UnitID, backupPath, 0);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "File access exceptions in read/write stream operations, or from Stream.CopyTo may originate from PnP device.")]
        public static void CopyDeviceFileToComputer(IDeviceIO deviceIo, IClientDevice device, string filePath, string computerPath)
        {
                // File.Create overwrites an existing file. Exceptions are not caught here;
                // BackupDevice catches the IOExceptions.
                using (var input = deviceIo.ReadFileInternal(device.MountPoint, filePath, null))
                {
                    using (var output = File.Create(computerPath))
                    {
                        input.CopyTo(output);
                    }
                }
        }

        /// <summary>
        /// Applying this twice gives the same path, e.g. "D:\X\" and "D:\X\Dorleren\Backups\" both
        /// give "D:\X\Dorleren\Backups". CleanUpOldBackups relies on this when given an
        /// already-suffixed path.
        /// </summary>
        public static string AppendDorlerenBackupFolders(string selectedFolder)
        {
            //  User might add 'Dorleren/Backups' when selecting backup folder     
            selectedFolder = selectedFolder.TrimEnd('\\');
            // The comparison is case-sensitive, so a suffix typed with different casing gets a
            // second "Dorleren\Backups" appended.
            if (!selectedFolder.EndsWith(@"Dorleren\Backups", StringComparison.InvariantCulture))
            {
                selectedFolder = Path.Combine(selectedFolder, @"Dorleren\Backups");
            }
            return selectedFolder;
        }

        /// <summary>
        /// Looks at the serial-number folder first and uses the unit-id folder only when the serial
        /// folder is absent, never both.
        /// </summary>
        private static bool CleanUpOldBackups(string serialNumber, long unitId, string selectedFolder, int keep = 3)
        {
            GAssert.IsNotNullOrWhiteSpace(() => selectedFolder, "selectedFolder");
            GAssert.IsFalse(() => unitId == 0, "unitId == 0");

            try
            {
                // Appending again is harmless because an already-suffixed path comes back
                // unchanged.
                selectedFolder = AppendDorlerenBackupFolders(selectedFolder);

                var backupPath = GPath.SafeCombine(selectedFolder, serialNumber);
                var backupDir = new DirectoryInfo(backupPath);
                if (!backupDir.Exists)
                {
                    backupPath = GPath.SafeCombine(selectedFolder, unitId.ToString());
                    backupDir = new DirectoryInfo(backupPath);
                }
                if (!backupDir.Exists)
                {
                    // No backups for this device counts as a successful cleanup.
                    return true;
                }

                // Newest by creation time are kept; with 5 timestamp folders and keep 3, the two
                // oldest are deleted with their contents. Files lying directly in the device
                // folder are not touched.
                foreach (var folder in backupDir.GetDirectories().OrderByDescending(x=>x.CreationTime).Skip(keep))
                {
                    folder.Delete(true);
                    GLog.Info("Old backup deleted successfully");
                }

                // Usually reached only with keep 0, once every subfolder is gone.
                if (!Directory.EnumerateFileSystemEntries(backupPath).Any())
                {
                    backupDir.Delete();
                }
                return true;
            }
            catch (IOException exception)
            {
                GLog.Error("There was an error while trying to delete old backups");
                GLog.Error(exception);
                return false;
            }
            catch (UnauthorizedAccessException exception)
            {
                GLog.Error("There was an error while trying to delete old backups");
                GLog.Error(exception);
                return false;
            }
        }

        /// <summary>
        /// Moves each timestamp folder from the unit-id folder into the serial folder, then removes
        /// the unit-id folder.
        /// </summary>
        private static bool UpdateBackupFolderNamesToSerialNumbers(string serialNumber, long unitId, string selectedFolder)
        {
            GAssert.IsNotNullOrWhiteSpace(() => serialNumber, "serialNumber");
            GAssert.IsNotNullOrWhiteSpace(() => selectedFolder, "selectedFolder");

            var serialBackupPath = Path.Combine(selectedFolder, serialNumber);
            var unitIdBackupPath = Path.Combine(selectedFolder, unitId.ToString(CultureInfo.InvariantCulture));

            // When the serial number equals the unit id text, both paths are the same folder and
            // there is nothing to move.
            if (serialBackupPath != unitIdBackupPath)
            {
                try
                {
                    // check if backup folder exists using old device id
                    if (Directory.Exists(unitIdBackupPath))
                    {
                        GLog.Info("{0}: Backup Folder found with unit id as name at '{1}'", unitId, unitIdBackupPath);
                        // The serial folder may already exist from earlier backups;
                        // CreateDirectory leaves it as it is.
                        Directory.CreateDirectory(serialBackupPath);

                        // Move backup sub folders using serial number as parent
                        var files = Directory.GetDirectories(unitIdBackupPath);
                        foreach (var file in files)
                        {
                            var directoryInfo = new DirectoryInfo(file);
                            // Directory.Move throws IOException if the target name already exists
                            // under the serial folder; the method then returns false with the rest
                            // left in place.
                            Directory.Move(directoryInfo.FullName, Path.Combine(serialBackupPath, directoryInfo.Name));
                            GLog.Info("Backup folder: '{0}' moved to '{1}'", directoryInfo.Name, serialBackupPath);
                        }

                        // delete old folder
                        Directory.Delete(unitIdBackupPath);
                        GLog.Info("Unit ID backup folder deleted: '{0}'", unitIdBackupPath);
                    }
                }
                catch(IOException exception)
                {
                    GLog.Error("Failed to rename backup folder from unit id to serial number");
                    GLog.Error(exception);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Example: filePath "gpx\current.gpx" and serial "123" give
        /// selectedFolder\123\&lt;timestamp&gt;\gpx\current.gpx.
        /// </summary>
        private static string CreateBackupFolderStructure(IClientDevice device, string selectedFolder, string serialNumber, string filePath, DateTime timestamp)
        {
            var deviceFolderName = string.IsNullOrWhiteSpace(serialNumber)
                                       ? device.UnitID.ToString()
                                       : serialNumber;

            // Resolution is one second, so two runs within the same second write into the same
            // folder.
            var timestamnpFolderName = timestamp.ToString("yyyy-MM-dd (HH.mm.ss)");
            var deviceFileName = Path.GetFileName(filePath);                                            //file.gpx
            // For a file at the device root this is empty, and Path.Combine then skips it.
            var deviceFileFolder = Path.GetDirectoryName(filePath);                                     //directory

            var computerDirectoryPath = Path.Combine(selectedFolder, deviceFolderName, timestamnpFolderName, deviceFileFolder);

            // Creates every missing level, so the caller can open the returned path at once.
            Directory.CreateDirectory(computerDirectoryPath);
            return Path.Combine(computerDirectoryPath, deviceFileName);
        }

        /// <summary>
        /// Create the tobject for the current.gpx
        /// 
        /// We don't want it to conflict with the current.gpx on the device so we'll name it DorlerenExpressImport.gpx.
        ///  The device will import this and rename the gpx to current.gpx and remove DorlerenExpressImport.gpx
        /// </summary>
        private static TransferObject GetCurrentGPXTranferObject(string gpxPath, string backupPath)
        {
            var currentDeviceBackupFolder = Path.GetDirectoryName(gpxPath);
            // Keeps the folder relative to backupPath, e.g. "C:\Bk\gpx\current.gpx" with "C:\Bk"
            // gives "\gpx\DorlerenExpressImport.gpx".
            var currentDevivceParentPath = currentDeviceBackupFolder.Replace(backupPath, "");
            // A current.gpx lying directly in backupPath gives an empty parent, so the device path
            // is just "DorlerenExpressImport.gpx".
            var currentGpxFileName = Path.Combine(currentDevivceParentPath, "DorlerenExpressImport.gpx");
            return TransferObject.CreateFileTransferObject(gpxPath, currentGpxFileName, TransferObject.StorageLocation.Internal);
        }
    }
}
