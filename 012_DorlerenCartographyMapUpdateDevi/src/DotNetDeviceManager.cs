/*
 * Finds attached devices from mass-storage volumes, MTP portable devices and Dorleren-mode
 * sources, keeps the result of the last scan keyed by mount point, and reports which devices were
 * inserted and removed. Every scan goes through GetDeviceChanges, which gathers mount points,
 * reuses cached info or reads new devices through the reader factory, and diffs the result against
 * the previous set. The public async methods run that scan on a task under one shared lock.
 * NotifyDevicesChanged, which the volume watcher set up in the constructor also calls, starts
 * FindDeviceConnectionsAsync, which replaces the cache and raises the devices-changed event. ANT
 * calls go to an optional AntManager whose events are re-raised here; when it is absent, the ANT
 * members do nothing, return null or report Disconnected.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using PortableDeviceApiLib;

#endregion

namespace Dorleren.Cartography.MapUpdate.Device.Detection.DotNet
{
    public class DotNetDeviceManager : DeviceManager
    {
        #region fields

        /// <summary>
        /// Serializes every scan and every replacement of m_lastKnownDevices across task-pool
        /// threads; Monitor locks are reentrant, so GetDeviceInfo can take it again while
        /// GetDeviceChanges already holds it on the same thread.
        /// </summary>
        private readonly object m_executionLock = new object();
        private readonly IDeviceReaderFactory m_readerFactory;
        /// <summary>
        /// Names checked by DetectHostileProcess; while any of them has a running process, the
        /// Dorleren-mode source is left out of scans.
        /// </summary>
        private readonly List<string> m_hostileProcessNames = new List<string> { "AVDWebUpdater", "TimerAVD", "UnlimitedAVD", "WebUpdater" };

        /// <summary>
        /// Cache of the last scan, keyed by mount point. It is only ever replaced whole and never
        /// edited, so a dictionary handed out earlier does not change with later scans.
        /// GetDeviceInfo uses it to avoid re-reading devices it has already seen.
        /// </summary>
        private Dictionary<DeviceMountPoint, IDeviceInfo> m_lastKnownDevices = new Dictionary<DeviceMountPoint, IDeviceInfo>();
        /// <summary>
        /// Kept for the lifetime of the manager so the watcher keeps calling NotifyDevicesChanged.
        /// </summary>
        private readonly IDisposable m_volumeWatcher;
        #endregion

        #region region: AntManager
        /// <summary>
        /// May be null; each ANT member below checks for that before using it.
        /// </summary>
        private readonly AntManager m_antManager;

        public override event EventHandler<DeviceEventArgs> KnownAntDeviceHasNewData;
        public override event EventHandler<AntStickEventArgs> AntStickStatusChanged;

        #endregion

        #region ctor

        /// <summary>
        /// readerFactory is required and asserted non-null; antManager is optional, and null
        /// disables ANT support.
        /// </summary>
        public DotNetDeviceManager(IDeviceReaderFactory readerFactory, AntManager antManager)
        {
            GAssert.ArgumentIsNotNull(() => readerFactory, "readerFactory");
            m_antManager = antManager;
            if (m_antManager == null)
            {
                GLog.Info("Initializing DotNetDeviceManager with ANT support disabled.");
            }
            else
            {
                // Subscribing here lets this manager re-raise the AntManager's events as its own.
                m_antManager.KnownAntDeviceHasNewData += AntManager_KnownAntDeviceHasNewData;
                m_antManager.AntStickStatusChanged += AntManager_AntStickStatusChanged;
            }

            m_readerFactory = readerFactory;
            // Away from Windows no device notification arrives, so the folder volumes are watched.
            m_volumeWatcher = NativeMethods.WatchVolumes(NotifyDevicesChanged);
        }

        #endregion

        /// <summary>
        /// Returns the Values view of whichever dictionary is current at the time of the call, read
        /// without the lock. Because the field is swapped rather than mutated, a caller that keeps
        /// this sequence keeps that earlier snapshot.
        /// </summary>
        public override IEnumerable<IDeviceInfo> LastKnownDevices
        {
            get { return m_lastKnownDevices.Values; }
        }

        /// <summary>
        /// Full rescan that treats nothing as known. It replaces the cache with the result and
        /// returns every attached device; unlike FindDeviceConnectionsAsync, it raises no event.
        /// </summary>
        public override Task<IEnumerable<IDeviceInfo> > FindAttachedDevicesAsync()
        {
             return Task.Factory.StartNew(() =>
                 {
                     lock (m_executionLock)
                     {
                         // With null as the known set, every found device would count as inserted,
                         // but only CurrentlyMounted is used here.
                         var deviceChanges = GetDeviceChanges(null);

                         m_lastKnownDevices = deviceChanges.CurrentlyMounted.ToDictionary(x => x.MountPoint);
                         return deviceChanges.CurrentlyMounted;
                     }
                 });
        }


        /// <summary>
        /// Set when a connection scan is queued and cleared once that scan holds the lock and has
        /// slept. Notifications arriving in between are dropped, because the pending scan still
        /// reads the device state after they happened. It is volatile so the notifying thread sees
        /// writes made on pool threads.
        /// </summary>
        private volatile bool m_newDevicesChangesFlag;

        /// <summary>
        /// Does not wait for the scan. Results reach callers only through the devices-changed
        /// event, and faults are only logged by the continuation.
        /// </summary>
        public override void NotifyDevicesChanged()
        {
            using (var sc = new GLogScope(this))
            {
                sc.Log("m_newDevicesChangesFlag: " + m_newDevicesChangesFlag);

                if (m_newDevicesChangesFlag)
                {
                    // New device changes function is already running. Ignore these new
                    // requests.
                    return;
                }

                var t = FindDeviceConnectionsAsync();
                t.ContinueWith(
                    result => GLog.Warning(expression: "Error notifying device changed: {0}", parameters: result.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Carries one scan's results: all attached devices, the devices whose mount points were
        /// not in the known set, and the known devices whose mount points were not found. Inserted
        /// may be a lazy query, so callers list it before use.
        /// </summary>
        private class DeviceChangesTransportObject
        {
            #region ctor

            public DeviceChangesTransportObject(IEnumerable<IDeviceInfo> devices,
                IEnumerable<IDeviceInfo> inserted, IEnumerable<IDeviceInfo> removed)
            {
                CurrentlyMounted = devices;
                Inserted = inserted;
                Removed = removed;
            }

            #endregion

            public IEnumerable<IDeviceInfo> CurrentlyMounted { get; private set; }

            public IEnumerable<IDeviceInfo> Inserted { get; private set; }

            public IEnumerable<IDeviceInfo> Removed { get; private set; }
        }

        /// <summary>
        /// Diffs the current devices against the cache, stores the new set, and raises the
        /// devices-changed event when anything was inserted or removed. When nothing changed, it
        /// returns an empty DeviceConnections and raises nothing.
        /// </summary>
        public override Task<DeviceConnections> FindDeviceConnectionsAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                List<IDeviceInfo> insertedDevices;
                List<IDeviceInfo> removedDevices;

                DeviceChangesTransportObject deviceChanges;
                // Set before waiting for the lock, so that notifications during both the wait and
                // the sleep are ignored.
                m_newDevicesChangesFlag = true;
                lock (m_executionLock)
                {
                    // Wait for a little time because the device node starts appearing
                    // before the device is ready to be queried.
                    Thread.Sleep(100);
                    m_newDevicesChangesFlag = false;

                    deviceChanges = GetDeviceChanges(m_lastKnownDevices.Values);

                    m_lastKnownDevices = deviceChanges.CurrentlyMounted.ToDictionary(x => x.MountPoint);

                    // Listing under the lock evaluates the lazy inserted query once, before the
                    // events use it.
                    insertedDevices = deviceChanges.Inserted.ToList();
                    removedDevices = deviceChanges.Removed.ToList();
                }

                if (!insertedDevices.Any() && !removedDevices.Any())
                {
                    return new DeviceConnections();
                }

                // A device that is removed and inserted in the same scan is reported as two
                // events, removals first, so listeners drop the old entry before adding the new
                // one. An example is the same unit ID reappearing at a different mount point. Both
                // events carry the whole lists, not just the matching device.
                foreach (DeviceInfo insertedDevice in insertedDevices)
                {
                    if (insertedDevice.MountPoint != null)
                    {
                        var mp = insertedDevice.MountPoint;
                        // GetDeviceChanges adds only devices with a mount point to the removed
                        // list, so x.MountPoint is not null here.
                        if (removedDevices.Any(x => x.MountPoint.Equals(mp) || x.UnitID == insertedDevice.UnitID))
                        {
                            OnRaiseDevicesChangedEvent(new DeviceListEventArgs(null, removedDevices));
                            OnRaiseDevicesChangedEvent(new DeviceListEventArgs(insertedDevices, null));
                            return new DeviceConnections(insertedDevices, removedDevices);
                        }
                    }
                }
                // Without such an overlap, a single event carries both lists.
                OnRaiseDevicesChangedEvent(new DeviceListEventArgs(insertedDevices, removedDevices));
                return new DeviceConnections(insertedDevices, removedDevices);
            });
        }

        /// <summary>
        /// Runs a fresh full scan and returns only devices whose mount point storage type is AntFS.
        /// The cache is not replaced, but GetDeviceInfo still reuses cached info for mount points
        /// the cache holds.
        /// </summary>
        public override Task<IEnumerable<IDeviceInfo> > FindUnsupportedDevicesAsync()
        {
            return Task.Factory.StartNew(() =>
                {
                    lock (m_executionLock)
                    {
                        var devices = GetDeviceChanges(null).CurrentlyMounted;
                        var result = new List<IDeviceInfo>();
                        foreach (var device in devices)
                        {
                            if (device.MountPoint != null)
                            {
                                var mp = device.MountPoint;
                                var type = mp.DeviceStorageType;
                                switch (type)
                                {
                                    case DeviceMountPoint.StorageType.AntFS:
                                        result.Add(device);
                                        break;
                                }
                            }
                        }
                        return result.AsEnumerable();
                    }
                });
        }

        /// <summary>
        /// Builds the full device model for one mount point with a reader from the factory; the
        /// reader is disposed as soon as the device has been constructed and the task returns it.
        /// </summary>
        public override Task<IDevice> LoadDeviceAsync(DeviceMountPoint mp)
        {
            return Task.Factory.StartNew<IDevice>(() =>
                {
                    using (IDeviceReader reader = m_readerFactory.CreateDeviceReader(mp))
                    {
                        var dev = new DorlerenDevice(reader, mp);
                        // Only for these two firmware part numbers is a device that reported no
                        // data types replaced by the default built from it; all other devices are
                        // returned as read.
                        if (dev.FirmwarePartNumber == "006-B1446-00" ||
                            dev.FirmwarePartNumber == "006-B1018-00")
                        {
                            if (dev.DataTypes.Count == 0)
                            {
                                //  the AifVersions file may be written during dorleren mode transitions
                                dev = DeviceDetectionUtilities.CreateDefault310XTDevice(dev);
                            }
                        }
                        return dev;
                    }
                });
        }

        /// <summary>
        /// Uses the GetVolumePathNamesForVolumeNameW function to find all mounted devices. Mass storage devices
        /// can then be pieced together.
        /// </summary>
        /// <returns>List of DeviceMountPoint</returns>
        private static IEnumerable<DeviceMountPoint> LoadMassStorageDevices(List<DeviceMountPoint> knownDevices)
        {
            using (var sc = new GLogScope(GLogLevel.Info, null))
            {
                sc.Log("Looking for mass storage devices.");

                // returnLength carries the required size from the measuring call into the filling
                // call for each volume.
                uint returnLength = 0u;
                var volumeName = new StringBuilder(1024);
                string volumePathNames = "";


                // FindFirstVolume fills volumeName with the first volume's GUID path and returns
                // the handle that FindNextVolume continues from; the 1024 passed matches the
                // StringBuilder capacity.
                IntPtr searchHandle = NativeMethods.FindFirstVolume(volumeName, 1024u);

                // A do-while, because FindFirstVolume already supplied the first volume. Each
                // continue below jumps to the while condition, so FindNextVolume still advances
                // past a failing volume.
                do
                {
                    // The first call only measures: with an empty buffer it fails and sets returnLength to
                    // the required length in characters, which sizes the second call.
                    NativeMethods.GetVolumePathNamesForVolumeNameW(volumeName.ToString(), volumePathNames, (uint)volumePathNames.Length, ref returnLength);

                    // A buffer of returnLength NUL characters that the second call fills with a
                    // NUL-separated list of paths.
                    volumePathNames = new string('\0', (int)returnLength);
                    if (!NativeMethods.GetVolumePathNamesForVolumeNameW(volumeName.ToString(), volumePathNames, returnLength, ref returnLength))
                    {
                        GLog.Warning("Error from GetVolumePathNamesForVolumeNameW: {0}", Marshal.GetLastWin32Error());
                        continue;
                    }

                    sc.Log("Checking Volume: " + volumePathNames);
                    // Only the first path is used; an empty first entry means the volume has no
                    // drive letter or folder mount.
                    string volumePath = volumePathNames.Split('\0')[0];
                    if (string.IsNullOrEmpty(volumePath))
                    {
                        // Probes the marker file through the volume GUID path itself;
                        // GetFileAttributes returns uint.MaxValue (INVALID_FILE_ATTRIBUTES) when
                        // the file can't be reached.
                        uint fileAttributes = NativeMethods.GetFileAttributes(Path.Combine(volumeName.ToString(), "Dorleren\\DorlerenDevice.xml"));
                        if (fileAttributes != uint.MaxValue)
                        {
                            sc.Log("Found unmounted mass storage device");

                            // If the volume still reaches its old known mass-storage path and the
                            // marker file is there, it keeps its known mount point. The diff then
                            // does not report it as removed and re-inserted.
                            var knownMountPoint = knownDevices.FirstOrDefault(x => x.VolumeGuid == volumeName.ToString());
                            if (knownMountPoint != null && knownMountPoint.DeviceStorageType == DeviceMountPoint.StorageType.MassStorage &&
                                File.Exists(Path.Combine((string)knownMountPoint.Value, "Dorleren\\DorlerenDevice.xml")))
                            {
                                yield return knownMountPoint;
                            }
                            else
                            {
                                sc.Log("Found unmounted USB device");
                                yield return DeviceMountPoint.CreateUnmountedDeviceMountPoint(volumeName.ToString());
                            }
                        }
                        else
                        {
                            sc.Log("Unmounted volume is not a Dorleren device");
                        }
                    }
                    else
                    {
                        // A mounted volume counts as a device only if the marker file exists under
                        // its first path. XML or IO errors while building the mount point skip the
                        // volume.
                        string path = Path.Combine(volumePath, "Dorleren\\DorlerenDevice.xml");
                        if (File.Exists(path))
                        {
                            DeviceMountPoint deviceMountPoint;
                            try
                            {
                                sc.Log("Found mass storage device");
                                deviceMountPoint = DeviceMountPoint.CreateMassStorageMountPoint(volumePath, volumeName.ToString());
                            }
                            catch (XmlException e)
                            {
                                GLog.Warning("Failed to parse DorlerenDevice.xml: {0}", e.Message);
                                continue;
                            }
                            catch (IOException e)
                            {
                                GLog.Warning("Failed to parse DorlerenDevice.xml: {0}", e.Message);
                                continue;

                            }
                            yield return deviceMountPoint;
                        }
                        else
                        {
                            sc.Log("No device XML found at " + path);
                        }
                    }
                } while (NativeMethods.FindNextVolume(searchHandle, volumeName, 1024u));
                // Runs only when the iterator is enumerated to the end; GetDeviceChanges lists it
                // immediately, so the whole walk happens during that call.
                NativeMethods.FindVolumeClose(searchHandle);
            }
        }


        /// <summary>
        /// The single scan routine. It gathers mount points, gets info for them, then diffs against
        /// knownDevices. For example, if known A and B are at X and Y and the scan finds Y and Z:
        /// removing X fails, so A is removed; Y is taken out of the list; only Z remains, and the
        /// join yields Z's info as inserted. A null knownDevices makes every found device inserted.
        /// </summary>
        private DeviceChangesTransportObject GetDeviceChanges(IEnumerable<IDeviceInfo> knownDevices)
        {
            GLog.Info("GetDeviceChanges");

            var sw = Stopwatch.StartNew();

            List<IDeviceInfo> known = (knownDevices ?? Enumerable.Empty<IDeviceInfo>()).ToList();
            List<DeviceMountPoint> knownDeviceMountPoints = known.Select(x => x.MountPoint).ToList();

            // First we build a collection of device mount points from the mass storage, MTP, and ANT sources.
            List<DeviceMountPoint> deviceMountPoints = LoadMassStorageDevices(knownDeviceMountPoints).ToList();
            GLog.Info("from LoadMassStorageDevices {0}", deviceMountPoints.Count);
            string[] deviceIDs = new string[0];
            try
            {
                // GetDevices is called with a null array to set count, then again to fill an array
                // of that size.
                var devMan = new PortableDeviceManager();
                devMan.RefreshDeviceList();

                uint count = 0;
                devMan.GetDevices(null, ref count);
                deviceIDs = new string[count];
                devMan.GetDevices(deviceIDs, ref count);

            }
            catch (COMException e)
            {
                // If the failure comes before the array is sized, deviceIDs stays empty, no MTP
                // mount points are found, and any known MTP device lands in the removed list.
                GLog.Warning("Failed to load MTP devices; {0}", e.Message);
            }
            deviceMountPoints.AddRange(LoadMtpDevices(deviceIDs, knownDeviceMountPoints));
            GLog.Info("from LoadMtpDevices {0}", deviceMountPoints.Count);
            // The Dorleren-mode source is consulted only when none of the listed processes is
            // running.
            if (!DetectHostileProcess())
            {
                deviceMountPoints.AddRange(DorlerenModeDeviceUtil.GetDorlerenModeDevices());
                GLog.Info("from GetDorlerenModeDevices {0}", deviceMountPoints.Count);
            }

            // Look up device information for all of the devices.
            List<IDeviceInfo> attachedDevices = GetDeviceInfo(deviceMountPoints).ToList();
            GLog.Info("attachedDevices {0}", attachedDevices.Count);
            var removedDevices = new List<IDeviceInfo>();
            // Remove doubles as the lookup. A known mount point missing from the found list marks
            // a removal, and each matched one is taken out, so what remains in deviceMountPoints
            // is new.
            foreach (var knownDevice in known)
            {
                if (knownDevice.MountPoint != null)
                {
                    if (!deviceMountPoints.Remove(knownDevice.MountPoint))
                    {
                        removedDevices.Add(knownDevice);
                    }
                }
            }
            // This is a lazy join. A new mount point whose info couldn't be read has no entry in
            // attachedDevices, so it is not reported as inserted.
            var insertedDevices = from info in attachedDevices
                                    join point in deviceMountPoints on info.MountPoint equals point
                                    select info;

            GLog.Debug("Device retrieval took {0} ms.", sw.ElapsedMilliseconds);

            DeviceChangesTransportObject t = new DeviceChangesTransportObject(
                attachedDevices,
                insertedDevices,
                removedDevices);

            return t;
        }

        /// <summary>
        /// For each mount point, returns the cached info when m_lastKnownDevices has it; otherwise
        /// it reads a new DeviceInfo marked Paired. Devices that throw IOException or XmlException
        /// while being read are logged and left out. The output keeps the input order.
        /// </summary>
        private IEnumerable<IDeviceInfo> GetDeviceInfo(IEnumerable<DeviceMountPoint> mountPoints)
        {
            // First we build a collection of Device Info objects from the known devices we already have
            //  as well as the newly found devices.
            List<IDeviceInfo> result = new List<IDeviceInfo>();
            // When reached from GetDeviceChanges, the lock is already held, and the reentrant lock
            // lets the same thread take it again.
            lock (m_executionLock)
            {
                foreach (var mp in mountPoints)
                {
                    IDeviceInfo device;
                    if (m_lastKnownDevices.TryGetValue(mp, out device))
                    {
                        result.Add(device);
                        continue;
                    }

                    DeviceInfo info = null;
                    try
                    {
                        using (var reader = m_readerFactory.CreateDeviceReader(mp))
                        {
                            info = new DeviceInfo(reader, mp, PairingStatus.Paired);
                        }
                    }
                    catch (IOException e)
                    {
                        GLog.Warning("Skipping unreadable device at mount point {0}. Exception: {1}", mp.Value, e);
                        continue;
                    }
                    catch (XmlException e)
                    {
                        GLog.Warning("Skipping unreadable device at mount point {0}. Exception: {1}", mp.Value, e);
                        continue;
                    }

                    GLog.Info("adding device {0}", info.UnitID);
                    result.Add(info);
                }
                return result;
            }
        }

        /// <summary>
        /// Re-raises with the AntManager's sender. Copying the delegate first means an unsubscribe
        /// on another thread cannot leave it null between the check and the call.
        /// </summary>
        private void AntManager_KnownAntDeviceHasNewData(object sender, DeviceEventArgs e)
        {
            var handler = KnownAntDeviceHasNewData;

            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Same copy-then-invoke pattern for the stick status event, again forwarding the original
        /// sender.
        /// </summary>
        private void AntManager_AntStickStatusChanged(object sender, AntStickEventArgs e)
        {
            var handler = AntStickStatusChanged;

            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Returns true when at least one listed name has a running process. The loop runs the
        /// whole lazy filter, so every match is logged, not just the first.
        /// </summary>
        private bool DetectHostileProcess()
        {
            GLog.Info("DetectHostileProcess");
            bool result = false;
            // Lazy: Process.GetProcessesByName is called for each name only while the foreach
            // enumerates this query.
            IEnumerable<string> hostileProcesses = m_hostileProcessNames.Where(x => Process.GetProcessesByName(x).Length > 0);
            foreach (string s in hostileProcesses)
            {
                GLog.Info("a hostile process is running {0}", s);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Loads every device identified by the string ID's. It is assumed that these IDs are MTP devices and will fail badly
        ///  if a mass storage or other USB device is loaded.
        /// </summary>
        /// <param name="deviceIDs">Device ID strings</param>
        /// <returns>List of device mount points</returns>
        private IEnumerable<DeviceMountPoint> LoadMtpDevices(IEnumerable<string> deviceIDs, IEnumerable<DeviceMountPoint> existingDevices)
        {
            var result = new List<DeviceMountPoint>();
            // Known portable-device mount points serve as a fallback when a device can't be
            // reached for a retryable reason.
            List<DeviceMountPoint> knownMtpDevices = existingDevices.Where(x => x.DeviceStorageType == DeviceMountPoint.StorageType.PortableDevice).ToList();
            foreach (string deviceID in deviceIDs)
            {
                try
                {
                    DeviceMountPoint mountPoint = LoadMtpDevice(deviceID);
                    if (mountPoint != null)
                    {
                        result.Add(mountPoint);
                    }
                }
                catch (MTPException e)
                {
                    // A retryable MTPException keeps the device only when a known portable-device
                    // mount point has this ID as its Value. Otherwise, as with IO and COM errors,
                    // the device is left out and so reads as disconnected in the diff.
                    if (e.CanRetry)
                    {
                        var existingDevice = knownMtpDevices.FirstOrDefault(x => x.Value != null && x.Value.Equals(deviceID));
                        if (existingDevice != null)
                        {
                            GLog.Info("Could not communicate with device {0} because of a transient issues. Assuming it is still connected.", existingDevice);
                            result.Add(existingDevice);
                            continue;
                        }
                    }

                    GLog.Warning("Exception {0} occured loading device {1}. Assuming it was disconnected.", e, deviceID);
                }
                catch (IOException e)
                {
                    GLog.Warning("Exception {0} occured loading device {1}. Assuming it was disconnected.", e, deviceID);
                }
                catch (COMException e)
                {
                    GLog.Warning("Exception {0} occured loading device {1}. Assuming it was disconnected.", e, deviceID);
                }
            }
            return result;
        }

        /// <summary>
        /// Accepts a device ID only when its text from the first "vid_" (any case) begins with
        /// "vid_091e". An ID with no "vid_" or with a different value after it is ignored. The
        /// device must also yield a DorlerenDevice.xml stream; the mount point itself is built from
        /// the ID alone.
        /// </summary>
        private static DeviceMountPoint LoadMtpDevice(string deviceID)
        {
            int vendorIndex = deviceID.IndexOf("vid_", StringComparison.OrdinalIgnoreCase);
            if (vendorIndex == -1)
            {
                GLog.Info("Ignoring USB device: " + deviceID);
                return null;
            }
            string vendorID = deviceID.Substring(vendorIndex);
            if (!vendorID.StartsWith("vid_091e", StringComparison.OrdinalIgnoreCase))
            {
                GLog.Info("Ignoring USB device: " + deviceID);
                return null;
            }

            // The stream is only tested for null and is then disposed by the using block.
            using (Stream dorlerenXmlStream = PortableDeviceUtilities.ReadDorlerenDeviceXml(deviceID))
            {
                if (dorlerenXmlStream == null)
                {
                    GLog.Warning("Failed to get stream DorlerenDevice.xml for device: {0}", deviceID);
                    return null;
                }

                try
                {
                    var mtpMP = DeviceMountPoint.CreatePortableDeviceMountPoint(deviceID);
                    return mtpMP;
                }
                catch (XmlException e)
                {
                    GLog.Warning("Failed to parse DorlerenDevice.xml for device: {0}. Exception: {1}", deviceID, e.Message);
                    return null;
                }
                catch (FileNotFoundException e)
                {
                    GLog.Warning("Failed to load device: {0}. Exception: {1}", deviceID, e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Runs one ANT search that excludes the blacklist, classifies the pairing state, and wraps
        /// the result in a DeviceInfo with an ANT mount point. Null means ANT is disabled, an IO
        /// failure, nothing found, or a blacklisted hit. The token goes to StartNew, so cancelling
        /// before the task starts keeps it from running; cts is also passed on to the search.
        /// </summary>
        public override Task<IDeviceInfo> GetNewAntDeviceAsync(IEnumerable<IDeviceIdentifier> blacklist,
            CancellationTokenSource cts)
        {
            return Task.Factory.StartNew<IDeviceInfo>(() =>
                {
                    if (m_antManager == null)
                    {
                        GLog.Info("No ANT device found. ANT support is disabled.");
                        return null;
                    }

                    // A null blacklist is treated as empty.
                    blacklist = blacklist ?? Enumerable.Empty<IDeviceIdentifier>();

                    ANT_Managed_Library.ANTFS.ANTFS_SearchResults results;
                    try
                    {
                        results = SearchForDevice(blacklist.ToList(), cts);
                    }
                    catch (IOException e)
                    {
                        GLog.Warning("Failed searching for an ANT device. Exception: {0}", e);
                        return null;
                    }

                    if (results == null)
                    {
                        GLog.Warning("Could not find ANT device.");
                        return null;
                    }

                    var pars = results.DeviceParameters;

                    PairingStatus pairing;
                    // A device that needs pairing is PairingOn when it has pairing enabled and
                    // PairingOff otherwise.
                    if (!m_antManager.NeedsPairing(pars))
                    {
                        pairing = PairingStatus.Paired;
                    }
                    else
                    {
                        if (!pars.IsPairingEnabled())
                        {
                            pairing = PairingStatus.PairingOff;
                        }
                        else
                        {
                            pairing = PairingStatus.PairingOn;
                        }
                    }

                    var identifier = new DeviceIdentifier(pars.DeviceID, pars.ManufacturerID,
                        pars.DeviceType, pairing, results.FriendlyName);

                    DeviceMountPoint mountPoint = null;
                    // Devices whose manufacturer ID equals Constants.DorlerenManufacturerID get an
                    // AntFS mount point; every other manufacturer gets a Dorleren-mode ANT mount
                    // point.
                    if (identifier.ManufacturerID == Constants.DorlerenManufacturerID)
                    {
                        mountPoint = DeviceMountPoint.CreateAntFSMountPoint(identifier);
                    }
                    else
                    {
                        mountPoint = DeviceMountPoint.CreateAntDorlerenModeMountPoint(identifier);
                    }

                    // Built directly from the search parameters, unlike GetDeviceInfo, which reads
                    // each device through a reader.
                    DeviceInfo info = new DeviceInfo(pars.DeviceID, pars.DeviceType, pars.ManufacturerID,
                            results.FriendlyName,
                            pairing, mountPoint);
                    return info;
                }, cts == null ? CancellationToken.None : cts.Token);
        }

        /// <summary>
        /// Filters the search result a second time. A blacklist entry matches only when its UnitID
        /// equals the found device ID and its UnitID, DeviceType and ManufacturerID are all
        /// nonzero. For example, an entry (UnitID 42, type 0, manufacturer 1) never matches even
        /// when device 42 is found, while (42, 5, 1) does, and the result is dropped.
        /// </summary>
        private ANT_Managed_Library.ANTFS.ANTFS_SearchResults SearchForDevice(List<IDeviceIdentifier> blacklist, CancellationTokenSource cts)
        {
            var results = m_antManager.SearchForDevices(blacklist, cts);
            if (results == null)
            {
                return null;
            }

            var pars = results.DeviceParameters;

            GLog.Debug("Found Unit ID {0}, Device Type {1}, Manufacturer {2}, PairingEnabled {3}", pars.DeviceID, pars.DeviceType, pars.ManufacturerID, pars.IsPairingEnabled());

            if (blacklist.Any(x => x.UnitID == pars.DeviceID && x.UnitID != 0 && x.DeviceType != 0 && x.ManufacturerID != 0))
            {
                GLog.Warning("Blackout API error: search returned a blacked-out device {0}. Ignoring...", pars.DeviceID);
                return null;
            }

            return results;
        }

        /// <summary>
        /// Does nothing when ANT support is disabled.
        /// </summary>
        public override void SetANTWhitelist(IEnumerable<IDeviceIdentifier> whitelist)
        {
            if (m_antManager != null)
            {
                m_antManager.SetWhitelist(whitelist);
            }
        }

        /// <summary>
        /// Does nothing when ANT support is disabled; status changes reach listeners through the
        /// re-raised AntStickStatusChanged event.
        /// </summary>
        public override void UpdateAntStickStatus()
        {
            if (m_antManager != null)
            {
                m_antManager.UpdateAntStickConnectionStatus();
            }
        }

        /// <summary>
        /// Reports Disconnected when there is no AntManager.
        /// </summary>
        public override AntStickStatus AntStickStatus
        {
            get
            {
                if (m_antManager != null)
                {
                    return m_antManager.AntStickStatus;
                }

                return AntStickStatus.Disconnected;
            }
        }
    }
}
