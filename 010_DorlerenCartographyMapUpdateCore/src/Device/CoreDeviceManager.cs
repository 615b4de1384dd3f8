/*
 * Keeps the process-wide record of devices in three sets: known devices, new devices waiting for
 * the user to accept them, and ignored devices. Only the known and ignored sets are saved as XML.
 * Startup reconciliation, library attach and detach events, and replayed refreshes all go through
 * OnDorlerenDeviceAttached and OnDeviceDetached, which create or update CoreDevice records, start
 * syncs and report to CoreWcfService. Unknown supported devices wait in the new set until
 * AcceptNewDevice moves them to the known set. A recursive ReaderWriterLockSlim guards the
 * dictionaries and the pending device, m_serverLock serialises per-unit server lookups with
 * Monitor wait and pulse, and m_refreshLock guards the refresh status.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Sync;
using Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.Device;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.Detection;
using Dorleren.Cartography.MapUpdate.Device.Detection.DotNet;
using Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.GLib.Threading;

namespace Dorleren.Cartography.MapUpdate.CoreService.Device
{
    /// <summary>
    ///     Core device manager.
    /// </summary>
    internal sealed class CoreDeviceManager : IGSerializable, IGLoggable
    {
        /// <summary>
        ///     Device type value meaning that no device type is set.
        /// </summary>
        private const ushort TCX_DEVICE_TYPE_NONE = 0xFFFF;

        /// <summary>
        ///     Instance of the device manager.
        /// </summary>
        private static readonly CoreDeviceManager s_instance;

        /// <summary>
        ///     The device lib instance.
        /// </summary>
        private readonly DeviceManager m_deviceLib = DeviceManager.Instance;

        /// <summary>
        /// Holds one detail-retrieval status per unit id, and that same object is sent with every
        /// device notification for the unit. The dictionary is concurrent, so lookups need no lock,
        /// but each status's IsRetrieving flag is only read and changed while m_serverLock is held.
        /// </summary>
        private readonly ConcurrentDictionary<long, CoreDeviceDetailRetrievalStatus> m_deviceDetailRetrievalStatuses =
            new ConcurrentDictionary<long, CoreDeviceDetailRetrievalStatus>();

        /// <summary>
        ///     Contains the "old" devices (e.g. devices a user already knows)
        /// </summary>
        private Dictionary<long, CoreDevice> m_devices;

        /// <summary>
        ///     Contains the "new" devices, that were not acknowledged by the user yet.
        /// </summary>
        private Dictionary<long, CoreDevice> m_newDevices;

        /// <summary>
        ///     Contains the devices the user chose to ignore.
        /// </summary>
        private Dictionary<long, IDeviceIdentifier> m_ignoredDevices;

        /// <summary>
        ///     The authenticated device that is waiting to be accepted.
        /// </summary>
        private IDevice m_pendingDevice;

        /// <summary>
        ///     Replaces the m_pendingDevice variable for ANT searches, allowing ANT searches to be cancelled
        /// </summary>
        private CancellationTokenSource m_antSearchCanceller;

        /// <summary>
        ///     The state lock
        /// </summary>
        private readonly ReaderWriterLockSlim m_stateLock = new ReaderWriterLockSlim(
            LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Monitor used by UpdateDeviceDetails and RegisterContactForDevice. A thread that finds
        /// IsRetrieving set for its unit waits here, and the thread that clears the flag calls
        /// PulseAll so that every waiter re-checks its own unit.
        /// </summary>
        private object m_serverLock = new object();

        /// <summary>
        /// Guards m_attachedDevicesRefreshStatus. RefreshAttachedDevicesTask_Completed takes this
        /// lock while already holding the state write lock, so code holding this lock must not then
        /// wait for m_stateLock.
        /// </summary>
        private object m_refreshLock = new object();

        /// <summary>
        /// A new object replaces this one when a refresh starts and again when it finishes. While a
        /// refresh runs, only its IncludingIgnored flag is changed in place. It starts in the
        /// not-refreshing state.
        /// </summary>
        private CoreAttachedDevicesRefreshStatus m_attachedDevicesRefreshStatus;

        /// <summary>
        ///     The singleton instance.
        /// </summary>
        internal static CoreDeviceManager Instance
        {
            // The static constructor creates the single instance, so every caller shares one set
            // of dictionaries and locks.
            get { return s_instance; }
        }

        /// <summary>
        /// Minimum age of LastExtendedDetailCheckTime before UpdateDeviceDetails fetches missing
        /// details unless the call is forced. For example, a check 6.5 days old fetches nothing,
        /// while one 7 days old may fetch.
        /// </summary>
        private static TimeSpan ExtendedDetailTimeThreshold
        {
            get { return TimeSpan.FromDays(7); }
        }

        /// <summary>
        ///     Static constructor
        /// </summary>
        static CoreDeviceManager()
        {
            s_instance = new CoreDeviceManager();
        }

        /// <summary>
        ///     Prevents a default instance of the <see cref="CoreDeviceManager" /> class from being created.
        /// </summary>
        private CoreDeviceManager()
        {
            // All three sets start empty. Deserialize replaces the ignored set and refills the
            // known set, but the new set is never saved or loaded, so unaccepted devices do not
            // survive a restart.
            m_devices = new Dictionary<long, CoreDevice>();
            m_newDevices = new Dictionary<long, CoreDevice>();
            m_ignoredDevices = new Dictionary<long, IDeviceIdentifier>();
            m_attachedDevicesRefreshStatus = new CoreAttachedDevicesRefreshStatus(false);
        }

        /// <summary>
        /// Builds the snapshot under the read lock, so the devices and ignored entries come from
        /// one consistent state. New devices and the pending device are left out. Each ignored
        /// entry keeps only its five identifier fields, and Deserialize reads them back by the same
        /// element names.
        /// </summary>
        public XElement Serialize(string elementName)
        {
            using (m_stateLock.EnterAndHoldReadLock())
            {
                XElement root = new XElement(elementName);

                // add the devices the app knows about
                root.AddList("Devices", "Device", GetAllDevices());

                // add ignored devices
                XElement ignoredRoot = new XElement("IgnoredDevices");

                foreach (IDeviceIdentifier ignDevice in m_ignoredDevices.Values)
                {
                    ignoredRoot.Add(
                        new XElement("IgnoredDevice").AddElement("UnitID", ignDevice.UnitID)
                            .AddElement("DeviceType", ignDevice.DeviceType)
                            .AddElement("ManufacturerID", ignDevice.ManufacturerID)
                            .AddElement("Model", ignDevice.Model)
                            .AddElement("PairingStatus", ignDevice.PairingStatus));
                }

                root.Add(ignoredRoot);

                return root;
            }
        }

        /// <summary>
        /// Rebuilds state under the write lock. The ignored set is replaced first because the known
        /// devices read next are filtered through IsDeviceIgnored, so a unit that is both saved and
        /// ignored is dropped. Dictionary.Add throws on a repeated UnitID in either list. Because
        /// m_devices is cleared before parsing, a failure at that point leaves the known set empty.
        /// </summary>
        public void Deserialize(XElement xml)
        {
            using (m_stateLock.EnterAndHoldWriteLock())
            {
                Dictionary<long, IDeviceIdentifier> ignoredDevices = new Dictionary<long, IDeviceIdentifier>();
                XElement ignoredDevicesRoot = xml.ElementAnyNS("IgnoredDevices");
                foreach (XElement ignoredDeviceId in ignoredDevicesRoot.ElementsAnyNS("IgnoredDevice"))
                {
                    long unitID = ignoredDeviceId.ParseElementAnyNS<long>("UnitID");
                    ushort deviceType = ignoredDeviceId.ParseElementAnyNS<ushort>("DeviceType");
                    ushort manId = ignoredDeviceId.ParseElementAnyNS<ushort>("ManufacturerID");
                    string model = ignoredDeviceId.ParseElementAnyNS<string>("Model");
                    PairingStatus pairStatus = ignoredDeviceId.ParseElementAnyNS<PairingStatus>("PairingStatus");
                    ignoredDevices.Add(unitID, new DeviceIdentifier(unitID, manId, deviceType, pairStatus, model));
                }

                m_ignoredDevices = ignoredDevices;

                // deserialize devices
                m_devices.Clear();
                List<CoreDevice> devices = xml.ParseListAnyNS<CoreDevice>("Devices", "Device");
                // IsDeviceIgnored takes the read lock inside this write lock, which the
                // SupportsRecursion policy allows.
                devices.Where(x => !IsDeviceIgnored(x.UnitId)).ForEach(x => m_devices.Add(x.UnitId, x));
            }
        }

        /// <summary>
        /// Logs the known and ignored sets under the read lock; the new set is not logged.
        /// </summary>
        public void Log(GLogWriter writer)
        {
            using (m_stateLock.EnterAndHoldReadLock())
            {
                writer.Log(GetAllDevices(), "Devices");
                writer.Log(m_ignoredDevices, "m_ignoredDevices", "IgnoredDevice", "UnitId", "IgnoreType");
            }
        }

        /// <summary>
        ///     Prepares the manager for operation.
        /// </summary>
        internal void InitializeDeviceLibrary()
        {
            // All of the work runs on a pool thread, so the method returns at once. The steps
            // share one try block: an exception at any step is logged and skips every later step,
            // including the event subscription, the image moves and the detail refresh.
            ThreadPool.QueueUserWorkItem(delegate
            {
                using (new GLogScope(GLogLevel.Info, "CoreDeviceManager.InitializeDeviceLibrary.BackgroundThread"))
                {
                    try
                    {
                        // prepare device lib
                        Task<IEnumerable<IDeviceInfo>> t = Dorleren.Cartography.MapUpdate.Device.Detection.DeviceManager.Instance.FindAttachedDevicesAsync();
                        // Blocks this pool thread until the attached-device scan finishes. Ignored
                        // units are filtered out before each remaining device is fully loaded.
                        t.Wait();
                        IEnumerable<IDeviceInfo> attached = t.Result;
                        var unignored = attached.Where(x => !IsDeviceIgnored(x.UnitID));
                        Task<List<IDevice>> t2 = LoadDevicesForLegacyAsync(unignored);
                        t2.Wait();
                        IEnumerable<IDevice> attachedDevices = t2.Result;
                        {
                            // The write lock covers the whole reconciliation, so no setter or
                            // reader sees the sets half updated.
                            using (m_stateLock.EnterAndHoldWriteLock())
                            {
                                // already attached deevices -before library initialize have ATTACH event
                                foreach (DorlerenDevice di in attachedDevices)
                                {
                                    // Devices attached before startup raised no attach event, so
                                    // each one goes through the path an event would use. Known
                                    // units get fresh info and a sync, and unknown supported units
                                    // go into the new set.
                                    OnDorlerenDeviceAttached(di);
                                }

                                // needed detached devices -after library initialize there was not ATTACH event
                                m_devices.Values.Where(cd => !attachedDevices.Any(gd => gd.UnitID == cd.UnitId)).ForEach(
                                    cd => { OnDeviceDetached(cd); }); // must call directly, the DevicesChangedEvent didnt fire, because the devices were attached before the library was initalized

                                // support some older dorleren modes that didn't include a valid DeviceType
                                m_devices.Values.Where(
                                    deviceValue =>
                                        deviceValue.ManufacturerID == 0 &&
                                        (deviceValue.SoftwarePartNumber == "006-B1446-00" ||
                                         deviceValue.SoftwarePartNumber == "006-B1018-00")).ForEach(
                                             deviceValue => deviceValue.ManufacturerID = 1);

                                // ANT WHITELIST
                                IEnumerable<IDeviceIdentifier> devicesToWhitelist =
                                    m_devices.Values.Where(x => x.IsAnt()).Select(x => x.ToDeviceIdentifier());
                                // By this point, known units missing from the attached list have
                                // had their mount point cleared, and records with ManufacturerID 0
                                // and one of the two listed part numbers now carry 1. The
                                // whitelist is then built from accepted devices only, because new
                                // devices are not in m_devices.
                                m_deviceLib.SetANTWhitelist(devicesToWhitelist);
                            }
                        }
                        // save to disk
                        this.Save();

                        // register for change events
                        Dorleren.Cartography.MapUpdate.Device.Detection.DeviceManager.Instance.DevicesChangedEvent +=
                            DeviceLibrary_DevicesChangedEvent;

                        // Move device images from temporary folders into a permanent one if needed
                        List<CoreDevice> allDevices = GetAllDevices();
                        foreach (CoreDevice device in allDevices.Where(x => !string.IsNullOrEmpty(x.GraphicPath)))
                        {
                            // Only images under the app-data path are moved. For unit 12345 with a
                            // .png image, the target is 12345.png in the DeviceImages folder under
                            // the program-data path. File.Move throws if that target already
                            // exists, which sends the image down the failure branch below.
                            string tempDirecctory = GPath.MakeAppDataPath();
                            string graphicPath = device.GraphicPath;
                            if (graphicPath.StartsWith(tempDirecctory))
                            {
                                string extension = Path.GetExtension(graphicPath);
                                string fileName = string.Format("{0}{1}", device.UnitId, extension);
                                string folder = GPath.MakeProgramDataPath(@"DeviceImages");
                                string newPath = GPath.SafeCombine(folder, fileName);
                                GDirectory.EnsureExists(PathType.Directory, folder);

                                GLog.Log("Moving device image for unit {0} from {1} to {2}.", device.UnitId, graphicPath, newPath);
                                try
                                {
                                    File.Move(graphicPath, newPath);
                                    device.GraphicPath = newPath;
                                }
                                catch (Exception ex)
                                {
                                    // On failure the temporary file is deleted, and any error from
                                    // that delete is ignored. GraphicPath is cleared, so
                                    // UpdateDeviceDetails sees an empty path and fetches extended
                                    // details again once the threshold allows.
                                    GLog.Warning("Failed to move image file {0}.", fileName);
                                    GLog.Warning(ex);
                                    try
                                    {
                                        GFile.Delete(graphicPath);
                                    }
                                    catch
                                    {
                                        // discard
                                    }

                                    device.GraphicPath = null;
                                }
                            }
                        }

                        // Queues a background detail refresh for every known device. That refresh
                        // saves only if at least one device changed.
                        UpdateDeviceDetailsAsync(allDevices);
                    }
                    catch (Exception e)
                    {
                        //error while refreshing the device list
                        //this could happen if the user has no permissions or
                        //when a hardware error occurs!?

                        GLog.Error("Failed to initialize device library.");
                        GLog.Error(e);
                    }
                }
            });
        }

        /// <summary>
        ///     Saves the object to disk.
        /// </summary>
        internal void Save()
        {
            // Every setter calls this, so each single change serialises the full state again under
            // the DeviceManager element.
            this.SerializeToFile("DeviceManager", Program.PersistFilePath);
        }

        /// <summary>
        ///     Loads the object from disk.
        /// </summary>
        internal void Load()
        {
            // Restores the saved state, then fills in IsSupportedByConnect for records that lack
            // it. Only five market segments ask the server, each on its own task so that Load does
            // not wait for them. Every other segment is set to false at once. A failed request
            // leaves the value null, so the next Load retries it.
            using (new GLogScope())
            {
                // deserialize saved state
                this.DeserializeFromFile("DeviceManager", Program.PersistFilePath);

                // check if we're missing any supported-by-connect data
                IEnumerable<CoreDevice> devicesMissingSupported =
                    m_devices.Values.Where(x => x != null && x.IsSupportedByConnect == null);
                if (devicesMissingSupported.Any())
                {
                    GLog.Info("Checking if Connect supports existing devices.");

                    foreach (CoreDevice device in devicesMissingSupported)
                    {
                        // Asynchronously call Connect for market segments that need it
                        if (device.MarketSegment == CoreMarketSegment.Outdoor ||
                            device.MarketSegment == CoreMarketSegment.Recreation ||
                            device.MarketSegment == CoreMarketSegment.PersonalElectronics ||
                            device.MarketSegment == CoreMarketSegment.Golf ||
                            device.MarketSegment == CoreMarketSegment.ConveniencePerformance
                            )
                        {
                            // The copy captured by the task makes each task check its own device.
                            CoreDevice deviceToCheck = device;
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    GLog.Info(string.Format("Checking Connect for support for device {0}.",
                                        deviceToCheck.UnitId));
                                    bool isSupported = GetDeviceIsSupportedByConnect(deviceToCheck);
                                    SetDeviceIsSupportedByConnect(deviceToCheck.UnitId, isSupported);
                                }
                                catch (Exception ex)
                                {
                                    GLog.Error(
                                        string.Format(
                                            "Call to Connect failed for device {0}, leaving value null until next load.",
                                            deviceToCheck.UnitId));
                                    GLog.Error(ex);
                                }
                            });
                        }
                        else
                        {
                            // SetDeviceIsSupportedByConnect saves and notifies for each device, so
                            // a load with many such records rewrites the state once per record.
                            SetDeviceIsSupportedByConnect(device.UnitId, false);
                        }
                    }
                }

                GLog.Log(this, "Device Manager");
            }
        }

        /// <summary>
        ///     Refreshes the attached devices.
        /// </summary>
        /// <param name="includeIgnored">if set to <c>true</c> also refreshes ignored devices.</param>
        internal void BeginRefreshingAttachedDevices(bool includeIgnored)
        {
            using (new GLogScope())
            {
                // Only one refresh runs at a time. A call made during a running refresh just
                // overwrites IncludingIgnored and returns without restarting the refresh.
                // DeviceLibrary_DevicesChangedEvent reads that flag when it filters inserted
                // devices.
                lock (m_refreshLock)
                {
                    if (m_attachedDevicesRefreshStatus.IsRefreshing)
                    {
                        m_attachedDevicesRefreshStatus.IncludingIgnored = includeIgnored;
                        return;
                    }

                    m_attachedDevicesRefreshStatus = new CoreAttachedDevicesRefreshStatus(true, includeIgnored);
                }

                // include last known devices as a baseline and remove details for the ones which are currently attached
                List<IDeviceInfo> tempAttachedDeviceInfos = new List<IDeviceInfo>();
                // The library's last known devices are replayed as inserts when they are unknown,
                // or known but unmounted, so the client hears about them before the slower
                // connection scan finishes. Units that are already mounted are skipped.
                using (m_stateLock.EnterAndHoldReadLock())
                {
                    tempAttachedDeviceInfos.AddRange(
                        m_deviceLib.LastKnownDevices.Where(
                            gd => !HasDevice(gd.UnitID) || GetDevice(gd.UnitID).MountPoint == null));
                }

                if (tempAttachedDeviceInfos.Any())
                {
                    IEnumerable<IDeviceInfo> noDevices = Enumerable.Empty<IDeviceInfo>();
                    // The handler is async void, so this call returns at its first await, and the
                    // replay overlaps the connection scan started below.
                    DeviceLibrary_DevicesChangedEvent(this,
                        new DeviceListEventArgs(tempAttachedDeviceInfos, noDevices));
                }

                Task<DeviceConnections> task = m_deviceLib.FindDeviceConnectionsAsync();
                // ContinueWith runs whether the scan succeeds, faults or is cancelled. The refresh
                // status is therefore reset to not refreshing whenever the task ends.
                task.ContinueWith(RefreshAttachedDevicesTask_Completed);
            }
        }

        /// <summary>
        ///     Gets the attached devices refresh status.
        /// </summary>
        /// <returns>The attached devices refresh status.</returns>
        internal CoreAttachedDevicesRefreshStatus GetAttachedDevicesRefreshStatus()
        {
            using (new GLogScope())
            {
                lock (m_refreshLock)
                {
                    // Returns the live status object, not a copy. A later refresh replaces the
                    // field rather than this object, but a call made during a refresh can still
                    // change IncludingIgnored on it.
                    return m_attachedDevicesRefreshStatus;
                }
            }
        }

        /// <summary>
        ///     Determines if whether a device with a given unit id is known.
        /// </summary>
        /// <param name="unitId">The unit id.</param>
        /// <returns><c>True</c> if the device is known, <c>false</c> otherwise.</returns>
        internal bool HasDevice(long unitId)
        {
            // Checks the known set only, so new and ignored units return false. The recursive lock
            // lets this run inside a caller's read, upgradeable or write lock.
            using (m_stateLock.EnterAndHoldReadLock())
            {
                return m_devices.ContainsKey(unitId);
            }
        }

        /// <summary>
        /// True only for units in the new set, which are detected but not yet accepted, ignored or
        /// detached.
        /// </summary>
        internal bool IsNewDevice(long unitId)
        {
            using (m_stateLock.EnterAndHoldReadLock())
            {
                return m_newDevices.ContainsKey(unitId);
            }
        }

        /// <summary>
        /// Checked when restoring saved devices, at startup, and for inserted devices unless the
        /// current refresh includes ignored ones.
        /// </summary>
        internal bool IsDeviceIgnored(long unitId)
        {
            using (m_stateLock.EnterAndHoldReadLock())
            {
                return m_ignoredDevices.ContainsKey(unitId);
            }
        }

        /// <summary>
        ///     Gets a device by its unit id.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">If no device with the given unit id exists.</exception>
        internal CoreDevice GetDevice(long unitId)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldReadLock())
            {
                // A missing unit never yields null here; ArgumentException is thrown instead.
                // Callers that must tolerate a missing unit use TryGetDevice.
                if (!m_devices.TryGetValue(unitId, out device))
                {
                    throw new ArgumentException(string.Format("No device exists with unit id: {0}", unitId));
                }
            }

            return device;
        }

        /// <summary>
        ///     Gets a device by its unit ID.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <param name="device">Device to get. If the device is not found, this value is <c>null</c>.</param>
        /// <returns>
        ///     <c>true</c> if the device was found, <c>false</c> otherwise.
        /// </returns>
        internal bool TryGetDevice(long unitId, out CoreDevice device)
        {
            using (m_stateLock.EnterAndHoldReadLock())
            {
                return m_devices.TryGetValue(unitId, out device);
            }
        }

        /// <summary>
        ///     Ignores a known or new device.
        /// </summary>
        /// <param name="unitId">The unit id of the device to ignore.</param>
        internal void IgnoreDevice(long unitId)
        {
            // A known device is forgotten fully first, which removes its cached updates and
            // rebuilds the whitelist. A new device is only dropped from the new set. Either way
            // its identifier goes into the ignored set. An id in neither set changes nothing and
            // is not saved.
            using (m_stateLock.EnterAndHoldWriteLock())
            {
                CoreDevice device = null;
                if (HasDevice(unitId))
                {
                    device = m_devices[unitId];
                    ForgetDevice(unitId);
                }
                else if (IsNewDevice(unitId))
                {
                    device = m_newDevices[unitId];
                    m_newDevices.Remove(unitId);
                }

                if (device != null)
                {
                    m_ignoredDevices[unitId] = device.ToDeviceIdentifier();
                    Save();
                }

                // stop waiting for anything on this device
                if (!m_newDevices.Any())
                {
                    // Once no new devices remain, the device IO is no longer kept alive.
                    // GetNewAntDevice turns it on when it adds one.
                    CoreDeviceIO.Instance.KeepAlive(false);
                }
            }
        }

        /// <summary>
        ///     Accepts/Acknowledges a new device and moves it to the device storage.
        /// </summary>
        /// <param name="unitID">The unit ID which should be accepted.</param>
        public CoreDeviceDto AcceptNewDevice(long unitID)
        {
            CoreDevice newDevice;
            using (m_stateLock.EnterAndHoldReadLock())
            {
                // A unit that is not in the new set returns null, including one already accepted,
                // so a repeated call does not accept the same unit twice.
                if (!m_newDevices.ContainsKey(unitID))
                {
                    return null;
                }
                newDevice = m_newDevices[unitID];
            }

            IDevice pendingDevice = null;
            using (m_stateLock.EnterAndHoldWriteLock())
            {
                // AuthenticateDeviceAsync leaves the loaded device in this single pending slot.
                // Taking it here and clearing the slot avoids reading the device again. Pending
                // data for another unit is left in place.
                if (m_pendingDevice != null && m_pendingDevice.UnitID == unitID)
                {
                    pendingDevice = m_pendingDevice;
                    m_pendingDevice = null;
                }
            }

            if (pendingDevice == null)
            {
                try
                {
                    // With no pending data, the device is read now and this call blocks on the
                    // task. Wait wraps failures in an AggregateException, so the authentication
                    // case is recognised through InnerException.
                    Task<IDevice> task = m_deviceLib.LoadDeviceAsync(newDevice.MountPoint);
                    task.Wait();
                    pendingDevice = task.Result;
                }
                catch (AggregateException e)
                {
                    if (e.InnerException is AuthIOException)
                    {
                        // The authentication failure is reported to the client and null is
                        // returned. The unit stays in the new set, so it can be accepted after a
                        // later authentication.
                        SetDeviceNeedsReAuthentication(unitID, true);
                        CoreException ex = new CoreException(
                            CoreExceptionTypes.AuthenticationFailed,
                            "Device could not be authenticated", Environment.StackTrace, e);
                        CoreWcfService.Instance.OnAuthenticationFail(ex);
                        return null;
                    }
                    GLog.Warning("Failed to accept device {0}. Exception: {1}", unitID, e.InnerException);
                    // Any other load failure propagates to the caller as the original
                    // AggregateException after it is logged.
                    throw;
                }
            }
            
            if (pendingDevice == null)
            {
                string msg = string.Format("Failed to load device {0}.", unitID);
                GLog.Warning(msg);
                throw new CoreException(msg);
            }

            using (m_stateLock.EnterAndHoldWriteLock())
            {
                // The new record's info is refreshed from the loaded device under the write lock
                // before the record moves to the known set.
                newDevice.UpdateInfoFromIDevice(pendingDevice);
            }

            return AcceptNewDevice(newDevice);
        }

        /// <summary>
        /// Makes this record the stored object for its unit in the known set, replacing any earlier
        /// one. FinishMigration also calls this for records that were never in the new set, and in
        /// that case the removals below do nothing.
        /// </summary>
        private CoreDeviceDto AcceptNewDevice(CoreDevice newDevice)
        {
            using (m_stateLock.EnterAndHoldWriteLock())
            {
                m_devices[newDevice.UnitId] = newDevice;
                IEnumerable<IDeviceIdentifier> ants = m_devices.Values.Where(x => x.IsAnt()).Select(
                    x => x.ToDeviceIdentifier());
                // The whitelist is rebuilt from every known ANT device, so it now includes the
                // accepted unit if that unit is an ANT device.
                m_deviceLib.SetANTWhitelist(ants);
                m_newDevices.Remove(newDevice.UnitId);

                // Accepting a unit also clears any earlier ignore entry for it.
                m_ignoredDevices.Remove(newDevice.UnitId);
            }

            // The sync starts outside the state lock. Firmware updating is requested only for the
            // PersonalElectronics segment.
            CoreSyncManager.Instance.StartSync(newDevice, userInitiated: true, initiatedFromClient: true, updateFirmware: newDevice.MarketSegment == CoreMarketSegment.PersonalElectronics);

            if (CoreDevice_Ephemeris.EphemerisDataType(newDevice) != null)
            {
                CoreSyncManager.Instance.GetEphemerisData(newDevice);
            }

            // stop waiting for anything on this device
            if (!m_newDevices.Any())
            {
                CoreDeviceIO.Instance.KeepAlive(false);
            }

            // The state is saved after the move and the sync start, and the returned DTO is built
            // from the same stored record.
            Save();

            return new CoreDeviceDto(newDevice);
        }

        /// <summary>
        ///     Sets the name of the device.
        /// </summary>
        /// <param name="unitId">The unit id.</param>
        /// <param name="friendlyName">The friendly name.</param>
        internal void SetDeviceFriendlyName(long unitId, string friendlyName)
        {
            
            // Pattern shared by the setters below: an upgradeable read lock covers both the lookup
            // and the change, and the write lock is taken only for the assignment. Only one thread
            // can hold the upgradeable lock, so two setters cannot interleave lookup and write.
            // GetDevice throws for an unknown unit, so nothing is saved or sent. Save and the
            // notification run after the lock is released.
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.FriendlyName = friendlyName;
                }
                
            }
            
            Save();

            // The notification carries the unit's detail-retrieval status, which is created on
            // first use if the unit has none yet.
            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        ///     Sets device's new language pack list.
        ///     This list represents the new language packs that should be installed on the device in sync.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <param name="locales">The language pack locales</param>
        internal void SetDeviceLanguagePacks(long unitId, List<string> locales)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                // Same lookup-then-assign pattern; an unknown unit throws before anything is saved
                // or sent.
                device = GetDevice(unitId);

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.LanguagePacks = locales;
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        ///     Sets the list of map products that the user will not put onto the device even though they are updated
        ///     because they have either a map free trial or have longer been authorized.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <param name="rejectedMaps">The maps to reject.</param>
        internal void SetDeviceRejectedMaps(long unitId, List<string> rejectedMaps)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                // Same pattern. The list given by the caller is assigned as the device's
                // rejected-map list.
                device = GetDevice(unitId);

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.RejectedMaps = rejectedMaps;
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }


        /// <summary>
        ///     Sets the device historical transfer rate.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <param name="transferRate"> The new historical transfer rate value. </param>
        internal void SetDeviceHistoricalTransferRate(long unitId, double transferRate)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                // Unlike most setters, an unknown unit is logged and skipped rather than thrown,
                // and nothing is saved or sent.
                if (!TryGetDevice(unitId, out device))
                {
                    GLog.Warning("Tried to set historical transfer rate on device {0}, which does not exist", unitId);
                    return;
                }

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.HistoricalTransferRate = transferRate;
                }
            }

            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        ///     Sets a device's installed map to a new part number.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <param name="oldPartNumber">The old part number.</param>
        /// <param name="newPartNumber">The new part number.</param>
        internal void SetDeviceInstalledMap(long unitId, string oldPartNumber, string newPartNumber)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);

                // Only the first update file whose part number equals the old one is replaced. The
                // replacement keeps the path, file name and versions but is added at the end of
                // the list. If nothing matches, the device is still saved and a notification is
                // still sent.
                CoreDeviceUpdateFileDto item = device.UpdateFiles.FirstOrDefault(
                    x => x.PartNumber.Equals(oldPartNumber));
                if (item != null)
                {
                    using (m_stateLock.EnterAndHoldWriteLock())
                    {
                        device.UpdateFiles.Remove(item);
                        device.UpdateFiles.Add(new CoreDeviceUpdateFileDto(
                            newPartNumber, item.FilePath, item.FileName, item.MajorVersion, item.MinorVersion));
                    }
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        ///     Sets a device's installed software to a new version.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <param name="partNumber">The part number.</param>
        /// <param name="newVersion">The new version.</param>
        internal void SetDeviceInstalledSoftware(long unitId, string partNumber, string newVersion)
        {
            CoreDevice device;

            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);

                // The version is stored only when partNumber equals the device's software part
                // number. Dots are removed, so "3.50" is stored as "350".
                if (device.SoftwarePartNumber.Equals(partNumber))
                {
                    using (m_stateLock.EnterAndHoldWriteLock())
                    {
                        device.SoftwareVersion = newVersion.Replace(".", string.Empty);
                    }
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        /// Unlike the other setters, this one saves but sends no device-updated notification.
        /// </summary>
        internal void SetDeviceIsUpdateAutoStartEnabled(long unitId, bool isUpdateAutoStartEnabled)
        {
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                CoreDevice device = GetDevice(unitId);
                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.IsUpdateAutoStartEnabled = isUpdateAutoStartEnabled;
                }
            }
            Save();
        }

        /// <summary>
        ///     Sets a device's can send usage data setting.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <param name="canSendUsageData">if set to <c>true</c> [can send usage data].</param>
        internal void SetDeviceCanSendUsageData(long unitId, bool canSendUsageData)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.CanSendUsageData = canSendUsageData;
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        ///     Sets a device's should always backup setting.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <param name="shouldAlwaysBackup">if set to <c>true</c> [should always backup].</param>
        internal void SetDeviceShouldAlwaysBackup(long unitId, bool shouldAlwaysBackup)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.ShouldAlwaysBackup = shouldAlwaysBackup;
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        /// Sets the device whether is hybrid.
        /// </summary>
        /// <param name="unitId">The unit ID of the device.</param>
        /// <param name="isHybrid">If true, then the device is hybrid</param>
        internal void SetDeviceIsHybrid(long unitId, bool isHybrid)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                // Unlike GetDevice, this lookup also finds units still in the new set. HasDevice
                // and IsNewDevice both re-enter the held upgradeable lock. An id in neither set
                // throws ArgumentException.
                if (HasDevice(unitId))
                {
                    device = m_devices[unitId];
                }
                else if (IsNewDevice(unitId))
                {
                    device = m_newDevices[unitId];
                }
                else
                {
                    throw new ArgumentException(string.Format("No device exists with unit id: {0}", unitId));
                }

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.IsHybrid = isHybrid;
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        ///     Sets whether a device can be updated from the MUAS website.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <param name="isSupported">The is supported value from Connect.</param>
        internal void SetDeviceIsSupportedByConnect(long unitId, bool isSupported)
        {
            // Turns a null IsSupportedByConnect into a definite value. Load uses this both for
            // server answers and to set false for segments the server is not asked about.
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.IsSupportedByConnect = isSupported;
                }
            }

            GLog.Info(string.Format("IsSupportedByConnect for device {0} set to {1}", unitId, isSupported));
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        /// Set whether the device has seen an activity tracker error
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        /// <param name="hasSeenActivityTrackerError">if set to <c>true</c> [has seen error].</param>
        internal void SetDeviceHasSeenActivityTrackerError(long unitId, bool hasSeenActivityTrackerError)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.HasSeenActivityTrackerError = hasSeenActivityTrackerError;
                }
            }

            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        /// Maps one CoreSyncSetting onto one device flag. A setting with no case here changes
        /// nothing, but the device is still saved and a notification is still sent.
        /// </summary>
        public void SetDeviceSyncSetting(long unitId, CoreSyncSetting setting, bool value)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    switch (setting)
                    {
                        case CoreSyncSetting.AutoInstallSoftware:
                            device.ShouldAutoInstallSoftware = value;
                            break;

                        case CoreSyncSetting.AutoSync:
                            device.ShouldAutoSync = value;
                            break;
                    }
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        ///     Sets the device's social profile.
        /// </summary>
        /// <param name="unitId">The unit ID of the device.</param>
        /// <param name="profile">The social profile.</param>
        public void SetDeviceSocialProfile(long unitId, CoreSocialProfileDto profile)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.SocialProfile = profile;
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        ///     Sets the device's OAuth status.
        /// </summary>
        /// <param name="unitId">The unit ID of the device.</param>
        internal void SetDeviceNeedsOAuth(long unitId, bool needsOAuth)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);
                
                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    device.NeedsNewOAuthData = needsOAuth;
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }

        /// <summary>
        ///     Sets whether we need to re-auth a device before communicating with it.
        /// </summary>
        /// <param name="unitId">The unit ID of the device.</param>
        public void SetDeviceNeedsReAuthentication(long unitId, bool needsReAuth)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                // Looks in the known set only. For any other unit the flag is left alone, but Save
                // and the notification still run.
                if (TryGetDevice(unitId, out device))
                {
                    using (m_stateLock.EnterAndHoldWriteLock())
                    {
                        device.NeedsReAuthentication = needsReAuth;
                    }
                }
            }
            Save();

            CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
        }


        /// <summary>
        ///     Registers a new e-mail address for a device.
        /// </summary>
        /// <param name="unitId">The unit ID of the device.</param>
        /// <param name="emailAddress">The email address.</param>
        /// <param name="didOptIn">Whether the user opted in to be contacted.</param>
        public void RegisterContactForDevice(long unitId, string emailAddress, bool didOptIn)
        {
            // Returns at once because the registration runs on a pool thread. Its result reaches
            // the client only through the device-updated notification.
            ThreadPool.QueueUserWorkItem(delegate
            {
                using (new GLogScope(GLogLevel.Info, "CoreDeviceManager.RegisterContactForDevice_ThreadPoolWorker"))
                {
                    // wait for any other extended detail retrieval to complete
                    lock (m_serverLock)
                    {
                        // Waits until no detail retrieval or registration is running for this
                        // unit, then claims the unit by setting IsRetrieving before leaving the
                        // lock, so UpdateDeviceDetails for the unit waits in turn. The outer check
                        // only controls logging. The loop re-checks after every PulseAll because a
                        // pulse may have been meant for another unit.
                        if (GetOrAddDeviceDetailRetrievalStatus(unitId).IsRetrieving)
                        {
                            while (GetOrAddDeviceDetailRetrievalStatus(unitId).IsRetrieving)
                            {
                                GLog.Log("Waiting for details to be retrieved for device...");
                                Monitor.Wait(m_serverLock);
                            }
                            GLog.Log("Extended details have been retrieved for device.");
                        }

                        GetOrAddDeviceDetailRetrievalStatus(unitId).IsRetrieving = true;
                    }

                    CoreDevice originalDevice;

                    bool wasRegistered = false;
                    try
                    {
                        using (m_stateLock.EnterAndHoldReadLock())
                        {
                            originalDevice = GetDevice(unitId);
                        }

                        // A web failure is not raised to anyone; it only leads to the Postponed
                        // state below.
                        CoreRemoteService.Instance.RegisterContactForUnit(originalDevice, emailAddress, didOptIn);
                        wasRegistered = true;
                    }
                    catch (CoreWebException ex)
                    {
                        GLog.Warning("Failed to register device with UnitID {0}", unitId);
                        GLog.Warning(ex);
                        wasRegistered = false;
                    }
                    catch (ArgumentException ex)
                    {
                        // Not a known device (GetDevice throws): there is no record to update.
                        GLog.Warning(ex);
                        // An unknown unit ends the work here. The finally block below still
                        // releases the unit's flag, so waiting threads are not left blocked.
                        return;
                    }
                    finally
                    {
                        lock (m_serverLock)
                        {
                            // Clears the flag and wakes every waiter, and each waiter then
                            // re-checks its own unit's flag.
                            if (GetOrAddDeviceDetailRetrievalStatus(unitId).IsRetrieving)
                            {
                                GetOrAddDeviceDetailRetrievalStatus(unitId).IsRetrieving = false;
                                Monitor.PulseAll(m_serverLock);
                            }
                        }
                    }

                    using (m_stateLock.EnterAndHoldUpgradeableReadLock())
                    {
                        // The record is looked up again because the flag has been released, and
                        // UpdateDeviceDetails can replace the stored object once it runs.
                        originalDevice = GetDevice(unitId);

                        using (m_stateLock.EnterAndHoldWriteLock())
                        {
                            originalDevice.RegistrationState = wasRegistered
                                ? CoreDeviceRegistrationState.Registered
                                : CoreDeviceRegistrationState.Postponed;
                        }
                    }

                    Save();

                    CoreWcfService.Instance.OnDeviceUpdated(originalDevice, GetOrAddDeviceDetailRetrievalStatus(unitId));
                }
            });
        }


        /// <summary>
        ///     Postposes device registration.
        /// </summary>
        /// <param name="unitId">The unit ID of the device.</param>
        public void PostponeDeviceRegistration(long unitId)
        {
            // Sets Postponed directly without contacting the server.
            using (new GLogScope())
            {
                CoreDevice device;
                using (m_stateLock.EnterAndHoldUpgradeableReadLock())
                {
                    device = GetDevice(unitId);

                    using (m_stateLock.EnterAndHoldWriteLock())
                    {
                        device.RegistrationState = CoreDeviceRegistrationState.Postponed;
                    }
                }

                Save();

                CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
            }
        }

        /// <summary>
        ///     Migrates an ANT device from the fit protocol (Dorleren Fit v1) of manager 1.x.
        /// </summary>
        /// <param name="unitId">The unit id of the device that should be migrated.</param>
        /// <param name="storageType">The storage type of the device.</param>
        /// <param name="fitData">the FIT content</param>
        /// <param name="passKey">the passkey</param>
        /// <param name="friendlyName">The friendly name of the device.</param>
        /// <param name="registrationState">State of the registration.</param>
        /// <returns></returns>
        public CoreDevice MigrateAntDevice(long unitId, DeviceMountPoint.StorageType storageType, byte[] fitData,
            byte[] passKey, string friendlyName, CoreDeviceRegistrationState registrationState)
        {
            // A unit that is already known is returned unchanged, and its fitData and passKey are
            // not used. Otherwise a device is built from the saved FIT bytes with a mount point
            // that matches the storage type, then accepted and refreshed as a new record.
            using (new GLogScope())
            {
                // does the device already exists?
                if (HasDevice(unitId))
                {
                    GLog.Log("Fit device exists. No need to migrate this device.");
                    return GetDevice(unitId);
                }

                GLog.Log("Unknown fit device. Creating new device from fit file.");
                Stream stream;
                DorlerenDevice dorlerenDevice;
                switch (storageType)
                {
                    case DeviceMountPoint.StorageType.AntFS:
                        {
                            stream = new MemoryStream(fitData);
                            // The unchecked cast keeps the low 32 bits of the unit id, so
                            // 0x100000005 becomes 5 for the reader.
                            AntDeviceReader deviceReader = new AntDeviceReader(unchecked((uint)unitId), friendlyName, stream);
                            DeviceIdentifier deviceIdentifier = new DeviceIdentifier(unitId, 1, 0, PairingStatus.Paired,
                                null);
                            DeviceMountPoint mountPoint =
                                DeviceMountPoint.CreateAntFSMountPoint(deviceIdentifier);
                            dorlerenDevice = new DorlerenDevice(deviceReader, mountPoint);
                        }
                        break;

                    case DeviceMountPoint.StorageType.DorlerenModeAnt:
                        {
                            stream = new MemoryStream(fitData);
                            DorlerenModeMigrationReader deviceReader = new DorlerenModeMigrationReader(stream, 2);
                            DeviceIdentifier deviceIdentifier = new DeviceIdentifier(unitId, 2, 0, PairingStatus.Paired,
                                null);
                            DeviceMountPoint mountPoint =
                                DeviceMountPoint.CreateAntDorlerenModeMountPoint(deviceIdentifier);
                            dorlerenDevice = new DorlerenDevice(deviceReader, mountPoint);
                        }
                        break;

                    default:
                        // Any other storage type cannot be migrated and returns null without
                        // creating a record.
                        return null;
                }

                AntPassKeys apk = new AntPassKeys();
                // The pass key is stored under the same truncated 32-bit id that the reader uses.
                apk.SetPassKey(unchecked((uint)unitId), ref passKey);

                CoreDevice coreDevice = FinishMigration(dorlerenDevice, friendlyName, registrationState);
                // Details are fetched synchronously, so migration blocks on any server calls. When
                // they change, UpdateDeviceDetails puts a new object in the known set, and the
                // object returned here is the earlier one.
                UpdateDeviceDetails(coreDevice, false);
                return coreDevice;
            }
        }

        /// <summary>
        ///     Migrates an XML device.
        /// </summary>
        /// <param name="unitId">The unit id of the device that should be migrated.</param>
        /// <param name="deviceXml">The device XML.</param>
        /// <param name="friendlyName">The friendly name of the device.</param>
        /// <param name="registrationState">State of the registration.</param>
        /// <returns></returns>
        public CoreDevice MigrateXmlDevice(long unitId, string deviceXml, string friendlyName,
            CoreDeviceRegistrationState registrationState)
        {
            using (new GLogScope())
            {
                // An empty XML requires the unit to be known already; its stored device XML is
                // parsed again to rebuild the record. Otherwise the XML is used as given, and a
                // matching record in the new set supplies fields that parsing does not give.
                CoreDevice device = null;

                // does the device already exists?
                if (string.IsNullOrEmpty(deviceXml))
                {
                    GAssert.IsTrue(() => HasDevice(unitId), "No unit with this id, but deviceXml is empty");

                    GLog.Log("Device exists. Regenerating it from its dorleren device xml.");

                    device = GetDevice(unitId);
                    deviceXml = device.DorlerenDeviceXmlText;
                }
                else
                {
                    var newDevices = GetNewDevices();
                    device = newDevices.FirstOrDefault(x => x.UnitId == unitId);
                    GLog.Log("Unknown device. Creating new device from dorleren device xml.");
                }

                Stream stream;
                DorlerenDevice dorlerenDevice;
                // Encoding.ASCII turns any character outside ASCII into '?' before parsing. The
                // parsed device has no mount point.
                using (stream = new MemoryStream(Encoding.ASCII.GetBytes(deviceXml)))
                using (DeviceXmlParser parser = new DeviceXmlParser(stream, DeviceMountPoint.StorageType.Unknown))
                {
                    dorlerenDevice = new DorlerenDevice(parser, null);
                }

                CoreDevice coreDevice = FinishMigration(dorlerenDevice, friendlyName, registrationState);
                // FinishMigration replaced any stored record for the unit with a fresh one, so
                // values from the earlier record are copied onto it, with nulls becoming empty
                // strings or an empty list. A unit with no earlier record fetches its details
                // instead.
                if (device != null)
                {
                    coreDevice.SerialNumber = device.SerialNumber ?? string.Empty;
                    coreDevice.Manuals = device.Manuals ?? new List<CoreDeviceManualDto>();
                    coreDevice.GraphicPath = device.GraphicPath ?? string.Empty;
                    coreDevice.MountPoint = device.MountPoint;
                }
                else
                {
                    UpdateDeviceDetails(coreDevice, false);
                }

                return coreDevice;
            }
        }

        /// <summary>
        ///     Finishes a device migration.
        /// </summary>
        /// <param name="dorlerenDevice">The legacy dorleren device.</param>
        /// <param name="friendlyName">The friendly name of the device.</param>
        /// <param name="registrationState">State of the registration.</param>
        /// <returns></returns>
        public CoreDevice FinishMigration(DorlerenDevice dorlerenDevice, string friendlyName,
            CoreDeviceRegistrationState registrationState)
        {
            using (new GLogScope())
            {
                // The record is created with a unique friendly name and then accepted. Acceptance
                // saves and starts a sync before the name and registration state below are
                // applied, so those two values reach disk with a later Save.
                CoreDevice device = CreateCoreDevice(dorlerenDevice);
                GAssert.IsTrue(() => device.IsSupported, "Device {0} is not supported", device.UnitId);

                AcceptNewDevice(device);

                // only change the friendly name if one is provided
                if (!string.IsNullOrEmpty(friendlyName))
                {
                    GLog.Log("Setting friendly name to \"{0}\".", friendlyName);
                    device.FriendlyName = friendlyName;
                }

                // only set the registration state if the device hasn't an existing state
                if (device.RegistrationState == CoreDeviceRegistrationState.Unknown)
                {
                    // Only reached when the record has no state yet; an existing state such as
                    // Registered is kept.
                    GLog.Log("Setting registration state to {0}.", registrationState);
                    device.RegistrationState = registrationState;
                }
                else
                {
                    GLog.Log("Device registration state is already {0}.", device.RegistrationState);
                }

                return device;
            }
        }

        /// <summary>
        ///     Forgets a device.
        /// </summary>
        /// <param name="unitId">The unit id of the device to forget.</param>
        internal void ForgetDevice(long unitId)
        {
            // An unknown unit throws from GetDevice before anything changes. Under the write lock,
            // the record is removed, the update manager drops the unit's cached updates and its
            // installed-update list, and the device is told it was forgotten.
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                CoreDevice device = GetDevice(unitId);

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    m_devices.Remove(unitId);
                    List<CoreDeviceUpdateDto> deviceUpdates =
                        CoreUpdateManager.Instance.GetDeviceUpdates(device, CacheBehavior.CacheOnly, false);
                    foreach (CoreDeviceUpdateDto update in deviceUpdates)
                    {
                        CoreUpdateManager.Instance.DeleteUpdate(update.Key);
                    }
                    CoreUpdateManager.Instance.ClearInstalledUpdatesForDevice(unitId);

                    // notify the device that it was deleted
                    device.OnForget();
                }
            }

            // remove unit id from the ant whitelist
            IEnumerable<IDeviceIdentifier> ants = m_devices.Values.Where(x => x.IsAnt()).Select(
                x => x.ToDeviceIdentifier());
            // The whitelist is rebuilt from the remaining known ANT devices after the lock is
            // released, so the forgotten unit drops out. Both this manager and the update manager
            // are then saved.
            m_deviceLib.SetANTWhitelist(ants);


            Save();
            CoreUpdateManager.Instance.Save();
        }

        /// <summary>
        ///     Gets an array of all known devices.
        /// </summary>
        /// <returns>The devices which are currently known (new ones are not included).</returns>
        internal List<CoreDevice> GetAllDevices( bool includeUnsupported = false)
        {
            // Returns a new list, so callers may iterate it freely, but the CoreDevice objects in
            // it are the stored records. With includeUnsupported, the call blocks on a scan and
            // appends temporary records for unsupported, non-ignored devices, which are stored
            // nowhere.
            List<CoreDevice> devices;
            using (m_stateLock.EnterAndHoldReadLock())
            {
                devices = m_devices.Values.ToList();
            }

            if (includeUnsupported)
            {
                Task<IEnumerable<IDeviceInfo>> task = m_deviceLib.FindUnsupportedDevicesAsync();
                task.Wait();
                IEnumerable<CoreDevice> unsupportedDevices = task.Result.Select(x => new CoreDevice(x));
                devices.AddRange(unsupportedDevices.Where(x => !IsDeviceIgnored(x.UnitId)));
            }

            return devices;
        }

        /// <summary>
        ///     Gets an array of all new devices.
        /// </summary>
        /// <returns>The devices which are currently "new".</returns>
        internal List<CoreDevice> GetNewDevices()
        {
            List<CoreDevice> devices;
            using (m_stateLock.EnterAndHoldReadLock())
            {
                // A snapshot list of the new set, taken under the read lock.
                devices = m_newDevices.Values.ToList();
            }

            return devices;
        }


        /// <summary>
        /// Blocks until an ANT device outside the blacklist is found or the search is cancelled.
        /// All known devices are added to the blacklist, so an accepted unit is not offered again.
        /// A new call cancels the previous search, and that earlier caller then gets null. Other
        /// failures reach the client as a FaultException.
        /// </summary>
        internal CoreDeviceDto GetNewAntDevice(IEnumerable<IDeviceIdentifier> blacklist)
        {
            // we usualy add known devices to the blacklist, but we'll throw them all in just to be safe
            blacklist = blacklist.Concat(m_devices.Values.Select(x => x.ToDeviceIdentifier()));

            IDeviceInfo device;
            try
            {
                // cancel existing searches
                if (m_antSearchCanceller != null)
                {
                    m_antSearchCanceller.Cancel();
                }

                m_antSearchCanceller = new CancellationTokenSource();

                Task<IDeviceInfo> t =
                    Dorleren.Cartography.MapUpdate.Device.Detection.DeviceManager.Instance.GetNewAntDeviceAsync(blacklist, 
                    m_antSearchCanceller);
                // Wait observes the token, so cancellation by a later call throws
                // OperationCanceledException here instead of waiting for the task to finish.
                t.Wait(m_antSearchCanceller.Token);
                device = t.Result;
            }
            catch (OperationCanceledException)
            {
                GLog.Info("ANT device search was cancelled.");
                return null;
            }
            catch (Exception ex)
            {
                GLog.Warning("GetNewAntDeviceAsync failed. Exception: {0}", ex);
                throw new System.ServiceModel.FaultException<CoreException>(new CoreException(ex));
            }

            if (device == null)
            {
                return null;
            }

            // HACK: set part number for old 24s so we know we can download a license for them
            // must set here because some sync processes happen before the part number is fetched
            // from Connect
            string spnOverride = null;
            if (device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.AntFS)
            {
                if (device.DeviceType != TCX_DEVICE_TYPE_NONE)
                {
                    // For example, an AntFS device with DeviceType 482 gets "006-B0482-00", since
                    // D4 pads the number to four digits. A DeviceType equal to
                    // TCX_DEVICE_TYPE_NONE keeps the part number of the created record.
                    spnOverride = string.Format("006-B{0}-00", device.DeviceType.ToString("D4"));
                }
            }

            // Keeps the device IO alive while a new device waits. IgnoreDevice and AcceptNewDevice
            // turn it off once the new set is empty.
            CoreDeviceIO.Instance.KeepAlive(true);

            CoreDevice newDevice = CreateCoreDevice(device);
            if (spnOverride != null)
            {
                newDevice.SoftwarePartNumber = spnOverride;
            }
            using (m_stateLock.EnterAndHoldWriteLock())
            {
                // Stored in the new set, replacing any earlier entry for the same unit, until
                // AcceptNewDevice or IgnoreDevice takes it out.
                m_newDevices[newDevice.UnitId] = newDevice;
            }
            using (new GLogScope())
            {
                GLog.Info(newDevice.UnitId, "result");
            }

            return new CoreDeviceDto(newDevice);
        }


        /// <summary>
        ///     Loads a device
        /// </summary>
        /// <param name="unitId">The unit id.</param>
        /// <returns>
        ///     The device.
        /// </returns>
        internal async Task<CoreDevice> LoadDeviceAsync(long unitId)
        {
            CoreDevice device;
            // A known unit is returned without reading the device. Otherwise the unit must be in
            // the new set, or the indexer throws KeyNotFoundException. Matching pending data is
            // used, and unlike AcceptNewDevice this method leaves the pending slot set.
            if (HasDevice(unitId))
            {
                device = GetDevice(unitId);
                if (device != null)
                {
                    return device;
                }
            }

            device = m_newDevices[unitId];

            IDevice deviceInfo;
            if (m_pendingDevice != null && m_pendingDevice.UnitID == unitId)
            {
                deviceInfo = m_pendingDevice;
            }
            else
            {
                IDevice result = await m_deviceLib.LoadDeviceAsync(device.MountPoint);
                deviceInfo = result;
            }

            device.UpdateInfoFromIDevice(deviceInfo);

            return device;
        }

        /// <summary>
        /// Tries to authenticate a device without talking to the website if it doesn't need it
        /// </summary>
        /// <param name="unitID"></param>
        /// <param name="clientName"></param>
        /// <returns></returns>
        internal async Task<bool> AuthenticateDeviceAsync(long unitID, string clientName)
        {
            // make sure this is a legit device
            CoreDevice device;
            // Looks in the new set first and then the known set. A unit in neither set, or one
            // without a mount point, returns false without the device being contacted.
            if (!m_newDevices.TryGetValue(unitID, out device) && !m_devices.TryGetValue(unitID, out device))
            {
                GLog.Warning("Could not authenticate device {0}. No record of device found.", unitID);
                return false;
            }

            if (device.MountPoint == null)
            {
                GLog.Warning("Could not authenticate device {0}. The device is not mounted.", unitID);
                return false;
            }

            try
            {
                // the device may be in a state where we need to send fitsync down to it before we can use it
                if (!CoreDeviceIO.Instance.Authenticate(device.MountPoint, clientName))
                {
                    GLog.Warning("Failed to authenticate device {0}.", unitID);
                    return false;
                }

                // this will throw if needs auth or re-auth
                IDevice result = await m_deviceLib.LoadDeviceAsync(device.MountPoint);
                // The load above throws AuthIOException when the device still needs
                // authentication, and the handler below turns that into a re-authentication flag.
                IDevice deviceInfo = result;
                if (deviceInfo == null)
                {
                    GLog.Warning("Failed to read authenticated device {0}.", unitID);
                    return false;
                }

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    // The loaded device becomes the single pending device, replacing any other
                    // unit's pending data, and a detail refresh is queued for the unit.
                    // AcceptNewDevice later consumes the pending device.
                    m_pendingDevice = deviceInfo;

                    // start a refresh of device data
                    UpdateDeviceDetailsAsync(unitID);
                }

                // clear the "needs reauth" flag
                if (m_devices.ContainsKey(unitID))
                {
                    SetDeviceNeedsReAuthentication(unitID, false);
                }

                // download any available GID or update software
                Task.Factory.StartNew(
                    delegate
                    {
                        // A temporary record built from the loaded info, used only for the update
                        // download and never stored. The continuation runs only when the task
                        // faults, and it only logs.
                        CoreDevice newDevice = new CoreDevice(deviceInfo);

                        // check for firmware updates and out-of-band GIDs
                        CoreUpdateManager.Instance.DownloadSoftwareUpdates(newDevice,
                            CacheBehavior.CacheOrServer);
                    })
                    .ContinueWith(x => GLog.Warning("Failed to download software updates for device {0}. Exception: {1}", 
                        device.UnitId,
                        x.Exception),
                        TaskContinuationOptions.OnlyOnFaulted);
                return true;
            }
            catch (AuthIOException e)
            {
                // Authentication failed: only a known unit gets the re-authentication flag, the
                // client is notified, and false is returned. Other exceptions become a
                // FaultException.
                SetDeviceNeedsReAuthentication(unitID, true);
                CoreException ex = new CoreException(
                    CoreExceptionTypes.AuthenticationFailed,
                    "Device could not be authenticated", Environment.StackTrace, e);
                CoreWcfService.Instance.OnAuthenticationFail(ex);

                return false;
            }
            catch (Exception ex)
            {
                GLog.Warning("AuthenticateDevice failed. Exception: {0}", ex);
                throw new System.ServiceModel.FaultException<CoreException>(new CoreException(ex));
            }
        }

        internal async Task<bool> FactoryResetDeviceAsync(long unitId)
        {
            // make sure this is a legit device
            CoreDevice device;
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                // Looks in the new set and then the known set under the upgradeable lock. The
                // reset itself runs on a task after the lock is released.
                if (!m_newDevices.TryGetValue(unitId, out device) && !m_devices.TryGetValue(unitId, out device))
                {
                    GLog.Warning("Could not factory reset device {0}. No record of device found.", unitId);
                    return false;
                }
            }

            // Units whose mount point does not allow a factory reset return false before any reset
            // is attempted.
            if (!CoreDeviceIO.Instance.CanFactoryReset(device.MountPoint))
            {
                GLog.Warning("Device type does not support factory reset: {0}.", unitId);
                return false;
            }

            try
            {
                // An await rethrows the inner exception, not an AggregateException, so the
                // handler below catches any exception.
                await Task.Factory.StartNew(() => CoreDeviceIO.Instance.FactoryReset(device.MountPoint));
            }
            catch (Exception ex)
            {
                GLog.Error("Factory reset failed. Exception: {0}", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Refreshes the extended details of a device.
        /// </summary>
        /// <param name="unitId">The unit id.</param>
        internal void UpdateDeviceDetailsAsync(long unitId)
        {
            CoreDevice device;
            using (m_stateLock.EnterAndHoldReadLock())
            {
                // Finds the unit in either set and throws synchronously when it is in neither; the
                // refresh itself runs later on a pool thread.
                if (!m_devices.TryGetValue(unitId, out device) && !m_newDevices.TryGetValue(unitId, out device))
                {
                    throw new ArgumentException(string.Format("No device exists with unit id: {0}", unitId));
                }
            }

            List<CoreDevice> threadDevice = new List<CoreDevice> { device };
            UpdateDeviceDetailsAsync(threadDevice);
        }

        internal bool StartSync(long unitId, bool userInitiated, bool updateFirmware)
        {
            using (new GLogScope())
            {
                // The read lock is held while the sync manager's StartSync runs, so no state write
                // can happen until that call returns. An unknown unit throws ArgumentException
                // from GetDevice.
                using (m_stateLock.EnterAndHoldReadLock())
                {
                    CoreDevice device = GetDevice(unitId);

                    if (device == null)
                    {
                        GLog.Warning("Could not start sync. No record of device {0}.", unitId);
                        return false;
                    }

                    CoreSyncManager.Instance.StartSync(device, userInitiated, true, updateFirmware);

                    return true;
                }
            }
        }

        /// <summary>
        ///     Updates a device.
        /// </summary>
        /// <param name="unitId">The unit id of the device.</param>
        internal CoreDevice UpdateDevice(long unitId)
        {
            CoreDevice device;
            // The upgradeable lock is held across the blocking device read, Save and the
            // notification, so other setters wait for all of it. A device without a mount point is
            // not read but is still saved and reported.
            using (m_stateLock.EnterAndHoldUpgradeableReadLock())
            {
                device = GetDevice(unitId);
                if (device != null && device.MountPoint != null)
                {
                    try
                    {
                        Task<IDevice> t = m_deviceLib.LoadDeviceAsync(device.MountPoint);
                        t.Wait();
                        IDevice deviceInfo = t.Result;
                        using (m_stateLock.EnterAndHoldWriteLock())
                        {
                            device.UpdateInfoFromIDevice(deviceInfo);
                        }
                    }
                    catch (Exception e)
                    {
                        GLog.Warning("Failed to update device {0} at mount point {1}", unitId, device.MountPoint.Value);
                        GLog.Warning(e);

                        // Wait wraps failures in an AggregateException. When its inner exception
                        // is AuthIOException, the whole AggregateException is rethrown. Any other
                        // failure keeps the old device info.
                        if (e.InnerException is AuthIOException)
                        {
                            throw;
                        }
                    }
                }

                Save();

                // notify about updated device
                CoreWcfService.Instance.OnDeviceUpdated(device, GetOrAddDeviceDetailRetrievalStatus(unitId));
            }

            return device;
        }

        /// <summary>
        ///     Refreshes the attached devices task completed.
        /// </summary>
        /// <param name="task">The task.</param>
        private void RefreshAttachedDevicesTask_Completed(Task task)
        {
            using (new GLogScope())
            {
                CoreException ex = null;
                if (task == null)
                {
                    GLog.Log("Task is null.");
                }
                else
                {
                    // task.Exception holds the AggregateException of a faulted task and is null
                    // otherwise, so ex stays null for a successful or cancelled scan.
                    ex = task.Exception != null ? new CoreException(task.Exception) : null;
                    if (ex != null)
                    {
                        GLog.Warning("Failed to refresh attached devices.");
                        GLog.Warning(ex);
                    }
                }

                // The status is replaced under both locks, the state lock first and the refresh
                // lock second. This ends the refresh and keeps any error for
                // GetAttachedDevicesRefreshStatus.
                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    lock (m_refreshLock)
                    {
                        m_attachedDevicesRefreshStatus = new CoreAttachedDevicesRefreshStatus(false, ex);
                    }
                }


                Save();
                CoreWcfService.Instance.OnAttachedDevicesRefreshFinished(ex);
            }
        }


        /// <summary>
        /// Loads the devices for legacy.
        /// </summary>
        /// <param name="deviceInfos">The device infos.</param>
        private async Task<List<IDevice>> LoadDevicesForLegacyAsync(IEnumerable<IDeviceInfo> deviceInfos)
        {
            // Loads devices one after another. Entries without a mount point are skipped, and an
            // IOException skips only that device, but any other exception ends the whole call.
            // ConfigureAwait(false) lets the rest of the method continue on a pool thread.
            List<IDevice> retval = new List<IDevice>();
            foreach (IDeviceInfo itemInfo in deviceInfos)
            {
                if (itemInfo.MountPoint == null)
                {
                    GLog.Warning("Inserted device has no mount point. This should never happen. Skipping device.");
                    continue;
                }
                try
                {
                    GLog.Info("Loading device {0} with mount point type {1}", itemInfo.UnitID, itemInfo.MountPoint.DeviceStorageType);
                    IDevice result = await m_deviceLib.LoadDeviceAsync(itemInfo.MountPoint).ConfigureAwait(false);

                    IDevice item = result;
                    retval.Add(item);
                }
                catch (IOException ex)
                {
                    GLog.Error("Error loading device {0}", itemInfo.UnitID);
                    GLog.Error(ex);
                }
            }
            return retval;
        }

        /// <summary>
        ///     Devices the library_ devices changes event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DeviceListEventArgs" /> instance containing the event data.</param>
        private async void DeviceLibrary_DevicesChangedEvent(object sender, DeviceListEventArgs e)
        {
            // Because the handler is async void, callers regain control at the first await and
            // never see its exceptions. Inserted devices are loaded and sorted into known, new or
            // unsupported, and removed devices are detached. Client notifications and detail
            // refreshes follow after the state lock is released, and the state is saved last.
            using (new GLogScope())
            {
                List<CoreDevice> attachedNewDevices = new List<CoreDevice>();
                List<CoreDevice> attachedSupportedDevices = new List<CoreDevice>();
                List<CoreDevice> attachedUnsupportedDevices = new List<CoreDevice>();
                List<CoreDevice> oldDetachedDevices = new List<CoreDevice>();
                List<CoreDevice> newDetachedDevices = new List<CoreDevice>();

                // Should we only care about devices that have an extended discovery enabled (valid ANT discovery value)
                bool shouldBeIncludingIgnored;
                using (m_stateLock.EnterAndHoldReadLock())
                {
                    // IncludingIgnored comes from the current refresh status object and applies
                    // until that object is replaced.
                    shouldBeIncludingIgnored = m_attachedDevicesRefreshStatus.IncludingIgnored;
                }
                IEnumerable<IDeviceInfo> insertedDevices;
                if (!shouldBeIncludingIgnored)
                {
                    insertedDevices = e.Inserted.Where(gd => !IsDeviceIgnored(gd.UnitID));
                }
                else
                {
                    insertedDevices = e.Inserted;
                }

                // create payload-cut copies for legacy
                List<IDevice> attachedDevices;
                try
                {
                    // If the loader fails, no devices are treated as attached, but removals are
                    // still processed.
                    attachedDevices = await LoadDevicesForLegacyAsync(insertedDevices).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    GLog.Error("Error loading attached devices.");
                    GLog.Error(ex);
                    attachedDevices = new List<IDevice>();
                }

                using (m_stateLock.EnterAndHoldWriteLock())
                {
                    // Select is lazy, so OnDorlerenDeviceAttached runs for each device as ForEach
                    // pulls it, all under this write lock.
                    attachedDevices.Select(OnDorlerenDeviceAttached).ForEach(cd =>
                    {
                        if (cd.IsSupported)
                        {
                            // HasDevice must be read after OnDorlerenDeviceAttached has run. An
                            // unknown supported device has by then been placed in m_newDevices,
                            // not m_devices, so it is reported as new.
                            List<CoreDevice> list = HasDevice(cd.UnitId) ? attachedSupportedDevices : attachedNewDevices;
                            list.Add(cd);
                        }
                        else
                        {
                            attachedUnsupportedDevices.Add(cd);
                        }
                        // Every attached device loses its ignore entry, supported or not. When
                        // IncludingIgnored is set, this is how an ignored unit returns.
                        m_ignoredDevices.Remove(cd.UnitId);
                    });

                    foreach (IDeviceInfo detachedDevice in e.Removed)
                    {
                        long unitId = detachedDevice.UnitID;
                        // A known unit keeps its record with the mount point cleared. A new unit
                        // is dropped from the new set entirely and has to be detected again.
                        if (HasDevice(unitId))
                        {
                            CoreDevice coreDevice = GetDevice(unitId);
                            OnDeviceDetached(coreDevice);
                            oldDetachedDevices.Add(coreDevice);
                        }
                        else if (m_newDevices.ContainsKey(unitId))
                        {
                            CoreDevice coreDevice = m_newDevices[unitId];
                            newDetachedDevices.Add(coreDevice);
                            m_newDevices.Remove(unitId);
                        }
                    }
                }

                if (attachedSupportedDevices.Any() || attachedNewDevices.Any())
                {
                    // Known and new attached devices are reported together, and both kinds get a
                    // detail refresh. Unsupported devices are only reported.
                    CoreWcfService.Instance.OnDevicesAttached(attachedSupportedDevices, attachedNewDevices);

                    UpdateDeviceDetailsAsync(
                        attachedSupportedDevices.Concat(attachedNewDevices).ToList());
                }

                if (attachedUnsupportedDevices.Any())
                {
                    CoreWcfService.Instance.OnUnsupportedDevicesAttached(attachedUnsupportedDevices);
                }

                List<CoreDevice> detachedDevices = oldDetachedDevices.Concat(newDetachedDevices).ToList();
                if (detachedDevices.Any())
                {
                    // Two notifications go out: one lists every detached device, and the other
                    // splits them into known and new.
                    CoreWcfService.Instance.OnDevicesDetached(detachedDevices);
                    CoreWcfService.Instance.OnDevicesDetachedV2(oldDetachedDevices, newDetachedDevices);
                }
            }

            Save();
        }

        /// <summary>
        /// Creates or updates the record for one attached device under the write lock and returns
        /// it. A known unit is updated in place. An unknown unit gets a record that goes into the
        /// new set only if it is supported, so an unsupported device is returned but stored
        /// nowhere.
        /// </summary>
        private CoreDevice OnDorlerenDeviceAttached(IDevice device)
        {
            using (m_stateLock.EnterAndHoldWriteLock())
            {
                using (new GLogScope())
                {
                    long unitId = device.UnitID;
                    GLog.Log(unitId, "unitId");

                    // store dorlerenDeviceXmlText to update Connect if it changes
                    string preExistingDeviceXml = null;

                    // update or create the device object
                    CoreDevice coreDevice;
                    if (HasDevice(unitId))
                    {
                        GLog.Log("Device exists. Updating it.");

                        coreDevice = GetDevice(unitId);
                        // Kept for the comparison below. Because it stays null for a created
                        // record, the following block runs for every created record whose XML text
                        // is not null, and for a known unit only when its XML text changed.
                        preExistingDeviceXml = coreDevice.DorlerenDeviceXmlText;

                        coreDevice.UpdateInfoFromIDevice(device);
                    }
                    else
                    {
                        GLog.Log("Device does not exist. Creating it.");

                        coreDevice = CreateCoreDevice(device);
                        if (coreDevice.IsSupported)
                        {
                            m_newDevices[coreDevice.UnitId] = coreDevice;
                        }
                    }

                    if (!string.Equals(preExistingDeviceXml, coreDevice.DorlerenDeviceXmlText))
                    {
                        // not sure if this is needed here - moved it from Connect
                        CoreUpdateManager.Instance.ClearInstalledUpdatesForDevice(unitId);

                        // device has a social profile with connect value of true, then call Connect 
                        if (coreDevice.SocialProfile != null && !string.IsNullOrWhiteSpace(coreDevice.SocialProfile.DisplayName))
                        {
                            // The XML upload is tried only when the social profile has a display
                            // name. It runs synchronously while the write lock is held, and a
                            // WebException is logged and otherwise ignored. Without stored OAuth
                            // data the device is flagged as needing OAuth instead.
                            CoreOAuthDto oauth;
                            if (OAuthUtilities.RetrieveOAuth(unitId, out oauth))
                            {
                                // send Connect a new DorlerenDevice.xml data on the offchance it changed
                                UploadGDXMLDelegate request =
                                    new UploadGDXMLDelegate(coreDevice.DorlerenDeviceXmlText, unitId, oauth);

                                CoreServerRequest<bool> serverRequest = new CoreServerRequest<bool>(request);

                                try
                                {
                                    serverRequest.PerformRequest();
                                }
                                catch (System.Net.WebException ex)
                                {
                                    GLog.Error("Failed to upload device xml to Connect.");
                                    GLog.Error(ex);
                                }
                            }
                            else
                            {
                                SetDeviceNeedsOAuth(unitId, true);
                                GLog.Warning("Could not get OAuth token for device {0}. Not performing DorlerenDevice.xml upload.", unitId);
                            }
                        }
                    }

                    // Sync starts when IsSupportedByConnect is true or still null; only a definite
                    // false skips it.
                    if (coreDevice.IsSupportedByConnect ?? true)
                    {
                        CoreSyncManager.Instance.StartSync(coreDevice, userInitiated: true, initiatedFromClient: false, updateFirmware: false);
                    }

                    if (CoreDevice_Ephemeris.EphemerisDataType(coreDevice) != null)
                    {
                        CoreSyncManager.Instance.GetEphemerisData(coreDevice);
                    }

                    return coreDevice;
                }
            }
        }

        private void OnDeviceDetached(CoreDevice coreDevice)
        {
            // Detaching only clears the mount point. The record stays in the known set, and
            // HasDevice still returns true.
            using (m_stateLock.EnterAndHoldWriteLock())
            {
                using (new GLogScope())
                {
                    long unitId = coreDevice.UnitId;
                    GLog.Log("Clearing mount point for device {0}.", unitId);

                    // device was detached
                    coreDevice.MountPoint = null;
                }
            }
        }

        /// <summary>
        ///     Creates a core device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        private CoreDevice CreateCoreDevice(IDeviceInfo device)
        {
            // A full IDevice goes to its own CoreDevice constructor, and a bare IDeviceInfo goes
            // to the lighter one. The friendly name is the model made unique against known and new
            // devices, and the record is not stored here.
            using (m_stateLock.EnterAndHoldWriteLock())
            {
                using (new GLogScope())
                {
                    CoreDevice newDevice;
                    if (device is IDevice)
                    {
                        newDevice = new CoreDevice((IDevice)device);
                    }
                    else
                    {
                        newDevice = new CoreDevice(device);
                    }
                    string baseName = newDevice.Model;
                    newDevice.FriendlyName = GetUnusedFriendlyName(baseName, newDevice);

                    return newDevice;
                }
            }
        }


        /// <summary>
        ///     Asynchronously updates the extended details for an array of devices.
        /// </summary>
        /// <param name="devices">The devices.</param>
        private void UpdateDeviceDetailsAsync(IEnumerable<CoreDevice> devices)
        {
            // Processes the devices one by one on a pool thread. A failure is recorded on that
            // unit's status and the loop moves on. Every unit's status is sent to the client, and
            // the state is saved only when some device changed.
            ThreadPool.QueueUserWorkItem(delegate
            {
                using (new GLogScope(GLogLevel.Info, "CoreDeviceManager.UpdateDeviceDetailsAsync.BackgroundThread"))
                {
                    try
                    {
                        // The devices sequence is enumerated here and again in the loop, so
                        // callers pass materialised lists.
                        string log = devices.StringJoin(x => x.UnitId);
                        GLog.Info(log, "unitIds");
                        List<CoreDevice> tempDevices = new List<CoreDevice>();
                        List<CoreDeviceDetailRetrievalStatus> statuses = new List<CoreDeviceDetailRetrievalStatus>();

                        foreach (CoreDevice device in devices)
                        {
                            CoreDeviceDetailRetrievalStatus status = GetOrAddDeviceDetailRetrievalStatus(device.UnitId);

                            try
                            {
                                if (UpdateDeviceDetails(device, false))
                                {
                                    // Reads the record now stored for the unit, because
                                    // UpdateDeviceDetails swaps in a new object when something
                                    // changed.
                                    if (HasDevice(device.UnitId))
                                    {
                                        tempDevices.Add(m_devices[device.UnitId]);
                                    }
                                    else if (IsNewDevice(device.UnitId))
                                    {
                                        tempDevices.Add(m_newDevices[device.UnitId]);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                GLog.Warning("Failed to retrieve extended details for {0}", device.UnitId);
                                GLog.Warning(e);

                                // A CoreException is kept as it is, and any other exception is
                                // wrapped in one.
                                status.Error = e as CoreException ?? new CoreException(e);
                            }

                            statuses.Add(status);
                        }

                        if (tempDevices.Any())
                        {
                            Save();
                        }

                        CoreWcfService.Instance.OnDevicesUpdated(tempDevices, statuses);
                    }
                    catch (Exception e)
                    {
                        GLog.Error("Error while updating details for devices:");
                        GLog.Error(e);
                    }
                }
            });
        }

        public CoreDeviceDetailRetrievalStatus GetDeviceDetailRetrievalStatus(long unitId)
        {
            using (new GLogScope())
            {
                // Creates and stores a status for any id, even one that no set contains.
                return GetOrAddDeviceDetailRetrievalStatus(unitId);
            }
        }

        private CoreDeviceDetailRetrievalStatus GetOrAddDeviceDetailRetrievalStatus(long unitId)
        {
            // When a status already exists for the unit, GetOrAdd returns it and discards the one
            // built here, so all callers share a single object per unit.
            return m_deviceDetailRetrievalStatuses.GetOrAdd(unitId, new CoreDeviceDetailRetrievalStatus(unitId));
        }

        public void DisablePing()
        {
            using (new GLogScope())
            {
            }
        }

        /// <summary>
        ///     Updates the extended device details.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="forceUpdate">if set to <c>true</c> retrieve the details regardless of the last check time.</param>
        /// <returns>True if device was changed, false otherwise</returns>
        private bool UpdateDeviceDetails(CoreDevice device, bool forceUpdate)
        {
            // Fetches registration, manuals and extended details for one device. Each item is
            // fetched only when forced, or when the last check is at least the threshold old and
            // that item is missing. The fetches work on a copy. If anything changed, the copy
            // replaces the stored record, so references to the old object no longer match the
            // stored one.
            using (new GLogScope())
            {
                long unitId = device.UnitId;
                GLog.Log(unitId, "unitId");

                bool shouldRetrieveIsRegistered;
                bool shouldRetrieveManuals;
                bool shouldRetrieveExtended;

                // wait for any other extended detail retrieval to complete
                lock (m_serverLock)
                {
                    // Same wait-and-claim handshake as RegisterContactForDevice. The decision and
                    // the claim happen under one hold of the lock, and a unit is claimed only if
                    // some fetch is needed.
                    if (GetOrAddDeviceDetailRetrievalStatus(unitId).IsRetrieving)
                    {
                        while (GetOrAddDeviceDetailRetrievalStatus(unitId).IsRetrieving)
                        {
                            GLog.Log("Waiting for details to be retrieved for device...");
                            Monitor.Wait(m_serverLock);
                        }
                        GLog.Log("Extended details have been retrieved for device.");
                    }


                    // see if we should actually retrieve details.
                    DateTime utcNow = DateTime.UtcNow;
                    TimeSpan timeSince = utcNow.Subtract(device.LastExtendedDetailCheckTime);
                    GLog.Log("Last check was {0:0.00000} days ago, threshold is {1:0.00000} days.",
                        timeSince.TotalDays,
                        ExtendedDetailTimeThreshold.TotalDays);

                    // Example: the last check was 10 days ago, the state is Registered, there are
                    // no manuals, the serial is set and the image file exists. Then
                    // thresholdPassed and needsManuals are true, so only manuals are fetched. With
                    // forceUpdate all three items are fetched regardless.
                    bool thresholdPassed = timeSince >= ExtendedDetailTimeThreshold;
                    bool needsIsRegistered = device.RegistrationState == CoreDeviceRegistrationState.Unknown;
                    bool needsManuals = !device.Manuals.Any();
                    bool needsExtended = string.IsNullOrEmpty(device.SerialNumber) ||
                                         string.IsNullOrEmpty(device.GraphicPath) || !File.Exists(device.GraphicPath);

                    shouldRetrieveIsRegistered = forceUpdate || (thresholdPassed && needsIsRegistered);
                    shouldRetrieveManuals = forceUpdate || (thresholdPassed && needsManuals);
                    shouldRetrieveExtended = forceUpdate || (thresholdPassed && needsExtended);

                    GLog.Log(forceUpdate, "forceUpdate");
                    GLog.Log(thresholdPassed, "thresholdPassed");
                    GLog.Log(needsIsRegistered, "needsIsRegistered");
                    GLog.Log(needsManuals, "needsManuals");
                    GLog.Log(needsExtended, "needsExtended");

                    // start extended detail retrieval
                    GetOrAddDeviceDetailRetrievalStatus(unitId).IsRetrieving = shouldRetrieveExtended ||
                                                                               shouldRetrieveManuals ||
                                                                               shouldRetrieveIsRegistered;
                }


                bool changed = false;
                // Each fetch below works on this copy and may replace it; the stored record is
                // untouched until the end of the method.
                CoreDevice newDevice = new CoreDevice(device);
                try
                {
                    if (shouldRetrieveIsRegistered)
                    {
                        bool isRegistered;
                        try
                        {
                            isRegistered = CoreRemoteService.Instance.IsContactRegisteredForDevice(newDevice);
                        }
                        catch (Exception e)
                        {
                            GLog.Warning("Failed to determine if {0} has registered for contact", device.UnitId);
                            GLog.Warning(e);
                            isRegistered = false;
                        }
                        // A failed registration lookup counts as not registered but still sets
                        // changed. The check time is then refreshed, and the next lookup waits for
                        // the threshold.
                        changed = true;

                        // update the new (temporary) device
                        if (isRegistered)
                        {
                            newDevice.RegistrationState = CoreDeviceRegistrationState.Registered;
                        }
                    }

                    if (shouldRetrieveManuals)
                    {
                        CoreDevice newDeviceWithManuals = CoreRemoteService.Instance.GetDeviceManuals(newDevice);
                        // A null result means no manuals were returned; the copy is kept and
                        // nothing is marked changed.
                        if (newDeviceWithManuals != null)
                        {
                            newDevice = newDeviceWithManuals;
                            changed = true;
                        }
                    }

                    if (shouldRetrieveExtended)
                    {
                        CoreDevice newDeviceWithExtended = CoreRemoteService.Instance.GetExtendedDeviceDetails(newDevice);
                        if (newDeviceWithExtended != null)
                        {
                            // models with a mtp mount point are already supported (auto from detection lib)
                            if (device.MountPoint != null &&
                                device.MountPoint.DeviceStorageType == DeviceMountPoint.StorageType.PortableDevice)
                            {
                                // PortableDevice mounts are taken as supported without a server
                                // call. Other devices ask the server, which blocks on the network.
                                newDeviceWithExtended.IsSupportedByConnect = true;
                            }
                            else
                            {
                                bool supported = GetDeviceIsSupportedByConnect(newDeviceWithExtended);
                                newDeviceWithExtended.IsSupportedByConnect = supported;
                            }

                            // check if Connect thinks we have a secondary device
                            if (newDeviceWithExtended.Model != newDevice.Model)
                            {
                                // When the server reports a different model, the device gets a new
                                // unique friendly name based on that model, replacing the one
                                // derived from the old model.
                                newDeviceWithExtended.FriendlyName =
                                    GetUnusedFriendlyName(newDeviceWithExtended.Model, newDeviceWithExtended);
                            }

                            newDevice = newDeviceWithExtended;
                            changed = true;
                        }
                    }
                }
                finally
                {
                    // Always releases the claim, even after a failed fetch, and wakes waiting
                    // threads so they can proceed.
                    lock (m_serverLock)
                    {
                        // we're done
                        if (GetOrAddDeviceDetailRetrievalStatus(unitId).IsRetrieving)
                        {
                            GetOrAddDeviceDetailRetrievalStatus(unitId).IsRetrieving = false;
                            Monitor.PulseAll(m_serverLock);
                        }
                    }
                }

                // The check time is stamped only when something changed, so a run that fetched
                // nothing leaves it as it was.
                if (changed)
                {
                    using (m_stateLock.EnterAndHoldWriteLock())
                    {
                        // update the device in the device manager
                        newDevice.LastExtendedDetailCheckTime = DateTime.UtcNow;
                        // The copy replaces the record in whichever set holds the unit. A unit
                        // removed from both sets in the meantime is not added back.
                        if (HasDevice(unitId))
                        {
                            m_devices[unitId] = newDevice;
                        }
                        else if (IsNewDevice(unitId))
                        {
                            m_newDevices[unitId] = newDevice;
                        }
                    }
                }
                return changed;
            }
        }

        /// <summary>
        /// Asks Connect if this device is supported
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>Whether this device is supported by Connect</returns>
        private bool GetDeviceIsSupportedByConnect(CoreDevice device)
        {
            // Only these five segments make a blocking server request; they are the same segments
            // for which Load queues checks. Every other segment returns false without a request.
            switch (device.MarketSegment)
            {
                case CoreMarketSegment.Outdoor:
                case CoreMarketSegment.ConveniencePerformance:
                case CoreMarketSegment.Recreation:
                case CoreMarketSegment.Golf:
                case CoreMarketSegment.PersonalElectronics:
                    {
                        GetDeviceSupportedDelegate request = new GetDeviceSupportedDelegate(device.UnitId, device.SoftwarePartNumber);
                        CoreServerRequest<bool> serverRequest = new CoreServerRequest<bool>(request);
                        bool result = serverRequest.PerformRequest();
                        return result;
                    }

                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the unused friendly name.
        /// </summary>
        /// <param name="model">The model which we want to use as friendly name.</param>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        private string GetUnusedFriendlyName(string model, CoreDevice device)
        {
            // Text from the first "SoftwareVersion" onward is cut off, so "Unit SoftwareVersion 2"
            // becomes "Unit " with the trailing space kept.
            model = !model.Contains("SoftwareVersion") ? model : model.Remove(model.IndexOf("SoftwareVersion"));
            string newName = model;

            IEnumerable<CoreDevice> devices = GetAllDevices().Concat(GetNewDevices());
            List<CoreDevice> coreDevices = devices as List<CoreDevice> ?? devices.ToList();
            // Names are compared case-sensitively against known and new devices, skipping the
            // device itself so it can keep its own name. Example: if other units already use "Nav"
            // and "Nav - 2", the loop tries "Nav - 2" and then settles on "Nav - 3".
            if (coreDevices.Any(x => x.FriendlyName.Equals(model) && x.UnitId != device.UnitId))
            {
                int i = 2;
                while (coreDevices.Any(x => x.FriendlyName.Equals(newName) && x.UnitId != device.UnitId))
                {
                    newName = string.Format("{0} - {1}", model, i++);
                }
            }

            return newName;
        }
    }
}
