/*
 * Runs a sync upload for one device in phases. It asks the server which data types to take, finds
 * matching files on the device's internal storage and SD card, and copies them into an Upload
 * folder under the device's sync path. It then posts each file to the upload locations the server
 * named. Each OnContinue call runs the step chosen by m_phase, and CurrentResourceLocks changes
 * with the phase, announced through ResourceLocksChanged. Per-file progress goes into the
 * CoreSyncStatusDto passed to the constructor, and the sync manager is updated after each change.
 * Unique ids of uploaded weight and blood-pressure files are kept in CompletedUploads.xml so later
 * syncs skip them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Collections;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Operation;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Operations
{
    /// <summary>
    /// An IGOperation whose state survives between OnContinue calls. The IGSerializable part
    /// persists only UploadRecords.
    /// </summary>
    public class SyncUploadOperation : IGOperation, IGSerializable
    {
        /// <summary>
        /// Replaced with a fresh instance from CoreDeviceManager at the start of each OnContinue,
        /// and again in Copy and Upload. This keeps MountPoint in step with whether the device is
        /// currently attached.
        /// </summary>
        private CoreDevice m_device;
        /// <summary>
        /// Starts at GetUnitUploadSettings and moves forward through CheckDevice, Copy and Upload;
        /// no step sets it back. CopyProgressDelegate also reads it to decide what a progress
        /// callback means.
        /// </summary>
        private OpPhase m_phase;
        /// <summary>
        /// The server's answer from the first phase. Its DataTypes drive the file search, and each
        /// data type's UploadLocations drive the upload.
        /// </summary>
        private GetUnitUploadSettingsResponse m_response;
        /// <summary>
        /// Smooths the transfer speed across progress callbacks. It is cleared at the start of each
        /// file copy.
        /// </summary>
        private readonly SampleBuffer m_speedBuffer = new SampleBuffer();
        /// <summary>
        /// The status entry of the file currently being copied or uploaded. CopyProgressDelegate
        /// writes into this object, which is also in m_syncStatus.Files.
        /// </summary>
        private CoreSyncFileStatusDto m_currentFileStatus;
        /// <summary>
        /// Shared with the caller and passed to the sync manager on each update. Its Files list
        /// holds the same status objects as the entries in Files.
        /// </summary>
        private readonly CoreSyncStatusDto m_syncStatus;
        /// <summary>
        /// Byte count and time of the previous progress callback, reset per file; the speed is the
        /// difference to the next callback.
        /// </summary>
        private long m_lastTransferBytes = 0;
        private DateTime m_lastTransferDate;
        /// <summary>
        /// Becomes true once any blood-pressure upload fails and stays true. After that, the
        /// remaining blood-pressure files in Upload are failed without being sent.
        /// </summary>
        private bool m_hasError;

        /// <summary>
        /// One key per unit, e.g. unit 1234 gives "Sync_Upload_1234". It is also stamped into every
        /// file status as OperationKey.
        /// </summary>
        public string Key
        {
            get { return string.Format("Sync_Upload_{0}", m_device.UnitId); }
        }

        public IGOperationProgress Progress
        {
            // A new FileOpProgress is returned on every read; progress for this operation is
            // reported through m_syncStatus instead.
            get { return new FileOpProgress(); }
        }

        /// <summary>
        /// Built fresh on each read from the current phase, so a change of m_phase only takes
        /// effect for the scheduler after OnResourceLocksChanged is raised.
        /// </summary>
        public List<string> CurrentResourceLocks
        {
            get
            {
                var locks = new List<string>();
                switch (m_phase)
                {
                    // The settings request needs the network, and the upload lock for this unit is
                    // held from the start.
                    case OpPhase.GetUnitUploadSettings:
                        locks.Add(CoreSyncManager.ResourceLock_Network);
                        locks.Add(string.Format(CoreSyncManager.ResourceLock_Upload, m_device.UnitId));
                        break;

                    // Enumeration and copying hold the unit's upload and device locks. AntFS and
                    // MassStorage mount points also take the shared ANT lock.
                    case OpPhase.CheckDevice:
                    case OpPhase.Copy:
                        locks.Add(string.Format(CoreSyncManager.ResourceLock_Upload, m_device.UnitId));
                        var lockString = string.Format(CoreSyncManager.ResourceLock_Device, m_device.UnitId);
                        locks.Add(lockString);

                        if (m_device.MountPoint != null &&
                            (m_device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS ||
                             m_device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.MassStorage))
                        {
                            locks.Add(CoreSyncManager.ResourceLock_ANT);
                        }

                        break;

                    // During upload only the network is held, so the device is free once copying
                    // is done.
                    case OpPhase.Upload:
                        locks.Add(CoreSyncManager.ResourceLock_Network);
                        break;
                }
                return locks;
            }
        }

        public event IGOperationResourceLocksChangedHandler ResourceLocksChanged;

        private void OnResourceLocksChanged()
        {
            // The handler is copied to a local first so that a subscriber removing itself between
            // the null check and the call cannot cause a null invocation.
            var handler = ResourceLocksChanged;
            if (handler != null)
            {
                handler(this);
            }
        }

        public event IGOperationProgressHandler ProgressChanged;

        public CoreSyncType Type
        {
            get { return CoreSyncType.SyncUpload; }
        }

        public CoreDevice Device
        {
            get { return m_device; }
        }

        private List<SyncUploadFile> Files { get; set; }

        private HashSet<string> UploadRecords { get; set; }

        private List<string> OtherNewFiles { get; set; }

        /// <summary>
        /// Values are in the order the operation passes through them, starting at 0.
        /// </summary>
        public enum OpPhase
        {
            GetUnitUploadSettings = 0, CheckDevice, Copy, Upload,
        }

        public event IGOperationFinishedHandler Finished;

        /// <summary>
        /// Ends the operation. LastSyncTime is set only when no error is passed in and no queued
        /// file carries an error; an empty Files list counts as error-free. Upload records are
        /// saved and every file status is marked Finished whether or not an error occurred.
        /// Finished is raised last, with the error.
        /// </summary>
        private void OnFinished(Exception error = null)
        {
            if (error == null)
            {
                var hasError = Files.Any(x => x.FileStatus.Error != null);
                if (!hasError)
                {
                    var device = CoreDeviceManager.Instance.GetDevice(m_device.UnitId);
                    device.LastSyncTime = DateTime.Now;
                }
            }

            // Written even on failure, so records added or removed during this run are kept for
            // the next one.
            this.SerializeToFile("CompletedUploads", GPath.SafeCombine(m_device.SyncPath, "CompletedUploads.xml"));

            // Every entry is forced to Finished, including files that were never reached because
            // of an early failure.
            foreach (var state in m_syncStatus.Files)
            {
                state.State = CoreSyncFileState.Finished;
            }

            m_syncStatus.State = CoreSyncState.Finished;
            GLog.Info("Sync upload finished for device {0}", Device.UnitId);

            var handler = Finished;
            if (handler != null)
            {
                handler(this, error);
            }
        }

        public event EventHandler TransferComplete;

        /// <summary>
        /// Raised once the device is no longer needed: after Copy, or when there is nothing to
        /// copy.
        /// </summary>
        private void OnTransferComplete()
        {
            var handler = TransferComplete;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        /// <summary>
        /// The operation starts in the settings phase. Stored upload records are loaded from
        /// CompletedUploads.xml in the sync path before any phase runs, so Deserialize replaces the
        /// empty set made just above.
        /// </summary>
        public SyncUploadOperation(CoreDevice device, CoreSyncStatusDto status)
        {
            m_device = device;
            m_phase = OpPhase.GetUnitUploadSettings;
            m_syncStatus = status;
            Files = new List<SyncUploadFile>();
            UploadRecords = new HashSet<string>();
            OtherNewFiles = new List<string>();
            this.DeserializeFromFile("CompletedUploads", GPath.SafeCombine(m_device.SyncPath, "CompletedUploads.xml"));
            m_syncStatus.State = CoreSyncState.Preparing;
        }

        /// <summary>
        /// Entry point for each step. It refreshes the device from the manager, then runs the step
        /// for the current phase. CheckDevice can run Copy in the same call, but
        /// GetUnitUploadSettings and Copy only advance m_phase and return.
        /// </summary>
        public void OnContinue()
        {
            using (var scope = new GLogScope())
            {
                CoreDevice device;
                // If the unit has been removed from the manager, the whole operation ends with an
                // error instead of running the phase.
                if (!CoreDeviceManager.Instance.TryGetDevice(m_device.UnitId, out device))
                {
                    var error = string.Format("Device {0} no longer exists.", m_device.UnitId);
                    GLog.Error(error);
                    OnFinished(new Exception(error));
                    return;
                }

                this.m_device = device;

                switch (m_phase)
                {
                    case OpPhase.GetUnitUploadSettings:
                        GetUnitUploadSettings();
                        break;
                    case OpPhase.CheckDevice:
                        CheckDeviceForUploads();
                        break;
                    case OpPhase.Copy:
                        Copy();
                        break;
                    // Matching runs first, so weight files the server already knows are marked
                    // Finished before Upload walks the list.
                    case OpPhase.Upload:
                        CheckForMatches();
                        Upload();
                        break;
                }
            }
        }

        public void OnCancel()
        {
        }

        /// <summary>
        /// Only the upload record ids are written, as a list under "CompletedUploads_v2"; files and
        /// phase are not persisted.
        /// </summary>
        public XElement Serialize(string elementName)
        {
            var xElem = new XElement(elementName);
            xElem.AddList("CompletedUploads_v2", UploadRecords.ToList());
            return xElem;
        }

        /// <summary>
        /// A missing list gives an empty set, and duplicate ids in the stored list collapse into
        /// one.
        /// </summary>
        public void Deserialize(XElement xml)
        {
            var list = xml.ParseListAnyNS<string>("CompletedUploads_v2", "") ?? new List<string>();
            UploadRecords = new HashSet<string>(list);
        }

        /// <summary>
        /// Fetches the device's upload settings. On success it only advances to CheckDevice and
        /// announces the new locks; the device check waits for the next OnContinue. On failure the
        /// operation finishes with the exception and the phase stays unchanged.
        /// </summary>
        private void GetUnitUploadSettings()
        {
            using (var lScope = new GLogScope())
            {
                try
                {
                    m_syncStatus.State = CoreSyncState.Preparing;
                    lScope.Log("Getting sync upload settings for device {0}", this.m_device.UnitId);
                    var requestDelegate = new GetUnitUploadSettingsDelegate(this.m_device);
                    var request = new CoreServerRequest<GetUnitUploadSettingsResponse>(requestDelegate);
                    this.m_response = request.PerformRequest();
                    this.m_phase = OpPhase.CheckDevice;
                    this.OnResourceLocksChanged();
                } catch (Exception e)
                {
                    GLog.Error("Failed to get sync upload settings for device {0}", this.m_device.UnitId);
                    GLog.Error(e);
                    this.OnFinished(e);
                }
            }
        }

        /// <summary>
        /// Builds Files and OtherNewFiles from the device contents, then either moves on to Copy in
        /// the same call or finishes when nothing is queued.
        /// </summary>
        private void CheckDeviceForUploads()
        {
            using (var lLog = new GLogScope())
            {
                // A detached device returns without finishing or changing phase, so the next
                // OnContinue checks again.
                if (this.m_device.MountPoint == null)
                {
                    lLog.Log("Device {0} is not attached. Aborting upload check.", this.m_device.UnitId);
                    return;
                }

                // Without any data type there is nothing to look for. The operation ends without
                // error, and TransferComplete is raised first so listeners see the transfer end
                // before Finished.
                if (this.m_response == null || this.m_response.DataTypes == null ||
                    !this.m_response.DataTypes.Any())
                {
                    GLog.Warning("No files will be uploaded for device {0}. No data types were specified.",
                        m_device.UnitId);

                    OnTransferComplete();
                    OnFinished();
                    return;
                }

                lLog.Log("Looking for upload files for device {0}", this.m_device.UnitId);

                IEnumerable<string> internalFileList;
                // The SD list stays empty unless the SD directory exists on the mount point.
                IEnumerable<string> sdFileList = new List<string>();

                try
                {
                    // The progress callback is passed here so that CopyProgressDelegate can report
                    // enumeration progress on DorlerenModeUsb and MassStorage devices while the
                    // phase is still CheckDevice.
                    internalFileList = CoreDeviceIO.Instance.EnumerateInternal(this.m_device.MountPoint, null, true,
                        CopyProgressDelegate);

                    if (CoreDeviceIO.Instance.DirectoryExistsSD(this.m_device.MountPoint, null))
                    {
                        sdFileList = CoreDeviceIO.Instance.EnumerateSD(this.m_device.MountPoint, null, true);
                    }
                }
                catch (IOException e)
                {
                    GLog.Warning("Could not upload files for device {0}. Failed to enumerate files. Exception: {1}",
                        m_device.UnitId, e);
                    OnFinished(e);
                    return;
                }
                catch (UnauthorizedAccessException e)
                {
                    GLog.Warning("Could not upload files for device {0}. Failed to enumerate files. Exception: {1}",
                        m_device.UnitId, e);
                    OnFinished(e);
                    return;
                }

                var foundFiles = new HashSet<string>();

                foreach (var uploadType in this.m_response.DataTypes)
                {
                    // If the device has its own data type with the server's name, it is used
                    // alone. Otherwise the server's ExpectedSources are converted and each one is
                    // searched.
                    var expectedTypes = new List<CoreDeviceDataTypeDto>();
                    var standardUploadType = this.m_device.DataTypes.FirstOrDefault(x => x.Name == uploadType.DataTypeName);
                    if (standardUploadType == null)
                    {
                        expectedTypes.AddRange(uploadType.ExpectedSources.Select(x => x.ConvertToDataTypeDto()));
                    } else
                    {
                        expectedTypes.Add(standardUploadType);
                    }

                    foreach (var expectedType in expectedTypes)
                    {
                        lLog.Log("Looking for files for data type {0}", uploadType.DataTypeName);
                        try
                        {
                            // The internal-storage matches are kept in foundFiles for the AntFS
                            // scan below; the SD matches only go into Files.
                            foundFiles = this.ProcessFilesToUpload(uploadType, expectedType, internalFileList, false);
                            this.ProcessFilesToUpload(uploadType, expectedType, sdFileList, true);
                        }
                        catch (IOException e)
                        {
                            GLog.Error("Error looking for upload files");
                            GLog.Error(e);
                            // For the mobile app market segment an I/O error stops the whole
                            // operation. For other segments it is logged and the search goes on
                            // with the next type.
                            if (this.m_device.MarketSegment == CoreMarketSegment.MobileApp)
                            {
                                OnFinished(e);
                                return;
                            }
                        }

                        // iOS and Android rarely provide a file datatype in uploadType, only a FitName.
                        // For these devices, also look for files using the FitName to FitDataType table.
                        var fitTypeEntry = Constants.FitDataTypes.Values.FirstOrDefault(x => x.FitName == uploadType.DataTypeName);

                        // For weight and blood-pressure types, files already waiting in the local
                        // Upload folder from an earlier run are queued as well.
                        if (fitTypeEntry != null)
                        {
                            if (fitTypeEntry.FitType == FitDataType.Weight || fitTypeEntry.FitType == FitDataType.BloodPressure)
                            {
                                this.FindPendingUploadFiles(uploadType);
                            }
                        }

                        // non-ftk importers => pending upload files
                        if (uploadType.DataTypeName.Equals("FitnessHistory"))
                        {
                            // FitnessHistory is treated the same way, by collecting files already
                            // waiting in the local Upload folder.
                            this.FindPendingUploadFiles(uploadType);
                        }
                    }
                }

                // On AntFS, device files not claimed by any data type are collected in
                // OtherNewFiles if they are new and their SubType is not 1. A file whose
                // attributes throw an IOException is still collected.
                if (this.m_device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS)
                {
                    foreach (var file in internalFileList)
                    {
                        if (!foundFiles.Contains(file))
                        {
                            // this isn't a currently known file type
                            try
                            {
                                var attributes = CoreDeviceIO.Instance.GetFileAttributesInternal(this.m_device.MountPoint, file);
                                if (attributes == null)
                                {
                                    GLog.Warning("Failed to read file attributes for file {0}.", file);
                                    continue;
                                }

                                if (!attributes.IsNew)
                                {
                                    continue;
                                }

                                if (attributes.SubType == 1)
                                {
                                    continue;
                                }
                            }
                            catch (IOException e)
                            {
                                GLog.Warning("Failed to read file attributes for file {0}. Exception: {1}", file, e);
                            }

                            this.OtherNewFiles.Add(file);
                            GLog.Info("New Ant File not needed {0}", file);
                        }
                    }
                }

                // Copying starts right away in this call when either list has entries; otherwise
                // the transfer and the operation end here without error.
                if (this.Files.Any() || this.OtherNewFiles.Any())
                {
                    this.m_phase = OpPhase.Copy;
                    this.Copy();
                }
                else
                {
                    GLog.Info("No Files to transfer");
                    this.OnTransferComplete();
                    this.OnFinished();
                }
            }
        }

        /// <summary>
        /// Queues the files in fileList that match dataType, and returns the device paths that were
        /// queued. Files whose attributes or size cannot be read are skipped. Files already in
        /// UploadRecords are not queued; instead, internal files are deleted from the device when
        /// the device requires explicit deletion.
        /// </summary>
        private HashSet<string> ProcessFilesToUpload(UploadSettingsDataType uploadType, CoreDeviceDataTypeDto dataType, IEnumerable<string> fileList, bool sd)
        {
            var result = new HashSet<string>();

            foreach (var file in fileList)
            {
                IOFileAttributes attributes = null;

                try
                {
                    if (sd)
                    {
                        attributes = CoreDeviceIO.Instance.GetFileAttributesSD(this.m_device.MountPoint, file);
                    }
                    else
                    {
                        attributes = CoreDeviceIO.Instance.GetFileAttributesInternal(this.m_device.MountPoint, file);
                    }
                }
                catch (IOException e)
                {
                    GLog.Error("Failed to read file attributes for file {0}.", file);
                    GLog.Error(e);
                    continue;
                }

                if (attributes == null)
                {
                    GLog.Error("Failed to get attributes for file {0}", file);
                    continue;
                }

                // On AntFS the match is by FIT subtype name: SubType 4 must match a data type
                // named "FIT_TYPE_4", ignoring case. Other storage types match by folder,
                // extension and base name.
                if (m_device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS)
                {
                    if (!dataType.Name.EqualsIgnoreCase(string.Format("FIT_TYPE_{0}", attributes.SubType)))
                    {
                        continue;
                    }
                }
                else if (!this.MatchesDataType(file, dataType))
                {
                    continue;
                }

                // The server's type name is looked up in the FIT table, then in the TCX table. A
                // TCX entry is stored in the same variable, and its FitType later becomes the
                // status Type.
                var fitTypeEntry = Constants.FitDataTypes.Values.FirstOrDefault(x => x.FitName == uploadType.DataTypeName);

                if (fitTypeEntry == null)
                {
                    var tcxTypeEntry = Constants.TcxDataTypes.Values.FirstOrDefault(x => x.TcxName == uploadType.DataTypeName);
                    if (tcxTypeEntry != null)
                    {
                        fitTypeEntry = tcxTypeEntry;
                    }
                }

                var fileName = Path.GetFileName(file);
                if (this.m_device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS)
                {
                    // Only new files are taken on ANT mass storage, except for singleton types,
                    // which are taken again on every sync. An upload type with no FIT or TCX
                    // table entry is treated as not a singleton.
                    if ((fitTypeEntry == null || !this.IsSingletonFile(fitTypeEntry.FitType)) && !attributes.IsNew)
                    {
                        continue;
                    }

                    // Generate unique names using the file timestamps.
                    fileName = attributes.CreationDate.Ticks.ToString(CultureInfo.InvariantCulture) + attributes.FileNumber;
                }

                // The display name is the creation date and time in the current culture's short
                // formats, joined by a space.
                var dateString = new StringBuilder();
                dateString.Append(attributes.CreationDate.ToShortDateString());
                dateString.Append(" ");
                dateString.Append(attributes.CreationDate.ToShortTimeString());
                var uploadFolder = GPath.SafeCombine(this.m_device.SyncPath, "Upload");
                // The local copy goes to <SyncPath>/Upload/<DataTypeName>/<fileName>.
                // FindPendingUploadFiles scans the same folder.
                var filePath = GPath.SafeCombine(uploadFolder, uploadType.DataTypeName, fileName);

                long totalKb = 0;
                try
                {
                    if (sd)
                    {
                        totalKb = CoreDeviceIO.Instance.FileSizeSD(this.m_device.MountPoint, file);
                    }
                    else
                    {
                        totalKb = CoreDeviceIO.Instance.FileSizeInternal(this.m_device.MountPoint, file);
                    }
                }
                catch (IOException e)
                {
                    GLog.Error("Error checking file size: {0}", file);
                    GLog.Error(e);
                    continue;
                }

                // New entries wait in the Copying phase. Type is set just below, falling back to
                // FitDataType.Invalid when neither table knows the server's type name.
                var status = new CoreSyncFileStatusDto
                {
                    DisplayName = dateString.ToString(),
                    OperationKey = Key,
                    State = CoreSyncFileState.Waiting,
                    Phase = CoreSyncFilePhase.Copying,
                    TotalKB = totalKb
                };
                status.Type = fitTypeEntry != null ? fitTypeEntry.FitType : FitDataType.Invalid;

                // The hash of the copy left by an earlier run at the same path. Upload compares it
                // with the new copy to skip unchanged files; it stays empty when no copy exists.
                var oldMd5 = string.Empty;
                if (File.Exists(filePath))
                {
                    oldMd5 = GFile.GetMd5(filePath, true);
                }

                var uploadFile = new SyncUploadFile
                {
                    FileStatus = status,
                    DevicePath = file,
                    IsFromSD = sd,
                    ComputerPath = filePath,
                    DataType = uploadType,
                    OldMd5 = oldMd5,
                    UniqueId = fileName
                };

                // Already-uploaded ids are not queued again. SD files are left on the card. An
                // internal file is deleted only when the device requires explicit deletion, and
                // its record is dropped once the file is gone, because the id should not come
                // back.
                if (UploadRecords.Any(x => x == uploadFile.UniqueId))
                {
                    if (sd)
                    {
                        GLog.Info("File {0} has already been uploaded, but sd card files should not be deleted.",
                            Path.GetFileName(uploadFile.DevicePath));
                    } else
                    {
                        if (this.m_device.RequiresExplicitFileDelete)
                        {
                            try
                            {
                                CoreDeviceIO.Instance.DeleteFileInternal(this.m_device.MountPoint, uploadFile.DevicePath);
                                this.UploadRecords.Remove(uploadFile.UniqueId);
                                GLog.Info("Deleted File #{0} ({1})", Path.GetFileName(uploadFile.DevicePath), uploadFile.UniqueId);
                            }
                            catch (Exception e)
                            {
                                GLog.Error("Error deleting {0} from device.", Path.GetFileName(uploadFile.DevicePath));
                                GLog.Error(e);
                            }
                        }
                        else
                        {
                            GLog.Info("File {0} has already been uploaded, but the device settings indicate the file should not be deleted.",
                                Path.GetFileName(uploadFile.DevicePath));
                        }
                    }
                } else
                {
                    // actually add the file to the list of files to be uploaded
                    this.m_syncStatus.Files.Add(status);
                    // The same status object goes into both lists, so updates made through Files
                    // show up in m_syncStatus.
                    this.Files.Add(uploadFile);
                    result.Add(file);
                    GLog.Info("File to transfer {0} -> {1} (type {2})", Path.GetFileName(uploadFile.DevicePath),
                        Path.GetFileName(uploadFile.ComputerPath), uploadType.DataTypeName);
                }
            }

            return result;
        }

        /// <summary>
        /// Queues files left in &lt;SyncPath&gt;/Upload/&lt;type&gt; that Files does not already
        /// hold, compared by full path ignoring case. These get an empty DevicePath, so Copy skips
        /// them and Upload sends the local file. Their UniqueId is the file name, their progress
        /// phase is None and their TotalKB is 0.
        /// </summary>
        private void FindPendingUploadFiles(UploadSettingsDataType dataType)
        {
            var typePath = GPath.SafeCombine(m_device.SyncPath, "Upload", dataType.DataTypeName);
            if (!Directory.Exists(typePath)) return;

            foreach (var file in Directory.GetFiles(typePath))
            {
                if (!Files.Any(x => x.ComputerPath.EqualsIgnoreCase(file)))
                {
                    var time = File.GetCreationTime(file);
                    var dateString = new StringBuilder();
                    dateString.Append(time.ToShortDateString());
                    dateString.Append(" ");
                    dateString.Append(time.ToShortTimeString());

                    var status = new CoreSyncFileStatusDto
                    {
                        DisplayName = dateString.ToString(),
                        OperationKey = Key,
                        State = CoreSyncFileState.Waiting,
                        Phase = CoreSyncFilePhase.None,
                        TotalKB = 0
                    };
                    // The status type comes from the FIT table entry for the server's type name,
                    // or is FitDataType.Invalid when there is none.
                    status.Type = Constants.FitDataTypes.Values.FirstOrDefault(x => x.FitName == dataType.DataTypeName) != null
                        ? Constants.FitDataTypes.Values.FirstOrDefault(x => x.FitName == dataType.DataTypeName).FitType
                        : FitDataType.Invalid;
                    var uploadFile = new SyncUploadFile
                    {
                        FileStatus = status, DevicePath = string.Empty, IsFromSD = false, ComputerPath = file, DataType = dataType, OldMd5 = string.Empty, UniqueId = Path.GetFileName(file),
                    };
                    this.m_syncStatus.Files.Add(status);
                    this.Files.Add(uploadFile);
                    GLog.Info("Added pending file to uploads {0}", Path.GetFileName(file));
                }
            }
        }

        /// <summary>
        /// Copies each queued device file to its local path, then reads the other new AntFS files.
        /// It moves to the Upload phase and releases the device locks. A detached device ends the
        /// operation with an error before anything is copied.
        /// </summary>
        private void Copy()
        {
            using (var l = new GLogScope())
            {
                m_device = CoreDeviceManager.Instance.GetDevice(m_device.UnitId);

                if (m_device.MountPoint == null)
                {
                    l.Log("Device is not attached. Aborting sync: {0}", Key);
                    OnFinished(new InvalidOperationException("Unable to transfer - device is not attached."));
                    return;
                }
                m_syncStatus.State = CoreSyncState.Transferring;
                CoreSyncManager.Instance.UpdateSyncStatus(this.Device.UnitId, m_syncStatus);

                foreach (var file in Files)
                {
                    // Pending local files (empty DevicePath) and files already marked Finished are
                    // not copied.
                    if (!string.IsNullOrEmpty(file.DevicePath) &&
                        file.FileStatus.State != CoreSyncFileState.Finished)
                    {
                        m_currentFileStatus = file.FileStatus;
                        m_currentFileStatus.State = CoreSyncFileState.Running;
                        // Speed tracking restarts for each file, so the first callback measures
                        // from the start of this file.
                        m_lastTransferDate = DateTime.UtcNow;
                        m_lastTransferBytes = 0;
                        m_speedBuffer.Clear();
                        try
                        {
                            // create the parent directory if it doesn't exist
                            GDirectory.EnsureExists(PathType.File, file.ComputerPath);

                            if (file.IsFromSD)
                            {
                                // SD files are read without a progress callback, so their status
                                // jumps straight to the halfway mark when the copy ends.
                                using (var source = CoreDeviceIO.Instance.ReadFileSD(m_device.MountPoint, file.DevicePath))
                                using (var dest = File.Create(file.ComputerPath))
                                {
                                    source.CopyTo(dest);
                                }
                            }
                            else
                            {
                                using (var source = CoreDeviceIO.Instance.ReadFileInternal(m_device.MountPoint, file.DevicePath, CopyProgressDelegate))
                                using (var dest = File.Create(file.ComputerPath))
                                {
                                    source.CopyTo(dest);
                                }
                            }
                            // Copying is counted as the first half of a file's progress; Upload
                            // sets 1.0. The file then waits in no phase until the upload step.
                            m_currentFileStatus.Progress = 0.5;
                            m_currentFileStatus.Phase = CoreSyncFilePhase.None;
                            m_currentFileStatus.State = CoreSyncFileState.Waiting;
                            CoreSyncManager.Instance.UpdateSyncStatus(this.Device.UnitId, m_syncStatus);
                        }
                        catch (IOException e)
                        {
                            GLog.Error("Error copying file {0} from device.", file.DevicePath);
                            GLog.Error(e);
                            // A failed copy marks the file Finished with an error, so Upload skips
                            // sending it. For a blood-pressure file, every blood-pressure file in
                            // the list is failed as well, including ones already copied.
                            m_currentFileStatus.Error = new CoreException(e);
                            m_currentFileStatus.State = CoreSyncFileState.Finished;
                            if (file.FileStatus.Type == FitDataType.BloodPressure)
                            {
                                // if one BP file ends up failing, all BP files are set to failed
                                GLog.Warning("FIT_TYPE_32 file failed transfer, setting all FIT_TYPE_32 files to failed.");
                                foreach (var bpFile in this.Files.Where(x => x.FileStatus.Type == FitDataType.BloodPressure))
                                {
                                    bpFile.FileStatus.Error = new CoreException("SyncUploadOperationException",
                                        "File set to failed due to transfer failure for other FIT_TYPE_32 file.");
                                    bpFile.FileStatus.State = CoreSyncFileState.Finished;
                                    bpFile.FileStatus.Progress = 1.0;
                                }
                            }

                            CoreSyncManager.Instance.UpdateSyncStatus(this.Device.UnitId, m_syncStatus);
                        }
                    }
                }

                // Each other new AntFS file is read off the device into a new temporary file. Read
                // errors are logged and do not stop the step.
                foreach (var uploadFile in OtherNewFiles)
                {
                    try
                    {
                        using (var source = CoreDeviceIO.Instance.ReadFileInternal(m_device.MountPoint, uploadFile, null))
                        using (var dest = File.Create(Path.GetTempFileName()))
                        {
                            source.CopyTo(dest);
                        }
                    }
                    catch (IOException e)
                    {
                        GLog.Warning("Error reading off other new file: {0}", uploadFile);
                        GLog.Error(e);
                    }
                }

                // Cleared so the same files are not read again.
                OtherNewFiles.Clear();

                // The phase moves to Upload before the events are raised, so the lock list
                // reported to listeners is already the network-only one.
                m_phase = OpPhase.Upload;
                OnTransferComplete();
                OnResourceLocksChanged();
            }
        }

        /// <summary>
        /// Progress callback from the device reads. During CheckDevice on DorlerenModeUsb or
        /// MassStorage devices, it reports enumeration progress as the sync's TotalProgress. During
        /// Copy, it updates the current file's progress, speed and size. In any other phase it does
        /// nothing.
        /// </summary>
        private void CopyProgressDelegate(long bytesSent, long total)
        {
            if (m_phase == OpPhase.CheckDevice && (m_device.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeUsb || m_device.DeviceStorageType == DeviceMountPoint.StorageType.MassStorage))
            {
                m_syncStatus.State = CoreSyncState.Transferring;

                // Both values are cut to whole kilobytes before dividing. For example, 512000 of
                // 2048000 bytes gives 500/2000 = 0.25, and a total of 0 gives 0.
                var progress = total == 0 ? 0 : (double)(bytesSent / 1024) / (double)(total / 1024);
                m_syncStatus.TotalProgress = progress;
                GLog.Debug("{0} - DorlerenMode Enumeration progress: {1}%", Key, progress);
                CoreWcfService.Instance.OnSyncStatusChanged(m_device.UnitId, m_syncStatus);
                return;
            }

            if (m_phase != OpPhase.Copy)
            {
                return;
            }

            // The speed sample is the change in bytes divided by the seconds since the previous
            // callback, or since the file started. The buffer's average is then converted to
            // kilobytes per second.
            var now = DateTime.UtcNow;
            var elapsed = now - m_lastTransferDate;
            var changeBytes = bytesSent - m_lastTransferBytes;
            var speed = changeBytes / elapsed.TotalSeconds;
            m_speedBuffer.AddSample(speed);

            var speedKBytesPerSec = m_speedBuffer.Average / 1024;

            m_lastTransferDate = now;
            m_lastTransferBytes = bytesSent;

            var sent = bytesSent / 1024;
            var totalKB = total / 1024;

            // Copy progress is scaled into the first half: 300 KB of 1200 KB gives 0.25, and the
            // file shows 0.125.
            var progress2 = totalKB == 0 ? 0 : (double)sent / (double)totalKB;

            GLog.Debug("{0} - Transfer progress: {1}KB / {2}KB, {3}KB/s", Key, sent, totalKB, speedKBytesPerSec);

            m_currentFileStatus.Progress = (progress2 * 0.5);
            m_currentFileStatus.SpeedKBPS = speedKBytesPerSec;
            // TotalKB is replaced by the total the device reports, in whole kilobytes.
            m_currentFileStatus.TotalKB = totalKB;

            CoreSyncManager.Instance.UpdateSyncStatus(this.Device.UnitId, m_syncStatus);
        }

        /// <summary>
        /// Weight files not yet Finished get a start time: from Activities/Activity/Id in a .tcx
        /// file, or from FitFileIdParser otherwise. The start times are sent to the server in one
        /// request. Matches the server reports as not new are marked Finished, so Upload treats
        /// them as done and does not send them.
        /// </summary>
        private void CheckForMatches()
        {
            m_syncStatus.State = CoreSyncState.Transferring;

            var typePaths = new List<string>();

            var filesNeedingId = this.Files.Where(x => x.FileStatus.Type == FitDataType.Weight && !(x.FileStatus.State == CoreSyncFileState.Finished));
            // Read the start time of each file for the matches.
            foreach (var file in filesNeedingId)
            {
                // A .tcx file that fails to load or lacks any of the nested elements is skipped
                // silently, keeps no StartTime and is uploaded as usual.
                if (Path.GetExtension(file.ComputerPath).EqualsIgnoreCase(".tcx"))
                {
                    XElement tcxxElem = null;
                    try
                    {
                        tcxxElem = XElement.Load(file.ComputerPath);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    if (tcxxElem == null)
                        continue;

                    var activitiesElem = tcxxElem.ElementAnyNS("Activities");
                    if (null == activitiesElem)
                        continue;

                    var activityElem = activitiesElem.ElementAnyNS("Activity");
                    if (null == activityElem)
                        continue;

                    var idElem = activityElem.ElementAnyNS("Id");
                    if (null == idElem)
                        continue;

                    var possibleStartTime = idElem.Value;
                    if (string.IsNullOrEmpty(possibleStartTime))
                        continue;

                    file.StartTime = possibleStartTime;
                    typePaths.Add(possibleStartTime);
                }
                else
                {
                    var fit = new FitFileIdParser(file.ComputerPath);
                    var possibleStartTime = fit.StartTime;

                    if (string.IsNullOrEmpty(possibleStartTime))
                        continue;

                    file.StartTime = possibleStartTime;
                    typePaths.Add(possibleStartTime);
                }
            }

            // If there were no files that had times, skip the matching
            if (!typePaths.Any())
                return;

            // If the match request fails, it is logged and no file is marked; all weight files are
            // then uploaded.
            MatchesResponse response = new MatchesResponse();
            try
            {
                var requestDelegate = new GetMatchesDelegate(this.m_device, typePaths);
                var request = new CoreServerRequest<MatchesResponse>(requestDelegate);
                response = request.PerformRequest();
            }
            catch (Exception e)
            {
                GLog.Error("Failed to get matches for device {0}", this.m_device.UnitId);
                GLog.Error(e);
                return;
            }

            // Matches are keyed by the start time sent in the request. Only entries whose IsNew is
            // false mark a file as already known.
            var preMatched = (response.Matches.Where(x => !x.Value.IsNew));
            foreach (var item in preMatched)
            {
                // Mark matched files as completed, which causes the file to be ignored.
                var startTime = item.Key;
                var fileToBePutInCompleteState = this.Files.FirstOrDefault(x => x.StartTime == startTime);
                fileToBePutInCompleteState.FileStatus.State = CoreSyncFileState.Finished;
            }
        }

        /// <summary>
        /// Sends each file in UniqueId order. Blood-pressure files are failed after an earlier
        /// blood-pressure failure. Finished files are only post-processed. Unchanged files of other
        /// types are skipped. Every other file is posted to each of its upload locations, and the
        /// operation finishes with the last error seen, or null.
        /// </summary>
        private void Upload()
        {
            using (var report = new GLogScope())
            {
                Exception exception = null;
                m_device = CoreDeviceManager.Instance.GetDevice(m_device.UnitId);
                foreach (var file in this.Files.OrderBy(x => x.UniqueId))
                {
                    // Because of the UniqueId order, this only affects blood-pressure files sorted
                    // after the one that failed.
                    if (m_hasError && file.FileStatus.Type == FitDataType.BloodPressure)
                    {
                        // if one BP file ends up failing, all other BP files are set to not-upload and set to fail
                        file.FileStatus.Error = new CoreException("SyncUploadOperationException", "File set to failed due to upload failure for other FIT_TYPE_32 file.");
                        file.FileStatus.Progress = 1.0;
                        file.FileStatus.State = CoreSyncFileState.Finished;
                        CoreSyncManager.Instance.UpdateSyncStatus(this.Device.UnitId, m_syncStatus);
                        continue;
                    }

                    // Files that failed to copy or were already matched on the server get full
                    // progress and go to ProcessCompletedFile, which records only those without an
                    // error.
                    if (file.FileStatus.State == CoreSyncFileState.Finished)
                    {
                        file.FileStatus.Progress = 1.0;
                        CoreSyncManager.Instance.UpdateSyncStatus(this.Device.UnitId, m_syncStatus);
                        ProcessCompletedFile(file);
                        continue;
                    }

                    // For types other than blood pressure and weight, a copy whose hash equals the
                    // hash taken before the copy is not sent again. Pending files have an empty
                    // OldMd5, so they are sent.
                    if (file.FileStatus.Type != FitDataType.BloodPressure &&
                        file.FileStatus.Type != FitDataType.Weight)
                    {
                        var newMd5 = GFile.GetMd5(file.ComputerPath, true);
                        if (file.OldMd5 == newMd5)
                        {
                            GLog.Debug("Not uploading file {0} because it has not changed.", file.DevicePath);
                            file.FileStatus.Progress = 1.0;
                            file.FileStatus.State = CoreSyncFileState.Finished;
                            CoreSyncManager.Instance.UpdateSyncStatus(this.Device.UnitId, m_syncStatus);
                            continue;
                        }
                    }

                    m_currentFileStatus = file.FileStatus;
                    m_currentFileStatus.State = CoreSyncFileState.Running;

                    // Every location is tried even after one fails; the file's error keeps the
                    // last failure.
                    foreach (var location in file.DataType.UploadLocations)
                    {
                        try
                        {
                            report.Log("Uploading {0} to {1}", file.ComputerPath, location.Url);

                            UploadDelegate uploadDelegate;
                            if (location.RequiresAuthentication)
                            {
                                // Locations that require authentication use the OAuth delegate;
                                // the others use the plain upload delegate.
                                uploadDelegate = new UploadDelegateOAuth(this.m_device, file.ComputerPath,
                                location.Url);
                            } else
                            {
                                uploadDelegate = new UploadDelegate(this.m_device, file.ComputerPath, location.Url);
                            }

                            var request = new CoreServerRequest<UploadResponse>(uploadDelegate);

                            var response = request.PerformRequest();

                            report.Log("Sync Upload Response code: {0}", response.ResponseCode);

                            var detail = response.DetailedImportResult;
                            var hasError = false;
                            var hasActivityTrackerError = false;
                            var errorBuilder = new StringBuilder();

                            if (detail != null)
                            {
                                foreach (var messageDetail in detail.Failures)
                                {
                                    foreach (var message in messageDetail.Messages)
                                    {
                                        // Code 419 is treated as an activity tracker conflict. On
                                        // a hybrid device that has already seen that error, it is
                                        // only logged and does not fail the file.
                                        if (message.Code == 419)
                                        {
                                            if (this.m_device.IsHybrid && this.m_device.HasSeenActivityTrackerError)
                                            {
                                                GLog.Info(string.Format("Device {0} is not the active tracker, skipping file sync.", this.m_device.UnitId));
                                            } else
                                            {
                                                hasError = true;
                                                hasActivityTrackerError = true;
                                                errorBuilder.AppendLine(message.Content);
                                            }
                                            continue;
                                        }

                                        //ResultCode 202/408 does not necessarily mean that a file didn't upload -since it is still processing upload, but it has uploaded
                                        if (message.Code == 202 || 
                                            message.Code == 408)
                                        {
                                            continue;
                                        }

                                        // Any other failure code fails the file, and its message
                                        // text is collected for the error.
                                        hasError = true;
                                        errorBuilder.AppendLine(message.Content);
                                    }
                                }
                            }

                            if (hasError)
                            {
                                GLog.Error("Error returned from {0}", location.Url);

                                // Without message text a generic message is used.
                                var error = errorBuilder.Length > 0 ? errorBuilder.ToString() : "Error uploading file.";

                                GLog.Error(error);
                                // Only a blood-pressure failure sets the flag, and once set it
                                // stays set.
                                m_hasError = m_hasError || file.FileStatus.Type == FitDataType.BloodPressure;

                                // A tracker conflict keeps its own exception type so the caller
                                // can tell it apart. Other failures are wrapped as an unknown
                                // WebException.
                                if (hasActivityTrackerError)
                                {
                                    exception = new CoreException(CoreExceptionTypes.ActivityTrackerConflict, error);
                                    m_currentFileStatus.Error = exception as CoreException;
                                }
                                else
                                {
                                    exception = new WebException(error, WebExceptionStatus.UnknownError);
                                    m_currentFileStatus.Error = new CoreException(exception);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            var webException = e as WebException;
                            if (webException != null)
                            {
                                var response = webException.Response as HttpWebResponse;
                                if (response != null)
                                {
                                    // These HTTP statuses (400, 406, 409, 413, 415) count as the
                                    // server rejecting this file. The location is skipped without
                                    // recording an error, so the file can still end without an
                                    // error.
                                    if (response.StatusCode == HttpStatusCode.BadRequest
                                        || response.StatusCode == HttpStatusCode.NotAcceptable
                                        || response.StatusCode == HttpStatusCode.Conflict
                                        || response.StatusCode == HttpStatusCode.RequestEntityTooLarge
                                        || response.StatusCode == HttpStatusCode.UnsupportedMediaType)
                                    {
                                        GLog.Info("Upload File error ({0}), skipping", (int)response.StatusCode);
                                        continue;
                                    }
                                }
                            }

                            GLog.Error("Error uploading {0} to {1}", file.ComputerPath, location.Url);
                            GLog.Error(e);
                            exception = e;
                            m_currentFileStatus.Error = new CoreException(e);
                            m_hasError = m_hasError || file.FileStatus.Type == FitDataType.BloodPressure;
                        }
                    }

                    // After all locations have been tried, the file is Finished at full progress
                    // whatever the outcome.
                    m_currentFileStatus.State = CoreSyncFileState.Finished;
                    m_currentFileStatus.SpeedKBPS = 0;
                    m_currentFileStatus.Progress = 1.0;
                    CoreSyncManager.Instance.UpdateSyncStatus(this.Device.UnitId, m_syncStatus);

                    // Only successful blood-pressure and weight uploads are archived, deleted
                    // locally and recorded here.
                    if (m_currentFileStatus.Error == null)
                    {
                        report.Log("File {0} uploaded successfully", file.UniqueId);
                        if (file.FileStatus.Type == FitDataType.BloodPressure || file.FileStatus.Type == FitDataType.Weight)
                        {
                            ProcessCompletedFile(file);
                        }
                    }
                }

                // Passes the last exception from any file, so an earlier failure is reported only
                // if no later file failed.
                OnFinished(exception);
            }
        }

        /// <summary>
        /// Handles a file that is done. On AntFS or MassStorage devices outside the mobile app
        /// segment, a copy goes into the sync archive. Blood-pressure and weight files without an
        /// error are then deleted locally, and their id is added to UploadRecords.
        /// </summary>
        private void ProcessCompletedFile(SyncUploadFile file)
        {
            var mountPoint = m_device.MountPoint;
            var isMassStorage = mountPoint != null &&
                            (mountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS ||
                             mountPoint.DeviceStorageType == DeviceMountPoint.StorageType.MassStorage);
            if (isMassStorage && this.Device.MarketSegment != CoreMarketSegment.MobileApp)
            {
                // A per-unit folder under program data is named by the unit id in invariant
                // culture.
                var gcDir = GPath.SafeCombine(GPath.ProgramDataPath, "DorlerenConnect", this.Device.UnitId.ToString(CultureInfo.InvariantCulture));
                if (Directory.Exists(gcDir) && !Directory.Exists(this.Device.SyncArchivePath))
                {
                    // An existing per-unit folder under program data is moved to the sync archive
                    // path, when that path does not exist yet, before the archive copy is made.
                    Directory.Move(gcDir, this.Device.SyncArchivePath);
                }

                var shareRoot = m_device.SyncPath;
                // The sync path is found by an ordinal search anywhere in the file path, and
                // removed where found. For sync path "C:\S" and file "C:\S\Upload\Weight\123", the
                // name is "\Upload\Weight\123". If the sync path is not found, the full path is
                // used.
                var ioffset = file.ComputerPath.IndexOf(shareRoot, System.StringComparison.Ordinal);

                var name = ioffset < 0 ? file.ComputerPath : file.ComputerPath.Remove(ioffset, shareRoot.Length);
                var archivePath = GPath.SafeCombine(this.Device.SyncArchivePath, name);
                if (string.IsNullOrWhiteSpace(Path.GetExtension(archivePath)))
                {
                    // Names without an extension, such as the tick-based AntFS names, get ".fit"
                    // in the archive.
                    archivePath = Path.ChangeExtension(archivePath, ".fit");
                }

                try
                {
                    GDirectory.EnsureExists(PathType.File, archivePath);
                    // An existing archive copy is overwritten. A failed copy is only logged and
                    // does not stop the local delete or the record below.
                    File.Copy(file.ComputerPath, archivePath, true);
                }
                catch (Exception e)
                {
                    GLog.Warning("Error copying {0} to {1}. Exception: {2}", file.ComputerPath, archivePath, e);
                }
            }

            // if it's a BP or Weight file, delete it and add its UUID to the upload records
            if (file.FileStatus.Type == FitDataType.Weight || file.FileStatus.Type == FitDataType.BloodPressure)
            {
                if (file.FileStatus.Error == null)
                {
                    try
                    {
                        File.Delete(file.ComputerPath);
                    }
                    catch (Exception e)
                    {
                        GLog.Warning("Error deleting file {0}. Exception: {1}.", file.ComputerPath, e);
                    }

                    GLog.Debug("Adding file {0} to upload records.", file.UniqueId);
                    // The id is recorded even when the local delete failed. On the next sync the
                    // device file is then not queued again, and it is deleted if the device
                    // requires explicit deletion.
                    UploadRecords.Add(file.UniqueId);
                }
            }
        }

        /// <summary>
        /// Singleton types are taken again on every sync on AntFS, even when the device does not
        /// flag them as new.
        /// </summary>
        private bool IsSingletonFile(FitDataType type)
        {
            switch (type)
            {
                case FitDataType.Device:
                case FitDataType.Monitoring:
                case FitDataType.Debug:
                case FitDataType.ActivitySummary:
                case FitDataType.Goals:
                case FitDataType.Sports:
                case FitDataType.UserProfile:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks folder, extension and base name, and only the ones the data type sets; all set
        /// checks must match, ignoring case. Separators are turned into the alternate separator on
        /// both sides. For example, FilePath "Data\Weight" with extension "fit" matches
        /// "Data/Weight/W1.FIT".
        /// </summary>
        private bool MatchesDataType(string path, CoreDeviceDataTypeDto dataType)
        {
            if (!string.IsNullOrWhiteSpace(dataType.FilePath))
            {
                var directory = Path.GetDirectoryName(path);
                if (directory != null)
                    directory = directory.Replace(Path.DirectorySeparatorChar,
                        Path.AltDirectorySeparatorChar);

                var filePath = dataType.FilePath.Replace(Path.DirectorySeparatorChar,
                        Path.AltDirectorySeparatorChar);
                if (!filePath.EqualsIgnoreCase(directory))
                {
                  return false;
                }
            }

            if (!string.IsNullOrWhiteSpace(dataType.FileExtension))
            {
                var extension = Path.GetExtension(path);
                // The dot is removed so that "fit" compares equal to ".FIT".
                if (extension != null)
                    extension = extension.Replace(".", "");
                if (!dataType.FileExtension.EqualsIgnoreCase(extension))
                {
                    return false;
                }
            }

            if (!string.IsNullOrWhiteSpace(dataType.FileBase))
            {
                var fileName = Path.GetFileNameWithoutExtension(path);
                if (!dataType.FileBase.EqualsIgnoreCase(fileName))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// One queued file. DevicePath is empty for files already waiting locally, UniqueId orders
        /// the upload and keys UploadRecords, and StartTime is filled only for weight files during
        /// matching.
        /// </summary>
        public class SyncUploadFile
        {
            public UploadSettingsDataType DataType { get; set; }

            public CoreSyncFileStatusDto FileStatus { get; set; }

            public string DevicePath { get; set; }

            public bool IsFromSD { get; set; }

            public string ComputerPath { get; set; }

            public string StartTime { get; set; }

            public string Md5 { get; set; }

            public string OldMd5 { get; set; }

            public string UniqueId { get; set; }
        }
    }
}
