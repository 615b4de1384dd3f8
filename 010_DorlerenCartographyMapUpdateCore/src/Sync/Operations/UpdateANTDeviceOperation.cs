/*
 * Runs a device update as a two-step operation driven through OnContinue. The first call refreshes
 * the device record, and the second uploads changed device XML and downloads software updates. The
 * current phase decides both which method OnContinue runs and which resource locks the operation
 * reports, so the switch between phases is followed by a ResourceLocksChanged event. The cache
 * behavior found in the first step is kept in a field and read in the second. Either step ends the
 * operation through Finished with the caught exception, and a successful second step raises
 * Finished with no error.
 */
using System;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.GLib.Operation;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Operations
{
    public class UpdateANTDeviceOperation : IGOperation
    {
        public enum OpPhase
        {
            Copy,
            Upload
        }
        private readonly FileOpProgress m_progress;
        private UpdateANTDeviceOperation.OpPhase m_phase;
        /// <summary>
        /// Set to ServerOnly only when the device XML text changed during UpdateDevice; otherwise
        /// it keeps its default value, and GetUpdates passes it on either way.
        /// </summary>
        private CacheBehavior m_behavior;

        public string Key
        {
            get
            {
                // The constructor copies this key into the progress object; unit 12345 gives
                // "UpdateANTDevice_12345".
                return string.Format("UpdateANTDevice_{0}", this.Device.UnitId);
            }
        }

        public IGOperationProgress Progress
        {
            get
            {
                return this.m_progress;
            }
        }

        public List<string> CurrentResourceLocks
        {
            get
            {
                // A new list is built on every read, so it reflects the phase at the moment of the
                // call.
                List<string> locks = new List<string>();
                switch (this.m_phase)
                {
                    case UpdateANTDeviceOperation.OpPhase.Copy:
                        locks.Add(string.Format(CoreSyncManager.ResourceLock_Device, this.Device.UnitId));
                        if (this.Device.MountPoint != null)
                        {
                            // The ANT lock is added only when the device is mounted through one of
                            // these two storage types; a null mount point gets the device lock
                            // alone.
                            if (this.Device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.DorlerenModeAnt || 
                                this.Device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS)
                            {
                                locks.Add(CoreSyncManager.ResourceLock_ANT);
                            }
                        }
                        break;
                    case UpdateANTDeviceOperation.OpPhase.Upload:
                        locks.Add(CoreSyncManager.ResourceLock_Network);
                        break;
                }
                return locks;
            }
        }

        public CoreDevice Device { get; private set; }

        public event IGOperationResourceLocksChangedHandler ResourceLocksChanged;

        private void OnResourceLocksChanged()
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException; the other
            // two raisers use the same pattern.
            IGOperationResourceLocksChangedHandler resourceLocksChanged = this.ResourceLocksChanged;
            if (resourceLocksChanged == null)
                return;
            resourceLocksChanged(this);
        }

        public event IGOperationProgressHandler ProgressChanged;

        private void OnProgressChanged(IGOperationProgress progress)
        {
            IGOperationProgressHandler progressChanged = this.ProgressChanged;
            if (progressChanged == null)
                return;
            progressChanged(this, progress);
        }

        public event IGOperationFinishedHandler Finished;

        private void OnFinished(Exception error = null)
        {
            IGOperationFinishedHandler finished = this.Finished;
            if (finished == null)
                return;
            finished(this, error);
        }

        public UpdateANTDeviceOperation(CoreDevice device)
        {
            // Device must be set before Key is read on the next lines, because Key formats
            // Device.UnitId.
            this.Device = device;
            this.m_progress = new FileOpProgress();
            this.m_progress.Key = this.Key;
            this.m_phase = UpdateANTDeviceOperation.OpPhase.Copy;
        }

        public void OnContinue()
        {
            switch (this.m_phase)
            {
                case UpdateANTDeviceOperation.OpPhase.Copy:
                    this.UpdateDevice();
                    break;
                case UpdateANTDeviceOperation.OpPhase.Upload:
                    this.GetUpdates();
                    break;
            }
        }

        public void OnCancel()
        {
        }

        private void UpdateDevice()
        {
            try
            {
                // The XML text is captured before UpdateDevice replaces this.Device, since
                // afterwards only the refreshed record is reachable.
                string baseXML = this.Device.DorlerenDeviceXmlText;
                this.Device = CoreDeviceManager.Instance.UpdateDevice(this.Device.UnitId);

                if (baseXML != this.Device.DorlerenDeviceXmlText)
                    m_behavior = Dorleren.Cartography.MapUpdate.CoreLibrary.CacheBehavior.ServerOnly;

            }
            catch (Exception ex)
            {
                // On failure the phase stays Copy and no lock change is raised; the operation
                // reports itself finished with the error.
                this.OnFinished(ex);
                return;
            }
            // The phase changes before the event, so handlers that read CurrentResourceLocks see
            // the network lock instead of the device locks.
            this.m_phase = UpdateANTDeviceOperation.OpPhase.Upload;
            this.OnResourceLocksChanged();
        }

        private void GetUpdates()
        {
            try
            {
                if (m_behavior == CacheBehavior.ServerOnly)
                {
                    GLog.Debug("UpdateAntOperation detected a DorlerenDevice.xml modification for device {0}. Checking server for new software.",
                        Device.UnitId);
                    CoreOAuthDto oAuthInfo;
                    // Without stored OAuth the upload is skipped and the device is flagged, but
                    // the software download below still runs.
                    if (OAuthUtilities.RetrieveOAuth(Device.UnitId, out oAuthInfo))
                    {
                        var gdxmlDel = new UploadGDXMLDelegate(Device.DorlerenDeviceXmlText, Device.UnitId, oAuthInfo);
                        var gdxmlReq = new CoreServerRequest<bool>(gdxmlDel);
                        try
                        {
                            //we ignore the response here
                            gdxmlReq.PerformRequest();
                        }
                        catch (System.Net.WebException wex)
                        {
                            // Only a WebException is absorbed here; any other exception from the
                            // upload reaches the outer catch and finishes the operation with that
                            // error, skipping the download.
                            GLog.Error("Failed to upload device xml to Connect.");
                            GLog.Error(wex);
                        }
                    }
                    else
                    {
                        CoreDeviceManager.Instance.SetDeviceNeedsOAuth(Device.UnitId, true);
                        GLog.Warning("Could not get OAuth token for device {0}. Not performing GDXML upload.", Device.UnitId);
                    }
                }
                // Runs whether or not the XML changed, with ServerOnly only after a detected
                // change.
                CoreUpdateManager.Instance.DownloadSoftwareUpdates(this.Device, this.m_behavior);
            }
            catch (Exception ex)
            {
                this.OnFinished(ex);
                return;
            }
            // Reached only when nothing above threw, so Finished then carries a null error.
            this.OnFinished();
        }
    }
}
