namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.DorlerenMode
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Device.DataTypes;
    using GLib.Logging;

    /// <summary>
    /// Base dorleren mode device implementation that uses the native libDorlerenMode library 
    /// to communicate with the device.
    /// </summary>
    public abstract class AbstractDorlerenModeDeviceAgent : IDeviceAgent
    {
        private const string HistoryPath = "History";
        private const string ProfilePath = "Profile";
        private const string GoalsPath = "Goals";
        private const string CoursesPath = "Courses";
        private const string WorkoutsPath = "Workouts";
        /// <summary>
        /// Destination prefix that marks a firmware transfer; the text after it must parse as an
        /// integer image type, so "FIRMWARE_3\x.rgn" installs image type 3.
        /// </summary>
        private const string Firmware = "FIRMWARE_";
        /// <summary>
        /// Minimum gap between forwarded progress callbacks, so a link reporting every few
        /// milliseconds reaches the caller at most about four times a second.
        /// </summary>
        private const int MaxProgressReportingRate = 250; // ms

        private readonly DeviceMountPoint m_mountPoint;
        private readonly global::DorlerenMode.DorlerenModeIOLink m_ioLink;
        private readonly string m_deviceCachePath;
        private DateTime m_lastReportedProgressTime;
        /// <summary>
        /// Maps a relative folder name to the files last enumerated into the cache; only the
        /// "History" key is ever written, and FileExistsInternal reads only that key.
        /// </summary>
        private Dictionary<string, IEnumerable<string>> m_Directory;

        /// <summary>
        /// Returns true if the device needs authentication
        /// </summary>
        /// <returns>true if the device needs authentication</returns>
        public abstract bool NeedsAuthentication();
        
        /// <summary>
        /// Authenticate with the device.
        /// </summary>
        /// <param name="clientName">The name of the client requesting to start authentication (used for communication with device user).</param>
        /// <returns>True upon successful authentication, false otherwise</returns>
        public abstract bool Authenticate(string clientName);

        /// <summary>
        /// The device mount point
        /// </summary>
        public DeviceMountPoint MountPoint { get { return m_mountPoint; } }

        /// <summary>
        /// Remounts SD directory
        /// </summary>
        public bool RemountSD { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mountPoint">The mount point</param>
        /// <param name="ioLink">The ioLink used to connect to the device</param>
        protected AbstractDorlerenModeDeviceAgent(DeviceMountPoint mountPoint, global::DorlerenMode.DorlerenModeIOLink ioLink)
        {
            // ArgumentNullException is given the message as its parameter name here, so the text
            // appears as ParamName rather than Message.
            if (mountPoint == null)
            {
                throw new ArgumentNullException("AbstractDorlerenModeDeviceAgent: mountPoint cannot be null");
            }
            if (ioLink == null)
            {
                throw new ArgumentNullException("AbstractDorlerenModeDeviceAgent: ioLink cannot be null");
            }

            m_mountPoint = mountPoint;
            m_ioLink = ioLink;
            m_Directory = new Dictionary<string, IEnumerable<string>>();
            // The cache folder is per unit id, so two units connected at once do not share or
            // overwrite each other's history.
            var unitId = ioLink.UnitId.ToString();
            // The cache lives under the user's temp folder and survives between runs; only the
            // History subfolder is cleared, at each enumeration.
            m_deviceCachePath = Path.Combine(Path.GetTempPath(), "Dorleren", "Express", unitId);
            // create cached directory
            Directory.CreateDirectory(m_deviceCachePath);
        }
        
        /// <summary>
        /// Enumerate all files at a given source
        /// </summary>
        /// <param name="path">The path to enumerate</param>
        /// <param name="recursive">Should we also enumerate sub directories?</param>
        /// <param name="progress">Progress delegate to invoke</param>
        /// <returns>A list of file paths</returns>
        public IEnumerable<string> EnumerateInternal(string path, bool recursive, ProgressDelegate progress)
        {
            // The path and recursive arguments are ignored; every call downloads the whole
            // activity history again.
            return EnumerateInternal(progress);
        }

        public IEnumerable<string> EnumerateInternal(ProgressDelegate progress)
        {
            // The combined path ends with a separator, which the native link may need to treat it
            // as a folder.
            string historyDir = DorlerenModePathCombine(m_deviceCachePath, HistoryPath);
            // clear cache if needed
            if (Directory.Exists(historyDir))
            {
                Directory.Delete(historyDir, true);
            }
            // create cached directory if needed
            Directory.CreateDirectory(historyDir);

            // Resetting the timestamp here means the first callback within 250 ms of the start is
            // dropped rather than sent at once.
            m_lastReportedProgressTime = DateTime.Now;
            global::DorlerenMode.ProgressDelegate gmProgress = (sent, total) =>
            {
                if (DateTime.Now.Subtract(m_lastReportedProgressTime).TotalMilliseconds > MaxProgressReportingRate)
                {
                    m_lastReportedProgressTime = DateTime.Now;
                    // The progress delegate is invoked without a null check, so callers must pass
                    // a non-null delegate.
                    progress.Invoke(sent, total);
                }
            };

            // Only authentication rejection is translated; timeouts and other link errors
            // propagate unchanged, and the cache may then be left empty or partial.
            try
            {
                // transfer to cache
                m_ioLink.TransferFitnessHistory(historyDir, gmProgress);
            }
            catch (global::DorlerenMode.IoLinkAuthenticateRejectException authReject)
            {
                GLog.Warning("Recieved Authenticate Reject Exception from TransferFitnessHistory");
                GLog.Warning(authReject);
                // Wrapped as AuthIOException so callers can tell a rejected pairing from other I/O
                // failures and ask the user to authenticate again.
                throw new AuthIOException("Recieved Authenticate Reject Exception from TransferFitnessHistory", authReject);
            }

            List<string> historyFiles = new List<string>();

            // Only top-level files are listed, so subfolders written by the link are never
            // reported.
            DirectoryInfo directoryInfo = new DirectoryInfo(historyDir);
            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                historyFiles.Add(Path.Combine(HistoryPath, file.Name));
            }

            // Replaces the previous listing, so FileExistsInternal reflects only the latest
            // enumeration; before any enumeration it returns false for every path.
            m_Directory[HistoryPath] = historyFiles;

            return historyFiles;
        }

        /// <summary>
        /// Enumerate all files at a given source
        /// </summary>
        /// <param name="path">The path to enumerate</param>
        /// <param name="recursive">Should we also enumerate sub directories?</param>
        /// <returns>A list of file paths</returns>
        public IEnumerable<string> EnumerateSD(string path, bool recursive)
        {
            // Always empty; these devices expose no SD storage.
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Enumerates all directories at a given source.
        /// </summary>
        /// <param name="path">The path to enumerate.</param>
        /// <param name="recursive">Should we also enumerate sub directories?</param>
        /// <returns>A list of directories or Enumerable.Empty&lt;string&gt; if no directories exist.</returns>
        public IEnumerable<string> EnumerateDirectoriesInternal(string path, bool recursive)
        {
            // No directory support in DorlerenMode
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Enumerates all directories at a given source on an SD.
        /// </summary>
        /// <param name="path">The path to enumerate.</param>
        /// <param name="recursive">Should we also enumerate sub directories?</param>
        /// <returns>A list of directories or Enumerable.Empty&lt;string&gt; if no directories exist.</returns>
        public IEnumerable<string> EnumerateDirectoriesSD(string path, bool recursive)
        {
            // No directory support in DorlerenMode
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Get the total size of the device's internal mass storage
        /// </summary>
        /// <returns>Size in bytes</returns>
        public long TotalInternalCapacity()
        {
            return 0;
        }

        /// <summary>
        /// Get the total size of the device's SD mass storage
        /// </summary>
        /// <returns>Size in bytes</returns>
        public long TotalSDCapacity()
        {
            return 0;
        }

        /// <summary>
        /// The amount of space on the device that is unused
        /// </summary>
        /// <returns>Number of bytes free</returns>
        public long FreeInternalSpace()
        {
            return 0;
        }

        /// <summary>
        /// The amount of unused space on the device's SD card
        /// </summary>
        /// <returns>Number of bytes free</returns>
        public long FreeSDSpace()
        {
            return 0;
        }

        /// <summary>
        /// Get the size of a given file on the device's permanent storage
        /// </summary>
        /// <param name="path">Path to the item</param>
        /// <returns>Size in bytes</returns>
        public long FileSizeInternal(string path)
        {
            // check if this is a folder
            path = Path.Combine(m_deviceCachePath, path);
            // Only folders are summed; a path naming a single file, or a missing path, returns 0.
            if (Directory.Exists(path))
            {
                long size = 0;
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    size += file.Length;
                }
                return size;
            }
            return 0;
        }

        /// <summary>
        /// Get the size of a given file on device's SD card
        /// </summary>
        /// <param name="path">Path to the item</param>
        /// <returns>Size in bytes</returns>
        public long FileSizeSD(string path)
        {
            throw new NotSupportedException("DorlerenMode devices do not support SD.");
        }

        /// <summary>
        /// Does a file exist on the device's permanent storage
        /// </summary>
        /// <param name="path">The path to the file</param>
        /// <returns>True if the file exists</returns>
        public bool FileExistsInternal(string path)
        {
            IEnumerable<string> file;
            m_Directory.TryGetValue(HistoryPath, out file);
            // Compares with an ordinal, case-sensitive match against "History\<name>", so a
            // different case or separator does not match.
            return (file != null) ? file.Any(x => x.Equals(path)) : false;
        }

        /// <summary>
        /// Does a file exist on the device's SD card
        /// </summary>
        /// <param name="path">The path to the file</param>
        /// <returns>True if the file exists</returns>
        public bool FileExistsSD(string path)
        {
            return false;
        }

        /// <summary>
        /// Refreshes the SD storage medium.
        /// </summary>
        public void RefreshSD()
        {
            // no SD support
        }

        /// <summary>
        /// Tests whether the specified path exists on the internal device.
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>true if the directory exists internally; otherwise, false.</returns>
        public bool DirectoryExistsInternal(string path)
        {
            return false;
        } 

        /// <summary>
        /// Tests whether the specified path exists on the SD card.
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>true if the directory exists on an SD; otherwise, false.</returns>
        public bool DirectoryExistsSD(string path)
        {
            return false;
        }

        /// <summary>
        /// Sends a file to the device.
        /// </summary>
        /// <param name="transferObject">Transfer object.</param>
        /// <param name="progressDelegate">Progress delegate</param>
        /// <returns>File path on the device</returns>
        public string TransferFileToDevice(TransferObject transferObject, ProgressDelegate progressDelegate)
        {
            if (transferObject == null)
            {
                throw new ArgumentNullException("transferObject");
            }

            // Routes through the batch method so single and batch transfers share the same path
            // parsing and error handling.
            TransferFilesToDevice(new List<TransferObject>() { transferObject }, progressDelegate);

            return transferObject.DestinationPath;
        }

        /// <summary>
        /// Transfers multiple files to the device. All files are transfered to the devices internal storage.
        /// </summary>
        /// <param name="transferObjects">The transfer objects to use.</param>
        /// <param name="progressDelegate">The progress delegate to use.</param>
        public void TransferFilesToDevice(List<TransferObject> transferObjects, ProgressDelegate progressDelegate)
        {
            if (transferObjects == null)
            {
                throw new ArgumentNullException("transferObjects");
            }
            // Total for progress is the sum of all source sizes; GetSourceSize is called on each
            // item, so a null entry throws here before anything is sent.
            var totalCount = transferObjects.Sum(x => x.GetSourceSize());
            // The transporter combines completed-file totals with the current file's partial byte
            // count into overall progress.
            ProgressTransporter transporter = new ProgressTransporter(progressDelegate, totalCount);
            GLog.Info("TransferFilesToDevice: transferring {0} files", transferObjects.Count);

            global::DorlerenMode.ProgressDelegate gmProgress = null;
            foreach (TransferObject transferObject in transferObjects)
            {
                GLog.Info("TransferFilesToDevice: transferring to: {0}", transferObject.DestinationPath);
                
                // Raw in-memory data is rejected; every item must have a source file path the
                // native link can open.
                if (transferObject.Type == TransferObject.SourceType.Data)
                {
                    throw new NotSupportedException("TransferFilesToDevice: Dorleren Mode does not support writing raw data to the device");
                }

                // Reset per file so the throttle window starts fresh for each item.
                m_lastReportedProgressTime = DateTime.Now;
                // The callback is built once and reused for later items; it captures the
                // transporter, which already tracks which file is current.
                gmProgress = gmProgress ?? ((sent, total) =>
                {
                    if (DateTime.Now.Subtract(m_lastReportedProgressTime).TotalMilliseconds > MaxProgressReportingRate)
                    {
                        m_lastReportedProgressTime = DateTime.Now;
                        transporter.NotifyPartialProgress(sent);
                    }
                });

                try
                {
                    // Only the first segment of the destination path selects the operation; later
                    // segments are ignored.
                    string[] directories = transferObject.DestinationPath.Split(Path.DirectorySeparatorChar);

                    // The firmware check is a substring test, so "xFIRMWARE_2" also matches and
                    // then fails the integer parse with a FormatException.
                    if (directories[0].Contains(Firmware))
                    {
                        // A segment of exactly "FIRMWARE_" leaves an empty string, which
                        // Convert.ToInt32 rejects with a FormatException.
                        var imageType = Convert.ToInt32(directories[0].Replace(Firmware, string.Empty));

                        m_ioLink.InstallFirmware(transferObject.SourcePath, imageType, gmProgress);

                        // Adds the full file size once the file is done, so overall progress stays
                        // correct even if the last partial callback was throttled away.
                        transporter.IncreaseCumulative(transferObject.GetSourceSize());
                        continue;
                    }

                    string dir = directories[0];

                    // Folder names are matched case-insensitively against the fixed names, unlike
                    // the case-sensitive firmware prefix.
                    if (dir.Equals(WorkoutsPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_ioLink.TransferWorkout(transferObject.SourcePath, gmProgress);

                        transporter.IncreaseCumulative(transferObject.GetSourceSize());
                        continue;
                    }

                    if (dir.Equals(GoalsPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_ioLink.TransferGoals(transferObject.SourcePath, gmProgress);

                        transporter.IncreaseCumulative(transferObject.GetSourceSize());
                        continue;
                    }

                    if (dir.Equals(CoursesPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_ioLink.TransferCourse(transferObject.SourcePath, gmProgress);

                        transporter.IncreaseCumulative(transferObject.GetSourceSize());
                        continue;
                    }

                    if (dir.Equals(ProfilePath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_ioLink.TransferUserProfile(transferObject.SourcePath, gmProgress);

                        transporter.IncreaseCumulative(transferObject.GetSourceSize());
                        continue;
                    }
                }
                catch (global::DorlerenMode.IoLinkTimeoutException)
                {
                    // ANT timeouts get their own exception type so callers can handle a dropped
                    // wireless link differently from a USB failure.
                    if (MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeAnt)
                    {
                        throw new AntConnectionFailedException("Ant Io Link Timeout");
                    }

                    throw new IOException("Io Link Timeout");
                }

                // Reached only when no branch above matched; an unrecognised destination aborts
                // the batch, leaving earlier items already sent.
                throw new ArgumentException(string.Format("TransferFilesToDevice: destination path is invalid: {0}", transferObject.DestinationPath));
            }
        }

        /// <summary>
        /// Delete the file located at path on the device's permanent storage
        /// </summary>
        /// <param name="path">The path to the file to delete</param>
        public void DeleteFileInternal(string path)
        {
            // A substring match, so any path containing "History" erases all history, whichever
            // file was named.
            if (path.Contains(HistoryPath))
            {
                // currently the delete function does not take a specific activity, and will remove all non stored activities
                m_ioLink.DeleteFitnessHistory();
                return;
            }
            
            throw new ArgumentException("DeleteFileInternal: only activity file deletion is supported for DorlerenMode");
        }

        /// <summary>
        /// Delete the file located at path on the device's SD card
        /// </summary>
        /// <param name="path">The path to the file to delete</param>
        public void DeleteFileSD(string path)
        {
            // No SD on DorlerenMode products
        }

        /// <summary>
        /// Deletes the directory located at path.
        /// </summary>
        /// <param name="path">The path to the directory to delete.</param>
        public void DeleteDirectoryInternal(string path)
        {
            // no support for this
        }

        /// <summary>
        /// Deletes the directory located at path on the device's SD card.
        /// </summary>
        /// <param name="path">The path to the directory to delete.</param>
        public void DeleteDirectorySD(string path)
        {
            // no support for this
        }

        /// <summary>
        /// Returns a boolean indicating whether the device can be programattically restarted.
        /// </summary>
        /// <returns>A value of true if the device can be programatically restarted; otherwise, false</returns>
        public bool CanRestartDevice()
        {
            return false;
        }

        /// <summary>
        /// Request that the device restart.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// The <see cref="RestartDevice"/> method is invoked on a device for
        /// which the <see cref="CanRestartDevice"/> method returns false.
        /// </exception>
        public void RestartDevice()
        {
            throw new NotSupportedException("Can't programmatically restart DorlerenMode devices");
        }

        /// <summary>
        /// Returns a stream to read the file located at path on the device's permanent storage.
        /// </summary>
        /// <param name="path">The path to the file to read.</param>
        /// <param name="progressDelegate">a delegate for progress updates to use when reading the file'.</param>
        /// <returns>
        /// A readonly stream to use to read from the file located at path on the device. The stream must
        /// be disposed after the file operations are complete.
        /// </returns>
        public Stream ReadFileInternal(string path, ProgressDelegate progressDelegate)
        {
            // Reads from the local cache, not the device, so the file must have been brought in by
            // EnumerateInternal first; otherwise FileStream throws FileNotFoundException.
            path = Path.Combine(m_deviceCachePath, path);
            return new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Returns a stream to read the file located at path on the device's SD card.
        /// </summary>
        /// <param name="path">The path to the file to read.</param>
        /// <returns>
        /// A readonly stream to use to read from the file located at path on the device. The stream must
        /// be disposed after the file operations are complete.
        /// </returns>
        public Stream ReadFileSD(string path)
        {
            // SD not supported
            return Stream.Null;
        }

        /// <summary>
        /// Returns the attributes of the file located at path on the device's permanent storage.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>An IOFileAttributes structure containing the attributes of the file.</returns>
        public IOFileAttributes GetFileAttributesInternal(string path)
        {
            // packaged the file path with the timestamp
            string fileName = Path.GetFileName(path);
            // First tries the timestamp in the activity file name, e.g. "2014-05-03-081500.fit"
            // becomes 08:15:00 UTC on that date.
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                // Replace removes every occurrence of the extension text, not only the trailing
                // one.
                string extension = Path.GetExtension(path);
                if (!string.IsNullOrEmpty(extension))
                {
                    fileName = fileName.Replace(extension, "");
                }
                DateTime creationTime;
                // AssumeUniversal treats the name as UTC; without AdjustToUniversal the parsed
                // value comes back as local time.
                if (DateTime.TryParseExact(fileName, "yyyy-MM-dd-HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out creationTime))
                {
                    return new IOFileAttributes(creationTime, false, 0, 0, 0);
                }
            }

            // if the above wasn't successful, try to get it off the disk 
            try
            {
                // Fallback is the cache file's creation time, in local time, which reflects when
                // it was downloaded rather than when the activity was recorded.
                var createTime = File.GetCreationTime(Path.Combine(m_deviceCachePath, path));
                return new IOFileAttributes(createTime, false, 0, 0, 0);
            }
            catch (Exception e)
            {
                GLog.Warning("Exception getting file attributes for file {0}. Exception: {1}", path, e.ToString());
                // Returns null rather than throwing, so callers must handle a missing attributes
                // object.
                return null;
            }
        }

        /// <summary>
        /// Returns the attributes of the file located at path on the device's SD card.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>An IOFileAttributes structure containing the attributes of the file.</returns>
        public IOFileAttributes GetFileAttributesSD(string path)
        {
            // no support for this
            return null;
        }

        /// <summary>
        /// Returns a boolean indicating whether the device can be programattically factory reset.
        /// </summary>
        /// <returns>A value of true if the device can be programatically factory reset; otherwise, false</returns>
        public bool CanFactoryReset()
        {
            return false;
        }

        /// <summary>
        /// Request that the device factory reset.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// The <see cref="FactoryReset"/> method is invoked on a device for
        /// which the <see cref="CanFactoryReset"/> method returns false.
        /// </exception>
        public void FactoryReset()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// These helpers append a trailing separator so the result always denotes a folder, e.g.
        /// "C:\tmp\History\".
        /// </summary>
        private string DorlerenModePathCombine(string path1, string path2)
        {
            var combinedPath = Path.Combine(path1, path2);
            return combinedPath + Path.DirectorySeparatorChar;
        }

        private string DorlerenModePathCombine(string path1, string path2, string path3)
        {
            var combinedPath = Path.Combine(path1, path2, path3);
            return combinedPath + Path.DirectorySeparatorChar;
        }

        private string DorlerenModePathCombine(string path1, string path2, string path3, string path4)
        {
            var combinedPath = Path.Combine(path1, path2, path3, path4);
            return combinedPath + Path.DirectorySeparatorChar;
        }

        private string DorlerenModePathCombine(string[] paths)
        {
            var combinedPath = Path.Combine(paths);
            return combinedPath + Path.DirectorySeparatorChar;
        }
    }
}
