/*
 * Records analytic events for the download and build stages of updates, one open event per stage
 * and update key. A single shared instance keeps a list of stage events that have started but not
 * yet stopped. The Record*Starting methods add an event, the file and host methods fill in
 * per-file and per-host transfer details for a download, and the Record*Stopped methods remove the
 * event, stamp its end, log it through CoreEventReporter, ask the transmitter to send queued
 * reports and save the remaining list. Save and Load write and read that list as XML in the app
 * data folder. Every call for a key with no started event is ignored, so the Starting call must
 * come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.EventReporting
{
    /// <summary>
    /// Implements IGSerializable so the list of open events can be written to and read from a
    /// single XML element.
    /// </summary>
    public sealed class CoreAnalyticRecorder : IGSerializable
    {
        #region Data Members

        /// <summary>
        /// Created once in the static constructor, which the runtime runs once before first use, so
        /// every caller of Instance gets the same recorder.
        /// </summary>
        private static readonly CoreAnalyticRecorder s_instance;
        /// <summary>
        /// Guards m_events and the event objects reachable from it. C# locks are reentrant, so the
        /// private finders can lock again while a Record method already holds it on the same
        /// thread.
        /// </summary>
        private readonly object m_stateLock = new object();

        /// <summary>
        /// Holds only events whose stage has started and not yet stopped; a stopped event is
        /// removed before it is logged. Deserialize replaces the whole list rather than appending
        /// to it.
        /// </summary>
        private List<CoreAnalyticEvent> m_events;

        #endregion

        #region Constructors

        static CoreAnalyticRecorder()
        {
            s_instance = new CoreAnalyticRecorder();
        }

        private CoreAnalyticRecorder()
        {
            m_events = new List<CoreAnalyticEvent>();
        }

        #endregion

        #region Properties

        private static string PersistFilePath
        {
            get
            {
                // Save and Load both use this path, so the element name and file name must stay in
                // step between them.
                return GPath.MakeAppDataPath("core_analytic_events.xml");
            }
        }

        #endregion

        #region Methods

        //// Accessors & Mutators
        public static CoreAnalyticRecorder Instance 
        {
            get { return s_instance; }
        }

        //// IGSerializable Methods

        public XElement Serialize(string elementName)
        {
            // Each open event is written as a child of an "Events" element under the requested
            // element name.
            return new XElement(elementName).AddList("Events", m_events);
        }

        public void Deserialize(XElement xml)
        {
            // A fresh list is built, so loading twice does not duplicate events.
            m_events = new List<CoreAnalyticEvent>();
            // Only CoreUpdateStageEndedEvent entries are read back, with an empty namespace passed
            // to the parser.
            m_events.AddRange(xml.ParseListAnyNS<CoreUpdateStageEndedEvent>("Events", string.Empty));
        }


        //// Internal Methods

        internal void Save()
        {
            // "AnalyticRecorder" is the root element name that Load also expects.
            this.SerializeToFile("AnalyticRecorder", PersistFilePath);
        }

        internal void Load()
        {
            using (var scope = new GLogScope(GLogLevel.Info))
            {
                this.DeserializeFromFile("AnalyticRecorder", PersistFilePath);
            }
        }

        /// <summary>
        /// A repeat call for a key that already has a download event keeps the first event,
        /// including its start time and background flag.
        /// </summary>
        internal void RecordDownloadStarting(string updateKey, CoreDownloadMode mode)
        {
            lock (m_stateLock)
            {
                // When the Download stage starts for an update, start recording events
                var eDownload = FindDownloadEvent(updateKey);
                if (eDownload != null)
                {
                    // We are already recording, nothing to do
                    return;
                }

                // If building the event throws (missing update, unknown update type, failed cast),
                // nothing is added, and every later download call for this key is then ignored.
                try
                {
                    // Start recording a download event for this update and update key
                    eDownload = CreateDownloadEvent(updateKey, mode);
                    m_events.Add(eDownload);
                }
                catch
                {
                    // This was a problem, do not record an event for this update
                }
            }
        }

        /// <summary>
        /// A file found already valid gets a file entry with DidAlreadyExist set and no host entry.
        /// A file already in the event is left unchanged.
        /// </summary>
        internal void RecordFileAlreadyValid(string updateKey, CoreFile file)
        {
            lock (m_stateLock)
            {
                // Mark this file as already valid
                var eDownload = FindDownloadEvent(updateKey);
                if (eDownload == null)
                {
                    // We aren't recording this update key, nothing to do
                    return;
                }

                var finfo = FindDownloadFileInfo(eDownload, file);
                if (finfo == null)
                {
                    // We have not seen this file before, add it.
                    finfo = CreateFileInfo(file, true);
                    eDownload.DownloadInfo.Files.Add(finfo);
                }
            }
        }

        /// <summary>
        /// Every call adds a new host entry, even for a host already listed, so a retry of the same
        /// file produces one entry per attempt. Progress and stop calls then update the newest open
        /// one.
        /// </summary>
        internal void RecordFileDownloadStarting(string updateKey, CoreDownloadMode mode, CoreFile file)
        {
            lock (m_stateLock)
            {
                // Record a file download
                var eDownload = FindDownloadEvent(updateKey);
                if (eDownload == null)
                {
                    // We aren't recording this update key, nothing to do
                    return;
                }

                var finfo = FindDownloadFileInfo(eDownload, file);
                if (finfo == null)
                {
                    // We have not seen this file before, add it.
                    finfo = CreateFileInfo(file, false);
                    eDownload.DownloadInfo.Files.Add(finfo);
                }

                // Add a host transfer event.
                var hinfo = CreateHostInfo(file, mode);
                finfo.Hosts.Add(hinfo);
            }
        }

        /// <summary>
        /// transferredKB replaces the stored value rather than adding to it, so callers pass the
        /// running total for this host attempt.
        /// </summary>
        internal void RecordFileDownloadProgress(string updateKey, CoreFile file, CoreDownloadMode mode, long transferredKB)
        {
            lock (m_stateLock)
            {
                // First find the download event
                var eDownload = FindDownloadEvent(updateKey);
                if (eDownload == null)
                {
                    // We aren't recording this update key, nothing to do
                    return;
                }

                var finfo = FindDownloadFileInfo(eDownload, file);
                if (finfo == null)
                {
                    // We aren't recording this file yet (yikes), nothing to do
                    return;
                }

                // Only an open entry for the same host address and the same background or
                // foreground mode is updated.
                var hinfo = FindActiveDownloadHostInfo(finfo, file, mode);
                if (hinfo == null)
                {
                    // We aren't recording this host for this file yet? (yikes), nothing to do
                    return;
                }
                hinfo.TransferredKB = transferredKB;
            }
        }

        /// <summary>
        /// The time is read once, so the file entry and the host entry get the same end time.
        /// </summary>
        internal void RecordFileDownloadStopped(string updateKey, CoreFile file, CoreDownloadMode mode, CoreResult result, long transferredKB, CoreException error = null)
        {
            lock (m_stateLock)
            {
                // Record a file download event
                DateTime now = DateTime.UtcNow;

                var eDownload = FindDownloadEvent(updateKey);
                if (eDownload == null)
                {
                    // We aren't recording this update key, nothing to do
                    return;
                }

                var eInfo = eDownload.DownloadInfo;
                var finfo = FindDownloadFileInfo(eDownload, file);
                if (finfo == null)
                {
                    // We have not see this file before
                    return;
                }
                // updated time and result
                finfo.Duration.TimeEnded = now;
                // The file's end time is set before the host lookup, so it is stamped even when no
                // matching open host entry is found.
                var hinfo = FindActiveDownloadHostInfo(finfo, file, mode);
                if (hinfo == null)
                {
                    // This host is unknown
                    return;
                }
                // Setting the end time and result closes this host entry.
                // FindActiveDownloadHostInfo skips it from then on, so further progress for this
                // host needs a new start call.
                hinfo.Duration.TimeEnded = now;
                hinfo.Result = result;
                hinfo.TransferredKB = transferredKB;
                // The host entry keeps the actual exception, while the file entry gets a generic
                // "HostFailedException" marker saying one of its hosts failed.
                if (error != null)
                {
                    hinfo.Error = error;
                    finfo.Error = new CoreException("HostFailedException");
                }
            }
        }

        /// <summary>
        /// Ends the download stage. The event leaves the open list, gets its end time and error
        /// (null when the stage succeeded), and is handed on for reporting.
        /// </summary>
        internal void RecordDownloadStopped(string updateKey, CoreException error = null)
        {
            lock (m_stateLock)
            {
                // When the Download stage ends for an update, report the event and save the remaining events to disk.
                var eDownload = FindDownloadEvent(updateKey);
                if (eDownload == null)
                {
                    // Dont save event, we aquired an error at the begingin of download, could not record event
                    return;
                }
                // The event is removed before Save runs, so the saved file keeps only stages that
                // are still open.
                m_events.Remove(eDownload);
                var now = DateTime.UtcNow;
                eDownload.DownloadInfo.Duration.TimeEnded = now;
                eDownload.DownloadInfo.Error = error;

                // The event is logged first so that the transmit call right after it can include
                // this event among the queued reports.
                CoreEventReporter.LogAnalyticEvent(eDownload);

                CoreEventReportTransmitter.Instance.TransmitQueuedAnalyticEventReports();
                this.Save();
            }
        }

        /// <summary>
        /// Same pattern as RecordDownloadStarting, with a build event for the key. A repeat call
        /// keeps the first event.
        /// </summary>
        internal void RecordBuildStarting(string updateKey)
        {
            lock (m_stateLock)
            {
                // When the build stage starts for an update, start recording events
                var eBuild = FindBuildEvent(updateKey);
                if (eBuild != null)
                {
                    // We are already recording, nothing to do
                    return;
                }

                try
                {
                    // Start recording a build event for this update and update key
                    eBuild = CreateBuildEvent(updateKey);
                    m_events.Add(eBuild);
                }
                catch
                {
                    // This was a problem, do not record an event for this update
                }
            }
        }

        /// <summary>
        /// Removes the build event and stamps its end time, whether the build output already
        /// existed, the result and the error. Then it logs, transmits and saves, in that order.
        /// </summary>
        internal void RecordBuildStopped(string updateKey, bool didAlreadyExist, CoreResult result, CoreException error = null)
        {
            lock (m_stateLock)
            {
                // When the Build stage ends for an update, report the event and save the remaining events to disk.
                var eBuild = FindBuildEvent(updateKey);
                if (eBuild == null)
                {
                    // Don't save event, we acquired an error at the beginning of build, could not record an event.
                    return;
                }

                m_events.Remove(eBuild);
                var now = DateTime.UtcNow;
                eBuild.BuildInfo.Duration.TimeEnded = now;
                eBuild.BuildInfo.DidAlreadyExist = didAlreadyExist;
                eBuild.BuildInfo.Result = result;
                eBuild.BuildInfo.Error = error;

                CoreEventReporter.LogAnalyticEvent(eBuild);

                CoreEventReportTransmitter.Instance.TransmitQueuedAnalyticEventReports();
                Save();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Finds the open download event for a key. An event of Download stage with no
        /// DownloadInfo, as can come back from the saved file after an earlier run, is dropped and
        /// the file is re-saved. Null is returned, so callers treat the key as not recorded.
        /// </summary>
        private CoreUpdateStageEndedEvent FindDownloadEvent(string updateKey)
        {
            CoreUpdateStageEndedEvent eDownload;
            lock (m_stateLock)
            {
                // EventsOfType returns a lazy query, so the list is actually walked here, while
                // this method holds the lock.
                eDownload = EventsOfType<CoreUpdateStageEndedEvent>().FirstOrDefault(x =>  x.Stage == CoreAnalyticUpdateStage.Download && x.UpdateKey == updateKey);

                // If a beginning Download event exists, but did not complete.  From a previous run of download.  Remove it from our list
                if (eDownload != null && eDownload.DownloadInfo == null)
                {
                    // Remove event for download info,  this can not be recorded.
                    m_events.Remove(eDownload);
                    Save();
                    return null;
                }
            }
            return eDownload;
        }

        private CoreAnalyticDownloadFileInfo FindDownloadFileInfo(CoreUpdateStageEndedEvent downloadEvent, CoreFile file)
        {
            // Files are matched by remote relative path, and the first match wins.
            return downloadEvent.DownloadInfo.Files.FirstOrDefault(x => x.RelativeUrl == file.RemoteRelativePath);
        }

        private CoreAnalyticDownloadHostInfo FindActiveDownloadHostInfo(CoreAnalyticDownloadFileInfo fileInfo, CoreFile file, CoreDownloadMode mode)
        {
            // Without a current host there is no address to match, so no host entry can be found.
            if (file.CurrentHost != null)
            {
                // An entry counts as open while its end time is still DateTime.MinValue and its
                // result is Unspecified. LastOrDefault picks the most recently added open entry,
                // such as the latest retry.
                return fileInfo.Hosts.LastOrDefault(x => x.HostAddress == file.CurrentHost.Address && x.Duration.TimeEnded == DateTime.MinValue && x.Result == CoreResult.Unspecified && x.IsBackground == (mode == CoreDownloadMode.Background));
            }
            return null;
        }

        private CoreUpdateStageEndedEvent FindBuildEvent(string updateKey)
        {
            lock (m_stateLock)
            {
                // Unlike FindDownloadEvent, this does not check whether the stage info is missing.
                return EventsOfType<CoreUpdateStageEndedEvent>().FirstOrDefault(x => x.Stage == CoreAnalyticUpdateStage.Build && x.UpdateKey == updateKey);
            }
        }

        /// <summary>
        /// The lock covers only building the query. Enumeration happens later in the caller, which
        /// must hold m_stateLock itself.
        /// </summary>
        private IEnumerable<T> EventsOfType<T>()
        {
            lock (m_stateLock)
            {
                return m_events.OfType<T>();
            }
        }

        private CoreUpdateStageEndedEvent CreateDownloadEvent(string updateKey, CoreDownloadMode mode)
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                // If the GAssert check or anything below throws, the calling Record*Starting
                // method swallows the exception and records nothing for the key.
                var update = CoreUpdateManager.Instance.GetUpdate(updateKey);
                GAssert.IsNotNull(() => update, "Update does not exist for key: {0}", updateKey);

                var now = DateTime.UtcNow;

                var updateEvent = new CoreUpdateStageEndedEvent
                    {
                        Stage = CoreAnalyticUpdateStage.Download
                    };
                FillUpdateInfo(updateEvent, update);

                // The start time is set now. RecordDownloadStopped fills in the end time and error
                // later.
                var downloadInfo = new CoreAnalyticDownloadInfo
                    {
                        Duration = {TimeStarted = now},
                        WasInitiatedAsBackground = (mode == CoreDownloadMode.Background)
                    };
                updateEvent.DownloadInfo = downloadInfo;

                return updateEvent;
            }
        }

        private CoreUpdateStageEndedEvent CreateBuildEvent(string updateKey)
        {
            using (var scope = new GLogScope(GLogLevel.Debug))
            {
                var update = CoreUpdateManager.Instance.GetUpdate(updateKey);
                GAssert.IsNotNull(() => update, "Update does not exist for key: {0}", updateKey);

                var now = DateTime.UtcNow;

                var updateEvent = new CoreUpdateStageEndedEvent
                    {
                        Stage = CoreAnalyticUpdateStage.Build
                    };
                FillUpdateInfo(updateEvent, update);

                var buildInfo = new CoreAnalyticBuildInfo
                    {
                        Duration = {TimeStarted = now}
                    };
                updateEvent.BuildInfo = buildInfo;

                return updateEvent;
            }
        }

        /// <summary>
        /// Adds the block of details that matches the update type. Each cast assumes the object's
        /// class fits its Type value; a mismatch throws InvalidCastException, which the Starting
        /// methods catch.
        /// </summary>
        private void FillUpdateInfo(CoreUpdateStageEndedEvent updateEvent, CoreUpdateDto update)
        {
            updateEvent.UpdateKey = update.Key;
            updateEvent.UpdateType = update.Type;
            switch (update.Type)
            {
                case CoreUpdateType.Application:
                    {
                        var appUpdate = (CoreApplicationUpdate)update;
                        // OldVersion is the version of the running application, taken when the
                        // stage starts and before any new version replaces it.
                        var ai = new CoreAnalyticAppUpdateInfo
                            {
                                UpdatedComponent = "All",
                                OldVersion = GEnvironment.GetApplicationVersion(),
                                NewVersion = appUpdate.NewVersionNumber
                            };
                        updateEvent.AppUpdateInfo = ai;
                    }
                    break;

                case CoreUpdateType.Software:
                    {
                        var sd = (CoreSoftwareUpdate)update;
                        // The installed software version is not looked up, so OldVersion is always
                        // "Unknown".
                        var devinfo = new CoreAnalyticSoftwareUpdateInfo
                            {
                                PartNumber = sd.PartNumber,
                                OldVersion = "Unknown",
                                NewVersion = sd.Version,
                                DisplayName = sd.DisplayName
                            };
                        updateEvent.SoftwareUpdateInfo = devinfo;
                    }
                    break;

                case CoreUpdateType.Map:
                    {
                        var mu = (CoreMapUpdate)update;
                        // Both recommended and selected content are dereferenced, so a map update
                        // lacking either one throws here and the event is not recorded.
                        var recContent = mu.RecommendedContent;
                        var selContent = mu.SelectedContent;
                        var muinfo = new CoreAnalyticMapUpdateInfo
                            {
                                PartNumber = mu.PartNumber,
                                GroupCode = mu.GroupCode,
                                Version = new GVersion(mu.Version),
                                MapUpdateType = mu.MapUpdateType,
                                IsReinstall = mu.IsReinstall,
                                RecommendedContentPartNumber = recContent.PartNumber,
                                RecommendedContentDisplayName = recContent.DisplayName,
                                SelectedContentPartNumber = selContent.PartNumber,
                                SelectedContentDisplayName = selContent.DisplayName
                            };
                        updateEvent.MapUpdateInfo = muinfo;
                    }
                    break;

                case CoreUpdateType.Garage:
                    {
                        var gu = (CoreGarageUpdate)update;
                        var ginfo = new CoreAnalyticGarageUpdateInfo
                            {
                                Id = 0,     // This should not be reported.
                                ContentType = gu.ContentType,
                                IsFeatured = gu.IsFeatured,
                                DisplayName = gu.DisplayName
                            };
                        updateEvent.GarageUpdateInfo = ginfo;
                    }
                    break;

                // An unknown type is logged as an error and then thrown as ArgumentException,
                // which also leaves the key unrecorded.
                default:
                    var msg = string.Format("Unknown update type: {0}", update.Type);
                    GLog.Error(msg);
                    throw new ArgumentException(msg);
            }

            // If there was an update to a device, record some info about the device before update.
            var devUpdate = update as CoreDeviceUpdateDto;
            // Device details apply to any update that derives from CoreDeviceUpdateDto, whatever
            // its type case above. They are read when the stage starts, so they describe the
            // device before the update.
            if (devUpdate != null)
            {
                var unitId = devUpdate.UnitId;
                // The device is dereferenced without a check, so a unit id the device manager
                // cannot resolve throws and the event is not recorded.
                var device = CoreDeviceManager.Instance.GetDevice(unitId);
                var dinfo = new CoreAnalyticDeviceInfo
                    {
                        UnitId = unitId,
                        SoftwareVersion = device.SoftwareVersion,
                        SoftwarePartNumber = device.SoftwarePartNumber
                    };
                updateEvent.DeviceInfo = dinfo;
            }
        }

        /// <summary>
        /// Builds a file entry keyed by remote relative path, with the expected size.
        /// </summary>
        private CoreAnalyticDownloadFileInfo CreateFileInfo(CoreFile file, bool didAlreadyExist)
        {
            var finfo = new CoreAnalyticDownloadFileInfo
                {
                    RelativeUrl = file.RemoteRelativePath,
                    ExpectedKB = file.ExpectedKB
                };
            // For a file that already existed, the end time is set equal to the start time, so the
            // entry shows no download time.
            if (didAlreadyExist)
            {
                finfo.DidAlreadyExist = true;
                finfo.Duration.TimeEnded = finfo.Duration.TimeStarted;
            }
            return finfo;
        }

        /// <summary>
        /// Opens a host entry with no end time and an Unspecified result, which is what
        /// FindActiveDownloadHostInfo treats as open.
        /// </summary>
        private CoreAnalyticDownloadHostInfo CreateHostInfo(CoreFile file, CoreDownloadMode mode)
        {
            return new CoreAnalyticDownloadHostInfo
                {
                    HostAddress = (file.CurrentHost == null) ? string.Empty : file.CurrentHost.Address,
                    IsBackground = (mode == CoreDownloadMode.Background)
                };
        }

        #endregion
    }
}
