/*
 * Drives a single ANT USB stick as an ANT-FS host. It finds, authenticates and talks to remote
 * devices by raising the host channel from the link layer through authentication to transport.
 * Over that channel it runs directory, download, upload, file-creation, erase, factory-reset,
 * set-time and raw transfer commands. The search, directory, transfer, create, erase,
 * authenticate, factory-reset and manual-transfer operations take one shared monitor through
 * BeginAntOperation and release it through EndAntOperation, which then schedules a background
 * search for whitelisted devices; that search runs only when it can take the same monitor at once,
 * and it is cancelled when a foreground operation starts or keep-alive pinging is on. Init builds
 * the host and channel lazily, ShutdownAntHost tears them down after a link failure or lost serial
 * communication, and the AntStickStatus property and its event report their availability.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Extensions;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib;
using DorlerenMode;
using ANT_Managed_Library;
using ANTFS = ANT_Managed_Library.ANTFS;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant
{
    /// <summary>
    /// Implements IAntManager over one ANT_Device and its channel 0. Each instance keeps its own
    /// host, channel, whitelist and passkey store, but the authentication reject counter below is
    /// static and so shared.
    /// </summary>
    public class AntManager : IAntManager
    {
        /// <summary>
        /// Within this class this is the wait in milliseconds for the channel's init response, for
        /// command-pipe replies, and for erase, cancel and disconnect.
        /// </summary>
        public const int DefaultTimeout = 8000;
        /// <summary>
        /// First path segment that GetTypeSubType treats as the firmware directory; the segment
        /// after it must parse as the firmware subtype byte.
        /// </summary>
        private const string FirmwarePath = @"firmware";

        /// <summary>
        /// All timeouts here are in milliseconds: 61000 for a foreground or single-device search,
        /// 3600000 (one hour) for each background search pass, 120000 for the directory listing.
        /// </summary>
        private const int SearchTimeout = 61 * 1000;
        private const int BackgroundSearchTimeout = 3600 * 1000;
        private const int DirectoryListingTimeout = 120 * 1000;
        /// <summary>
        /// Passed both to Authenticate and to the waiter that follows it, in each of the three
        /// authentication modes.
        /// </summary>
        private const int PairingTimeout = 30 * 1000;
        /// <summary>
        /// How long BeginAntOperation waits for the host lock before it gives up with an
        /// IOException.
        /// </summary>
        private const int AcquireHostTimeout = 10 * 1000;
        /// <summary>
        /// Written to the host channel's CfgAuthTimeout before every search; this class never uses
        /// it as a millisecond wait.
        /// </summary>
        private const int AuthTimeout = 30 * 1000;
        /// <summary>
        /// 18,000,000 ms is five hours, the wait used for a single file download or upload request.
        /// </summary>
        private const int MaxTimeout = 18 * 1000 * 1000;
        /// <summary>
        /// Delay before the background search begins after an operation releases the host; it is
        /// tripled after a search has reported a device to a subscriber.
        /// </summary>
        private const int DefaultDisconnectTimeout = 5 * 1000;

        /// <summary>
        /// Lifetime of a keep-alive session: EnablePing cancels its own ping task after this span,
        /// which turns ping off and resumes the background search.
        /// </summary>
        private static readonly TimeSpan PingTimeout = TimeSpan.FromMinutes(15);

        /// <summary>
        /// File index for command-pipe traffic: each command is uploaded to this index, and its
        /// reply is downloaded from it.
        /// </summary>
        private const ushort CommandPipeID = 0xFFFE;
        /// <summary>
        /// Command IDs are written as the first byte of command-pipe requests and are also handed
        /// to the ChannelWaiter that waits for the reply download.
        /// </summary>
        private const byte SetTimeID = 0x03;
        private const byte CreateFileID = 0x04;
        private const byte FactoryResetID = 0x08;

        /// <summary>
        /// Bounds both the AuthenticateRetry loop and the run of consecutive rejects after which a
        /// stored passkey is cleared.
        /// </summary>
        private const int MaxAuthAttempts = 3;
        /// <summary>
        /// Number of Download requests for one file, made only while the device answers with a
        /// general error or corrupt data.
        /// </summary>
        private const int MaxDownloadAttempts = 3;

        /// <summary>
        /// Client name sent with pass-through and pairing authentication when the caller supplies
        /// none.
        /// </summary>
        private const string DefaultClientName = @"Dorleren Updater";

        /// <summary>
        /// One response-code set per kind of command, each given to the ChannelWaiter created for
        /// that command; all nine sets include OPERATION_CANCELLED and LINK_LAYER_FAILURE.
        /// </summary>
        private static readonly HashSet<ANTFS.ANTFS_HostChannel.Response> UploadCodes = new HashSet<ANTFS.ANTFS_HostChannel.Response>
        { 
            ANTFS.ANTFS_HostChannel.Response.UPLOAD_COMPLETE,
            ANTFS.ANTFS_HostChannel.Response.UPLOAD_IN_PROGRESS,
            ANTFS.ANTFS_HostChannel.Response.UPLOAD_NEXT_SECTION,
            ANTFS.ANTFS_HostChannel.Response.UPLOAD_RECOVERY_PROGRESS,
            ANTFS.ANTFS_HostChannel.Response.UPLOAD_REQUEST_RECOVERY,
            ANTFS.ANTFS_HostChannel.Response.UPLOAD_TO_ANOTHER_DIRECTORY,
            ANTFS.ANTFS_HostChannel.Response.OPERATION_CANCELLED,
            ANTFS.ANTFS_HostChannel.Response.LINK_LAYER_FAILURE
        };
        /// <summary>
        /// The command-pipe exchanges here treat DOWNLOAD_RESPONSE_NO_DATA from this set as
        /// success, while file and directory downloads hand back whatever code arrives.
        /// </summary>
        private static readonly HashSet<ANTFS.ANTFS_HostChannel.Response> DownloadCodes = new HashSet<ANTFS.ANTFS_HostChannel.Response>
        { 
            ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_REQUEST_RESPONSE,
            ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_NO_DATA,
            ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_CERTIFICATE_ERROR,
            ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_DATA_CORRUPT,
            ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_GENERAL_ERROR,
            ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_INCORRECT_FILE_INDEX,
            ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_NOT_READY,
            ANTFS.ANTFS_HostChannel.Response.OPERATION_CANCELLED,
            ANTFS.ANTFS_HostChannel.Response.LINK_LAYER_FAILURE,
        };
        private static readonly HashSet<ANTFS.ANTFS_HostChannel.Response> EraseCodes = new HashSet<ANTFS.ANTFS_HostChannel.Response>
        { 
            ANTFS.ANTFS_HostChannel.Response.ERASE_COMPLETE,
            ANTFS.ANTFS_HostChannel.Response.ERASE_FAILED,
            ANTFS.ANTFS_HostChannel.Response.OPERATION_CANCELLED,
            ANTFS.ANTFS_HostChannel.Response.LINK_LAYER_FAILURE,
        };

        private static readonly HashSet<ANTFS.ANTFS_HostChannel.Response> AuthCodes = new HashSet<ANTFS.ANTFS_HostChannel.Response>
        { 
            ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_ACCEPTED, 
            ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_FAILED, 
            ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_REJECTED,
            ANTFS.ANTFS_HostChannel.Response.OPERATION_CANCELLED,
            ANTFS.ANTFS_HostChannel.Response.LINK_LAYER_FAILURE
        };
        private static readonly HashSet<ANTFS.ANTFS_HostChannel.Response> ConnectCodes = new HashSet<ANTFS.ANTFS_HostChannel.Response>
        { 
            ANTFS.ANTFS_HostChannel.Response.CONNECT_SUCCESS, 
            ANTFS.ANTFS_HostChannel.Response.OPERATION_CANCELLED, 
            ANTFS.ANTFS_HostChannel.Response.LINK_LAYER_FAILURE
        };
        private static readonly HashSet<ANTFS.ANTFS_HostChannel.Response> DisconnectCodes = new HashSet<ANTFS.ANTFS_HostChannel.Response>
        { 
            ANTFS.ANTFS_HostChannel.Response.DISCONNECT_SUCCESS, 
            ANTFS.ANTFS_HostChannel.Response.OPERATION_CANCELLED, 
            ANTFS.ANTFS_HostChannel.Response.LINK_LAYER_FAILURE
        };
        private static readonly HashSet<ANTFS.ANTFS_HostChannel.Response> CancelCodes = new HashSet<ANTFS.ANTFS_HostChannel.Response>
        { 
            ANTFS.ANTFS_HostChannel.Response.OPERATION_CANCELLED, 
            ANTFS.ANTFS_HostChannel.Response.LINK_LAYER_FAILURE
        };
        /// <summary>
        /// Awaited once, right after Init builds a new host channel.
        /// </summary>
        private static readonly HashSet<ANTFS.ANTFS_HostChannel.Response> InitCodes = new HashSet<ANTFS.ANTFS_HostChannel.Response>
        { 
            ANTFS.ANTFS_HostChannel.Response.INIT_PASS, 
            ANTFS.ANTFS_HostChannel.Response.OPERATION_CANCELLED, 
            ANTFS.ANTFS_HostChannel.Response.LINK_LAYER_FAILURE
        };
        /// <summary>
        /// Used only by ManualTransfer, which accepts only TRANSFER_COMPLETE from it.
        /// </summary>
        private static readonly HashSet<ANTFS.ANTFS_HostChannel.Response> TransferCodes = new HashSet<ANTFS.ANTFS_HostChannel.Response>
        { 
            ANTFS.ANTFS_HostChannel.Response.TRANSFER_CONTROL,
            ANTFS.ANTFS_HostChannel.Response.TRANSFER_COMPLETE,
            ANTFS.ANTFS_HostChannel.Response.TRANSFER_IN_PROGRESS, 
            ANTFS.ANTFS_HostChannel.Response.CONNECTION_LOST, 
            ANTFS.ANTFS_HostChannel.Response.OPERATION_CANCELLED, 
            ANTFS.ANTFS_HostChannel.Response.LINK_LAYER_FAILURE
        };

        /// <summary>
        /// Counts AUTHENTICATION_REJECTED answers seen by DoAuthenticate. Because it is static it
        /// is shared by all instances and devices, and it returns to zero only when it reaches
        /// MaxAuthAttempts and a passkey is cleared.
        /// </summary>
        private static int s_numAuthenticateRejects = 0;
        
        /// <summary>
        /// Treats whitelist entries as equal when their UnitID matches, whatever their manufacturer
        /// or device type. Entries must be non-null because both members read UnitID directly.
        /// </summary>
        private class UnitIDComparer : IEqualityComparer<IDeviceIdentifier>
        { 
            public bool Equals(IDeviceIdentifier x, IDeviceIdentifier y) 
            {
                return x.UnitID == y.UnitID;
            }

            public int GetHashCode(IDeviceIdentifier obj)
            {
                return obj.UnitID.GetHashCode();
            }
        }

        /// <summary>
        /// File type and subtype derived from a destination path; 0xFF in either field marks a path
        /// that maps to no known directory.
        /// </summary>
        private struct TypeSubtype
        {
            public byte Type;
            public byte Subtype;
        }

        /// <summary>
        /// Raised from the background search task with the found device's ID. After it is raised,
        /// the search is rescheduled with a tripled delay.
        /// </summary>
        public event EventHandler<DeviceEventArgs> KnownAntDeviceHasNewData;

        /// <summary>
        /// Raised on a thread-pool task once for each real change of AntStickStatus, carrying the
        /// new status.
        /// </summary>
        public event EventHandler<AntStickEventArgs> AntStickStatusChanged;

        private AntStickStatus m_antStickStatus;

        /// <summary>
        /// Retrieves the current state of the ANT Stick.
        /// </summary>
        public AntStickStatus AntStickStatus
        {
            get
            {
                return m_antStickStatus;
            }

            private set
            {
                // Only a real change stores the value and notifies. The lambda captures value, so
                // the task reports the status that was set even if another change lands before it
                // runs.
                if (m_antStickStatus != value)
                {
                    m_antStickStatus = value;
                    Task.Factory.StartNew(() => NotifyAntStickStatusChanged(value));
                }
            }
        }

        /// <summary>
        /// Guards m_antHost and m_hostChannel for a whole operation. Foreground work takes it with
        /// a timeout in BeginAntOperation; the background search takes it only through an immediate
        /// TryEnter.
        /// </summary>
        private readonly object m_antHostLock = new object();

        /// <summary>
        /// Manages the current ANTFS state of the device.
        /// </summary>
        private ANT_Device m_antHost;
        /// <summary>
        /// ANT-FS host channel on channel 0 of m_antHost; null until Init runs, and null again
        /// after ResetChannel or ShutdownAntHost clears it.
        /// </summary>
        private ANTFS.ANTFS_HostChannel m_hostChannel;
        /// <summary>
        /// Token source of the latest background search. Each StartBackgroundTask replaces it, and
        /// it is cancelled when a foreground operation begins or ping is enabled.
        /// </summary>
        private CancellationTokenSource m_searchCanceller;

        /// <summary>
        /// Token source of the current ping session; it cancels itself after PingTimeout.
        /// </summary>
        private CancellationTokenSource m_pingCanceller;
        /// <summary>
        /// Read from the background search and ping tasks, hence volatile. While it is true,
        /// StartBackgroundTask starts no search.
        /// </summary>
        private volatile bool m_pinging;

        /// <summary>
        /// Passkeys keyed by device ID. They are read before authentication and written from
        /// AuthData when authentication is accepted.
        /// </summary>
        private readonly AntPassKeys m_passKeys;
        /// <summary>
        /// Devices the background search looks for. The set is also its own lock object in
        /// SetWhitelist and SearchForDevicesWithNewData.
        /// </summary>
        private readonly HashSet<IDeviceIdentifier> m_whitelist =
            new HashSet<IDeviceIdentifier>(new UnitIDComparer());

        /// <summary>
        /// Name of the method holding m_antHostLock, used only in log and timeout messages.
        /// </summary>
        private string m_lockHolderDebug;

        /// <summary>
        /// Maps path through GetTypeSubType and returns the directory indexes whose data type and
        /// subtype both match. A null directory or unmapped path returns no indexes; a null path
        /// returns every index.
        /// </summary>
        internal static IEnumerable<ushort> FilterDirectory(ANTFS.ANTFS_Directory directory, string path)
        {
            if (directory == null)
            {
                GLog.Warning(@"Filtering null directory. Returning empty results.");
                return Enumerable.Empty<ushort>();
            }

            if (path == null)
            {
                GLog.Debug(@"Filtering directory with null path. Returning full directory.");
                return directory.GetAllIndexes();
            }

            // Example: "firmware/5/file.bin" gives the firmware type with subtype 5, so only
            // firmware entries with subtype 5 are returned.
            var ts = GetTypeSubType(path);
            // This also rejects "firmware/255", which parses as a byte but produces the 0xFF
            // sentinel subtype.
            if (ts.Type == 0xFF || ts.Subtype == 0xFF)
            {
                GLog.Debug(@"Invalid directory filter. Reurning empty results.");
                return Enumerable.Empty<ushort>();
            }

            return directory.GetIndexes(x => x.FileDataType == ts.Type && x.FileSubType == ts.Subtype);
        }

        /// <summary>
        /// Reads only the first one or two segments, split on either directory separator. A FIT
        /// name from Constants.FitDataTypes yields the FIT data type plus that entry's FitType;
        /// "firmware" followed by a byte yields the firmware type plus that byte.
        /// </summary>
        private static TypeSubtype GetTypeSubType(string path)
        {
            TypeSubtype unknown = new TypeSubtype { Type = 0xFF, Subtype = 0xFF };
            // Null becomes empty, so the Split below never sees a null reference.
            path = path ?? string.Empty;
            var parts = path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!parts.Any())
                return unknown;

            var firstPart = parts[0];

            // The first FIT data type whose FitName equals the segment exactly, with
            // case-sensitive ordinal comparison, is used.
            var fit = Constants.FitDataTypes.Values.FirstOrDefault(x => x.FitName == firstPart);
            if (fit != null)
            {
                return new TypeSubtype { Type = Constants.AntFSFitDataType, Subtype = (byte)fit.FitType };
            }

            if (firstPart != FirmwarePath)
                return unknown;

            // Examples: "firmware" alone has no second segment and "firmware/300" fails
            // byte.TryParse, so both return unknown.
            if (parts.Length < 2 || !byte.TryParse(parts[1], out byte typeDataType))
                return unknown;

            return new TypeSubtype { Type = Constants.AntFSFirmwareType, Subtype = typeDataType };
        }

        /// <summary>
        /// Constructs the ANT file creation packet.
        /// </summary>
        private static byte[] GetCreateFilePacket(uint fileSize, TypeSubtype ts)
        {
            // Builds a 16-byte request with BinaryWriter, which writes multi-byte fields
            // little-endian. Layout: command ID at 0, zeros at 1-3, file size at 4-7, type at 8,
            // subtype at 9, zeros at 10-12, create-file subtype at 13, and 0xFFFF at 14-15.
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    // type -> 0xFF is supposed to cause the server to generate a new file index
                    // or return the one corresponding to the path + filename we sent.
                    // But for File Firmware updates to work, ts.Subtype needs to be 0x00, which means
                    // we need to use 0xFF for the Create File File -> File Type -> File Sub-Type as well.
                    byte createFileFileFileSubtype = 0x00;
                    // Only a subtype of 0x00 switches byte 13 to 0xFF; any other subtype leaves it
                    // 0x00.
                    if (ts.Subtype == 0x00)
                    {
                        createFileFileFileSubtype = 0xFF;
                    }

                    writer.Write(CreateFileID);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    // Example: a fileSize of 1000 is written as the bytes E8 03 00 00.
                    writer.Write(fileSize);
                    writer.Write(ts.Type);
                    writer.Write(ts.Subtype);
                    writer.Write((ushort)0);
                    writer.Write((byte)0);
                    writer.Write(createFileFileFileSubtype);
                    writer.Write(ushort.MaxValue);

                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Does not open the stick. It only creates the passkey store and sets the first stick
        /// status, so the host is first built by Init when an operation or ping starts.
        /// </summary>
        public AntManager()
        {
            m_passKeys = new AntPassKeys();

            UpdateAntStickConnectionStatus();
        }

        /// <summary>
        /// Renews the list of known devices that are allowed to connect to us via ANT.
        /// </summary>
        /// <returns>True if the whitelist has changed and a search is started.</returns>
        public bool SetWhitelist(IEnumerable<IDeviceIdentifier> whitelist)
        {
            // A null list is treated as empty; replacing a non-empty whitelist with it counts as a
            // change.
            whitelist = whitelist ?? Enumerable.Empty<IDeviceIdentifier>();

            // Entries sharing a UnitID collapse to one here, and the HashSet keeps the first one
            // it meets.
            var updatedWhitelist = new HashSet<IDeviceIdentifier>(whitelist, new UnitIDComparer());
            bool changed;
            lock (m_whitelist)
            {
                // Comparison uses UnitID only. Replacing an entry with one that has the same
                // UnitID but other fields is not a change, and the stored entry stays.
                changed = !m_whitelist.SetEquals(updatedWhitelist);
                if (changed)
                {
                    m_whitelist.Clear();
                    foreach (IDeviceIdentifier device in updatedWhitelist)
                    {
                        m_whitelist.Add(device);
                    }
                }
            }

            if (changed)
            {
                // Restarts the background search, which takes a fresh copy of the whitelist when
                // it runs and exits at once if the list is empty.
                StartBackgroundTask();
            }

            return changed;
        }
        
        /// <summary>
        /// Foreground search for devices to pair. It resets the channel, searches with two fixed
        /// search entries for up to 61 seconds while skipping blacklisted devices, and returns the
        /// found parameters or null.
        /// </summary>
        public ANTFS.ANTFS_SearchResults SearchForDevices(
            IEnumerable<IDeviceIdentifier> blacklist, CancellationTokenSource cts)
        {
            // BeginAntOperation runs before the try, so if it throws, the finally does not run;
            // when Init fails there, BeginAntOperation releases the lock itself. Every locked
            // operation below follows this pattern.
            BeginAntOperation();

            try
            {
                // Replaces the channel with a fresh one before the search is configured.
                ResetChannel();

                var usbDevice = new SearchDevice(0, 0x2, 0, null, null);
                var filesystemDevice = new SearchDevice(0, 0x1, 0, null, null);
                List<SearchDevice> whitelist = new List<SearchDevice> { usbDevice, filesystemDevice };

                return IdleToConnectSearch(whitelist, blacklist, SearchTimeout, cts);
            }
            catch (ANT_Exception e)
            {
                // Only ANT_Exception is wrapped here; IOException from BeginAntOperation or the
                // search reaches the caller as it is.
                throw new IOException(@"Failed to search for pairable ANT devices.", e);
            }
            finally
            {
                EndAntOperation();
            }
        }

        /// <summary>
        /// Decides without authenticating. No pairing is needed for a pass-through device, for a
        /// device with a stored passkey, or for a device listed in the stick's factory pairing
        /// info.
        /// </summary>
        public bool NeedsPairing(ANTFS.ANTFS_DeviceParameters deviceParameters)
        {
            // If the device does not require pairing we do not need to pair.
            if ((ANTFS.AuthenticationType)deviceParameters.AuthenticationType == ANTFS.AuthenticationType.PassThrough)
            {
                return false;
            }

            // If the device has previously been paired, and we have a passkey stored we do not need to
            // authenticate.
            if (m_passKeys.ContainsPassKey(deviceParameters.DeviceID))
            {
                return false;
            }

            // If the ANT module has factory pairing information for the device, and the device has been 
            // factory paired, the device is already paired properly, and we do not need to pair.
            if (HasFactorySavedPairingInfo(deviceParameters.DeviceID))
            {
                // This is a custom option for handling previously factory-paired devices. In most cases, we 
                // do not know how to properly compute the full passkey of a device based off of bits in the factory
                // pairing info, so computing the full passkey won't work. Our hope is that we can continue to 
                // authenticate via pairing mode, meaning we don't short ciruit the pairing mode authentication step.
                return false;
            }

            // Otherwise we need to pair
            return true;
        }

        /// <summary>
        /// Turns the ping session on or off. A request that matches the current m_pinging is only
        /// logged, so a second enable does not restart the 15-minute session.
        /// </summary>
        public void KeepAlive(bool enable)
        {
            if (m_pinging == enable)
            {
                GLog.Info("Ignoring call to EnablePing. Ping is already set to {0}.",
                          enable);
                return;
            }

            try
            {
                if (enable)
                {
                    EnablePing();
                }
                else
                {
                    DisablePing();
                }
            }
            catch (ANT_Exception e)
            {
                // Only ANT_Exception is wrapped; an IOException from Init when no stick is
                // detected passes through unchanged.
                throw new IOException(AntLog.Exception(@"Failed to set keep alive.", e));
            }
        }

        /// <summary>
        /// Reports Disconnected when no stick is plugged in. When a stick appears, this only
        /// moves out of Disconnected or IncorrectInstallation; it never marks the stick ConnectedAvailable, since only
        /// Init does that.
        /// </summary>
        public void UpdateAntStickConnectionStatus()
        {
            // Counts detected sticks on every call. A stick already in ConnectedAvailable or
            // ConnectedUnavailable keeps that status as long as any stick is detected.
            if (ANT_Common.getNumDetectedUSBDevices() > 0)
            {
                if (AntStickStatus == AntStickStatus.Disconnected || AntStickStatus == AntStickStatus.IncorrectInstallation)
                {
                    AntStickStatus = AntStickStatus.ConnectedUnknown;
                }
            }
            else
            {
                // With no stick the status drops to Disconnected from any other state, and the
                // change event fires if it was not Disconnected already.
                AntStickStatus = AntStickStatus.Disconnected;
            }
        }

        /// <summary>
        /// Downloads the device directory over transport and returns the response whatever its
        /// code, so the caller must check it. The wait lasts up to 120 seconds.
        /// </summary>
        internal AntResponse DownloadDirectory(uint deviceID)
        {
            BeginAntOperation();

            try
            {
                // GoAuthLayer makes sure the channel is authenticated to this device at transport,
                // reconnecting first when it is linked to another device or not yet authenticated.
                GoAuthLayer(ANTFS.ANTFS_HostChannel.State.TRANSPORT, deviceID);

                // The waiter is created before the request goes out; every command in this class
                // follows that order.
                var waiter = new ChannelWaiter(m_hostChannel, DownloadCodes);

                // 0 -> The directory index is always 0.
                m_hostChannel.Download(0, 0, 0);

                return waiter.Wait(DirectoryListingTimeout);
            }
            catch (ANT_Exception e)
            {
                throw new IOException(AntLog.Exception(@"Failed to download directory listing.", 
                    e, deviceID));
            }
            finally
            {
                EndAntOperation();
            }
        }

        /// <summary>
        /// Requests the whole file from offset 0. It repeats the request, up to three in all, only
        /// while the answer is DOWNLOAD_RESPONSE_GENERAL_ERROR or DOWNLOAD_RESPONSE_DATA_CORRUPT.
        /// </summary>
        internal AntResponse Download(uint deviceID, ushort fileIndex)
        {
            BeginAntOperation();

            try
            {
                GoAuthLayer(ANTFS.ANTFS_HostChannel.State.TRANSPORT, deviceID);

                // One waiter, built before the loop, serves every attempt.
                var waiter = new ChannelWaiter(m_hostChannel, DownloadCodes);

                AntResponse response = new AntResponse();

                for (int attempt = 0; attempt < MaxDownloadAttempts; attempt++)
                {
                    // download the file
                    // Starts at 0 for the requested data offset, and 0 for the LOCAL checksum
                    m_hostChannel.Download(fileIndex, 0, 0);

                    // we will take anything
                    response = waiter.Wait(MaxTimeout);

                    // Example: corrupt, corrupt, then DOWNLOAD_REQUEST_RESPONSE returns that third
                    // answer. Three corrupt answers return the third corrupt response rather than
                    // throwing.
                    if (response.Code != ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_GENERAL_ERROR &&
                        response.Code != ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_DATA_CORRUPT)
                    {
                        break;
                    }
                }

                return response;
            }
            catch (ANT_Exception e)
            {
                string message = string.Format(@"Failed to download file at index {0}.", fileIndex);
                throw new IOException(AntLog.Exception(message, e, deviceID));
            }
            finally
            {
                EndAntOperation();
            }
        }

        /// <summary>
        /// Reads progress without taking the host lock, so it does not wait behind a running
        /// transfer. Returns null when no channel exists yet.
        /// </summary>
        internal ANTFS.TransferStatus GetDownloadStatus(uint deviceID)
        {
            if (m_hostChannel == null)
            {
                return null;
            }

            try
            {
                return m_hostChannel.GetDownloadStatus();
            }
            catch (ANT_Exception e)
            {
                throw new IOException(AntLog.Exception(@"Failed to get download status.", e, deviceID));
            }
        }

        /// <summary>
        /// Uploads srcArray to an existing file index and waits up to five hours. destPath is used
        /// only to detect firmware: after a firmware upload completes, the channel is disconnected.
        /// </summary>
        internal AntResponse Upload(uint deviceID, ushort fileIndex, string destPath, byte[] srcArray)
        {
            GAssert.ArgumentIsNotNull(() => srcArray);
            BeginAntOperation();
            
            try
            {
                GoAuthLayer(ANTFS.ANTFS_HostChannel.State.TRANSPORT, deviceID);

                var waiter = new ChannelWaiter(m_hostChannel, UploadCodes);
                m_hostChannel.Upload(fileIndex, srcArray);

                AntResponse response = waiter.Wait(MaxTimeout);

                // A null or unmapped destPath yields the 0xFF sentinel, so no disconnect follows.
                TypeSubtype ts = GetTypeSubType(destPath);

                if (response.Code == ANTFS.ANTFS_HostChannel.Response.UPLOAD_COMPLETE &&
                    ts.Type == Constants.AntFSFirmwareType)
                {
                    DisconnectChannel();
                }

                return response;
            }
            catch (ANT_Exception e)
            {
                string message = string.Format(@"Failed to upload file to index {0}.", fileIndex);
                throw new IOException(AntLog.Exception(message, e, deviceID));
            }
            finally
            {
                EndAntOperation();
            }
        }

        /// <summary>
        /// Same lock-free status read as GetDownloadStatus, for uploads.
        /// </summary>
        internal ANTFS.TransferStatus GetUploadStatus(uint deviceID)
        {
            if (m_hostChannel == null)
            {
                return null;
            }

            try
            {
                return m_hostChannel.GetUploadStatus();
            }
            catch (ANT_Exception e)
            {
                throw new IOException(AntLog.Exception(@"Failed to get upload status.", e, deviceID));
            }
        }

        /// <summary>
        /// Returns the file index for destPath. An existing firmware entry in dir is reused without
        /// contacting the device; otherwise the device is asked through the command pipe to create
        /// a file of fileSize bytes.
        /// </summary>
        internal ushort CreateFile(uint deviceID, string destPath, uint fileSize, ANTFS.ANTFS_Directory dir)
        {
            BeginAntOperation();

            try
            {
                TypeSubtype ts = GetTypeSubType(destPath);
                if (ts.Type == 0xFF || ts.Subtype == 0xFF)
                {
                    string message = string.Format(
                        "Destination path {0} refers to an unknown directory.", destPath);

                    GLog.Warning(message);
                    // Thrown after the lock is taken; the finally below releases it.
                    throw new DirectoryNotFoundException(message);
                }

                // Only firmware is looked up in dir; a FIT path always leads to a create request
                // on the device.
                if (ts.Type == Constants.AntFSFirmwareType && dir != null)
                {
                    var existing =
                        dir.GetIndexes(x => x.FileDataType == ts.Type && x.FileSubType == ts.Subtype);

                    if (existing != null && existing.Any())
                    {
                        // When several entries match, the first index dir returns is used.
                        return existing.First();
                    }
                }

                GoAuthLayer(ANTFS.ANTFS_HostChannel.State.TRANSPORT, deviceID);

                // Example: a 2048-byte firmware file with subtype 0 gives a packet with 00 08 00
                // 00 at bytes 4-7, 0x00 at byte 9 and 0xFF at byte 13.
                byte[] request = GetCreateFilePacket(fileSize, ts);
                var waiter = new ChannelWaiter(m_hostChannel, UploadCodes);
                // First phase: the request is uploaded to the command pipe and must end in
                // UPLOAD_COMPLETE.
                m_hostChannel.Upload(CommandPipeID, request);

                var response = waiter.Wait(DefaultTimeout);
                if (response.Code != ANTFS.ANTFS_HostChannel.Response.UPLOAD_COMPLETE)
                {
                    var message = AntLog.Response(
                        @"Error during upload stage of file upload.", response, deviceID);
                    throw new AntResponseException(message, response.Code);
                }

                // ChannelWaiter is given the command ID, which the reply must echo; every command
                // pipe download in this file passes one.
                waiter = new ChannelWaiter(m_hostChannel, DownloadCodes, CreateFileID);
                // Second phase: the reply is downloaded from the same pipe, and
                // DOWNLOAD_RESPONSE_NO_DATA counts as success.
                m_hostChannel.Download(CommandPipeID, 0, 0);
                response = waiter.Wait(DefaultTimeout);
                if (response.Code != ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_NO_DATA)
                {
                    var message = AntLog.Response(
                        @"Error during download stage of file upload.", response, deviceID);
                    throw new AntResponseException(message, response.Code);
                }

                // The new index is read from bytes 12 and 13 of the reply in machine byte order,
                // little-endian on x86 and x64. BitConverter throws an argument exception if the
                // reply is null or shorter than 14 bytes.
                return BitConverter.ToUInt16(response.TransferData, 12);
            }
            catch (ANT_Exception e)
            {
                string message = string.Format(@"Failed to create file at path {0}.", destPath);
                throw new IOException(AntLog.Exception(message, e, deviceID));
            }
            finally
            {
                EndAntOperation();
            }
        }

        /// <summary>
        /// Erases one file index and returns the device's answer, success or not, after waiting up
        /// to eight seconds.
        /// </summary>
        internal AntResponse Erase(uint deviceID, ushort fileIndex)
        {
            BeginAntOperation();
            try
            {
                GoAuthLayer(ANTFS.ANTFS_HostChannel.State.TRANSPORT, deviceID);

                var waiter = new ChannelWaiter(m_hostChannel, EraseCodes);

                m_hostChannel.EraseData(fileIndex);

                return waiter.Wait(DefaultTimeout);
            }
            catch (ANT_Exception e)
            {
                string message = string.Format(@"Failed to erease file at index {0}.", fileIndex);
                throw new IOException(AntLog.Exception(message, e, deviceID));
            }
            finally
            {
                EndAntOperation();
            }
        }

        /// <summary>
        /// Brings the channel only to the authentication layer, then authenticates with pairing
        /// allowed. Returns true only for AUTHENTICATION_ACCEPTED.
        /// </summary>
        internal bool AuthenticateDevice(uint deviceID, string clientName)
        {
            BeginAntOperation();

            try
            {
                // Stopping short of transport leaves authentication to the call below, the only
                // call in this class that passes enablePair as true.
                GoAuthLayer(ANTFS.ANTFS_HostChannel.State.AUTHENTICATION_LAYER, deviceID);

                var results = m_hostChannel.GetFoundDeviceParameters();
                if (results == null)
                {
                    throw new IOException(@"Could not determine found device parameters.");
                }

                // We have set the passkey, or know that it isn't set, we can authenticate now.
                var authType = (ANTFS.AuthenticationType) results.DeviceParameters.AuthenticationType;
                // AuthenticateRetry returns its last response, so a third failure or rejection
                // yields false rather than an exception.
                AntResponse response = AuthenticateRetry(deviceID, authType, true, clientName);

                return response.Code == ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_ACCEPTED;
            }
            catch (ANT_Exception e)
            {
                throw new IOException(AntLog.Exception(@"Failed to authenticate device.",
                                                             e, deviceID));
            }
            finally
            {
                EndAntOperation();
            }
        }
        
        /// <summary>
        /// Sends the factory-reset command through the command pipe: an 8-byte request holding
        /// FactoryResetID followed by zeros, then a reply download checked for code, length and
        /// status byte. Only a clean reply disconnects the channel.
        /// </summary>
        internal void FactoryReset(uint deviceID)
        {
            BeginAntOperation();

            try
            {
                GoAuthLayer(ANTFS.ANTFS_HostChannel.State.TRANSPORT, deviceID);

                var waiter = new ChannelWaiter(m_hostChannel, UploadCodes);
                var request = new byte[8];
                request[0] = FactoryResetID;
                m_hostChannel.Upload(CommandPipeID, request);

                var response = waiter.Wait(DefaultTimeout);
                if (response.Code != ANTFS.ANTFS_HostChannel.Response.UPLOAD_COMPLETE)
                {
                    var message = AntLog.Response(
                        @"Error during upload stage of factory reset command.", response, deviceID);
                    throw new AntResponseException(message, response.Code);
                }

                waiter = new ChannelWaiter(m_hostChannel, DownloadCodes, FactoryResetID);
                m_hostChannel.Download(CommandPipeID, 0, 0);
                response = waiter.Wait(DefaultTimeout);
                if (response.Code != ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_NO_DATA)
                {
                    var message = AntLog.Response(
                        @"Error during download stage of factory reset command.", response, deviceID);
                    throw new AntResponseException(message, response.Code);
                }

                // The reply must hold at least seven bytes so byte 6, checked next, exists.
                if ((response.TransferData == null) || (response.TransferData.Count() < 7))
                {
                    var message =
                        string.Format("Error during download stage of factory reset command. " +
                                      "Unexpected response packet. [Device: {0}]", deviceID);
                    GLog.Warning(message);
                    throw new IOException(message);
                }

                // Any nonzero value in byte 6 counts as a failed reset; in every error case above
                // the channel stays connected.
                if (response.TransferData[6] != 0x00)
                {
                    throw new IOException(AntLog.CommandPipeResponse(
                        @"Error occurred performing factory reset.", response, deviceID));
                }

                DisconnectChannel();
            }
            catch (ANT_Exception e)
            {
                throw new IOException(AntLog.Exception(
                    @"Failed to factory reset device.", e, deviceID));
            }
            finally
            {
                EndAntOperation();
            }
        }
        
        /// <summary>
        /// Sends raw bytes and returns the device's reply data only on TRANSFER_COMPLETE. It waits
        /// for the caller's timeout in milliseconds and logs and remaps the exceptions below.
        /// </summary>
        internal byte[] ManualTransfer(uint deviceID, byte[] data, uint timeout)
        {
            // Checked before the lock is taken, so a null argument never waits for the host.
            if (data == null) 
            {
                throw new ArgumentNullException("data");
            }

            BeginAntOperation();

            try
            {
                GoAuthLayer(ANTFS.ANTFS_HostChannel.State.TRANSPORT, deviceID);

                var waiter = new ChannelWaiter(m_hostChannel, TransferCodes);

                m_hostChannel.ManualTransfer(ushort.MaxValue, 0, (uint)data.Length, data);

                var response = waiter.Wait(timeout);
                if (response.Code == ANTFS.ANTFS_HostChannel.Response.TRANSFER_COMPLETE)
                {
                    return response.TransferData;
                }

                var message = string.Format("Manual Transfer failed for device {0}", deviceID);
                throw new AntResponseException(message, response.Code);
            }
            catch (AntConnectionFailedException ex)
            {
                GLog.Error("Manual Transfer failed for device {0}", deviceID);
                GLog.Error(ex);

                // A failed connection becomes AntBridgeException with code 6, and an
                // AuthIOException becomes code 9, so the two cases carry distinct codes.
                throw new AntBridgeException(6, ex.Message, ex);
            }
            catch (AuthIOException ex)
            {
                GLog.Error("Manual Transfer failed for device {0}", deviceID);
                GLog.Error(ex);

                throw new AntBridgeException(9, ex.Message, ex);
            }
            catch (ANT_Exception e)
            {
                GLog.Error("Manual Transfer failed for device {0}", deviceID);
                GLog.Error(e);

                var message = string.Format(@"Manual transfer failed for device {0}", deviceID);
                throw new IOException(AntLog.Exception(
                    message, e, deviceID));
            }
            catch (Exception ex)
            {
                GLog.Error("Manual Transfer failed for device {0}", deviceID);
                GLog.Error(ex);

                // Any other exception is logged and rethrown with its original stack.
                throw;
            }
            finally
            {
                EndAntOperation();
            }
        }

        /// <summary>
        /// This is the workhorse of the ANT security model. This is the private API -- not to be
        /// called directly from outside code.
        /// Transition between layers in the ANT authentication/security protocol.
        ///
        /// These are the possible steps, beginning at the link layer:
        ///  1.  Perform a device search, using passthrough authentication if desired.
        ///  2.  If needed (TRANSPORT state required), authenticate against the found device using 
        ///      passthrough authentication (or pairing mode if avail & desired).
        ///  3.  Send commands on the transport layer.
        ///
        /// Use this to go backwards:
        /// - DisconnectChannel - pops us back to a state where we can try again to connect.
        /// </summary>
        private void GoAuthLayer(ANTFS.ANTFS_HostChannel.State desiredState, uint desiredDeviceID)
        {
            // Only AUTHENTICATION_LAYER or TRANSPORT may be requested. The comparisons below rely
            // on State values rising from the link layer through authentication to transport.
            if (desiredState < ANTFS.ANTFS_HostChannel.State.AUTHENTICATION_LAYER)
            {
                throw new InvalidOperationException(
                    string.Format("Desired host channel state {0} is not in the auth layer.",
                                  ANTFS.Print.AsEnum(desiredState)));
            }

            // When host and channel both exist Init only refreshes the status; otherwise it
            // rebuilds whichever is missing.
            Init();
            GLog.Debug("Attempting to transition ANT channel from {0} to {1}.",
                       ANTFS.Print.AsEnum(m_hostChannel.GetStatus()), ANTFS.Print.AsEnum(desiredState));

            if (desiredState >= ANTFS.ANTFS_HostChannel.State.AUTHENTICATION_LAYER)
            {
                var results = m_hostChannel.GetFoundDeviceParameters();
                // A channel holding another device's parameters is disconnected first, so the rest
                // of the method deals only with desiredDeviceID.
                if (results != null && results.DeviceParameters.DeviceID != desiredDeviceID)
                {
                    DisconnectChannel();
                }
                else if (desiredState == ANTFS.ANTFS_HostChannel.State.AUTHENTICATION_LAYER && m_hostChannel.GetStatus() == ANTFS.ANTFS_HostChannel.State.TRANSPORT)
                {
                    // recreate to fix double create/download/erase.
                    ResetChannel();
                }
                // Below the authentication layer, IdleToConnect searches for this device alone for
                // up to 61 seconds and throws AntConnectionFailedException if nothing connects.
                if (m_hostChannel.GetStatus() < ANTFS.ANTFS_HostChannel.State.AUTHENTICATION_LAYER)
                {
                    IdleToConnect(desiredDeviceID);
                }
            }
            
            if (desiredState >= ANTFS.ANTFS_HostChannel.State.TRANSPORT &&
                m_hostChannel.GetStatus() < ANTFS.ANTFS_HostChannel.State.TRANSPORT)
            {
                var results = m_hostChannel.GetFoundDeviceParameters();
                if (results == null)
                {
                    throw new IOException(@"Could not determine found device parameters.");
                }

                // Authenticates with pairing disabled, using the authentication type the device
                // advertised during the search.
                ConnectToTransport(
                    desiredDeviceID, (ANTFS.AuthenticationType)results.DeviceParameters.AuthenticationType);
            }

            // A channel that ended above the requested layer is cancelled back down.
            if (m_hostChannel.GetStatus() > desiredState)
            {
                CancelChannel();
            }

            // Warn if unable to transition.
            if (m_hostChannel.GetStatus() != desiredState)
            {
                // A mismatch is only logged; the caller goes on to issue its command and learns of
                // the problem from that command's response or exception.
                GLog.Warning("Failed to transition channel from {0} to {1}.",
                             ANTFS.Print.AsEnum(m_hostChannel.GetStatus()),
                             ANTFS.Print.AsEnum(desiredState));
            }
        }

        private void BeginAntOperation()
        {
            // Cancelling the background search first lets it give up the lock: its search wait
            // receives this token.
            if (m_searchCanceller != null && !m_searchCanceller.IsCancellationRequested)
            {
                m_searchCanceller.Cancel();
            }

            // Debug
            string methodName = new StackFrame(1).GetMethod().Name;
            // StackFrame(1) names the calling operation for the messages below.
            string processName = GEnvironment.GetApplicationName();

            // Waits up to 10 seconds for the host. On timeout the message names the holder
            // recorded in m_lockHolderDebug and, when it can be read, the connected device ID.
            if (!Monitor.TryEnter(m_antHostLock, AcquireHostTimeout))
            {
                string currentLockHolder = "None";
                try
                {
                    if (m_hostChannel != null && m_hostChannel.GetFoundDeviceParameters() != null)
                    {
                        ANTFS.ANTFS_DeviceParameters deviceParameters = m_hostChannel.GetFoundDeviceParameters().DeviceParameters;
                        currentLockHolder = deviceParameters.DeviceID.ToString(CultureInfo.InvariantCulture);
                    }
                }
                catch(ANT_Exception)
                {
                    // No device information available
                }

                string message = string.Format("{0} method in {1} process timed out. Could not acquire ANT host. ANT host is currently held by {2}. (Device: {3}).",
                    methodName, processName, this.m_lockHolderDebug, currentLockHolder);

                GLog.Warning(message);

                throw new IOException(message);
            }

            try
            {
                m_lockHolderDebug = methodName;
                GLog.Debug("{0} method from {1} process acquired ANT host.", methodName, processName);
                // Init runs under the lock, so host and channel exist before the caller's try
                // block starts.
                Init();
            }
            catch (Exception e)
            {
                // The lock is released here on failure because callers call this method before
                // their try, so their finally never runs. EndAntOperation also reschedules the
                // background search.
                EndAntOperation();

                var errorMessage = string.IsNullOrWhiteSpace(e.Message)
                                       ? @"Failed to Init ANT device / host channel"
                                       : e.Message;

                // Wrapped as IOException, keeping Init's message when it has one.
                throw new IOException(errorMessage, e);
            }
        }

        /// <summary>
        /// Releases the ANT host and restarts the background search.
        /// </summary>
        private void EndAntOperation()
        {
            // Debug
            m_lockHolderDebug = null;
            // Must run on the thread that entered the monitor; this holds because each operation
            // calls it from its own finally.
            Monitor.Exit(m_antHostLock);
            var frame = new StackFrame(1);
            GLog.Debug("{0} method from {1} process released ANT host.", frame.GetMethod().Name,
                GEnvironment.GetApplicationName());

            // Each finished operation reschedules the background search after the default
            // five-second delay, unless ping is on.
            StartBackgroundTask();
	    }
        
        /// <summary>
        /// Replaces any pending search with a new task that waits delay milliseconds, or less if it
        /// is cancelled, then searches for whitelisted devices.
        /// </summary>
        private void StartBackgroundTask(int delay=DefaultDisconnectTimeout)
        {
            if (m_pinging)
            {
                GLog.Debug("Not starting background search because ping is enabled.");
                return;
            }

            if (m_searchCanceller != null && !m_searchCanceller.IsCancellationRequested)
            {
                m_searchCanceller.Cancel();
            }

            var cts = new CancellationTokenSource();
            m_searchCanceller = cts;
            // The task's own token is passed to StartNew, so ThrowIfCancellationRequested ends the
            // task as Canceled rather than Faulted, and a token cancelled before the start keeps
            // the body from running.
            Task.Factory.StartNew(() =>
            {
                WaitHandle.WaitAny(new[] { cts.Token.WaitHandle }, delay);
                cts.Token.ThrowIfCancellationRequested();

                SearchForDevicesWithNewData(cts);
            }, cts.Token)
            .ContinueWith((Task t) =>
            {
                // The continuation runs only for cancelled or faulted tasks and just logs them;
                // reading t.Exception observes the fault.
                if (t.IsCanceled)
                {
                    GLog.Verbose("ANT background task cancelled.");
                }
                if (t.IsFaulted)
                {
                    GLog.Debug("ANT background task faulted: Exception {0}", t.Exception);
                }
             }, TaskContinuationOptions.NotOnRanToCompletion);
        }

        private void SearchForDevicesWithNewData(CancellationTokenSource cts)
        {
            IList<SearchDevice> whitelist;
            lock (m_whitelist)
            {
                // An empty whitelist ends the search at once; SetWhitelist starts a new one when
                // the list changes.
                if (!m_whitelist.Any())
                    return;
                // The whitelist is copied under its lock so the long search below works from a
                // stable list.
                whitelist = m_whitelist.Select(
                    x => new SearchDevice((uint) x.UnitID, x.ManufacturerID, x.DeviceType, null, true)).ToList();
            }

            ANTFS.ANTFS_SearchResults result = null;
            while (!cts.Token.IsCancellationRequested)
            {
                GLog.Debug(
                    @"Starting background ANT search: {0}", string.Join(", ", whitelist.Select(x => x.DeviceParams.DeviceID)));

                // The host is taken only if it is free right away. If an operation holds it, this
                // search ends, and that operation's EndAntOperation schedules a new one.
                if (!Monitor.TryEnter(m_antHostLock, 0))
                {
                    if (!string.IsNullOrWhiteSpace(m_lockHolderDebug))
                    {
                        GLog.Debug(@"{0} method has acquired the ANT lock. Aborting background search.", m_lockHolderDebug);
                    }
                    else
                    {
                        GLog.Debug(@"Another ANT operation has acquired the ANT lock. Aborting background search.");
                    }
                    
                    return;
                }

                try
                {
                    // Drops any current link so the search starts from an unlinked channel.
                    DisconnectChannel();

                    // A five-second pause with the lock held; a foreground operation cancelling
                    // the token cuts it short.
                    WaitHandle.WaitAny(new[] { cts.Token.WaitHandle }, TimeSpan.FromSeconds(5));
                    cts.Token.ThrowIfCancellationRequested();

                    // Always initialize the ANT host instance to prevent a null instance
                    if (m_hostChannel == null)
                    {
                        Init();
                    }

                    // Only the background search sets a proximity threshold on the channel.
                    m_hostChannel.SetProximitySearch(6);

                    // Waits up to one hour for any whitelisted device; cancelling cts ends the
                    // wait early.
                    result = IdleToConnectSearch(whitelist, null, BackgroundSearchTimeout, cts);
                    // Cancellation leaves the loop with OperationCanceledException after the
                    // finally has released the lock, and the task then ends as Canceled.
                    cts.Token.ThrowIfCancellationRequested();
                }
                catch (ANT_Exception e)
                {
                    // ANT and IO failures are logged, and the loop tries again after the pause at
                    // its end.
                    AntLog.Exception(@"Failed to search for an ANT device with new data.",e);
                }
                catch (IOException e)
                {
                    GLog.Warning(@"Failed to search for an ANT device with new data. Exception: {0}", e);
                }
                finally
                {
                    Monitor.Exit(m_antHostLock);
                }

                if (result != null)
                {
                    GLog.Debug("Found ANT device with new data");
                    EventHandler<DeviceEventArgs> handlers = KnownAntDeviceHasNewData;
                    if (handlers != null)
                    {
                        handlers(this, new DeviceEventArgs(result.DeviceParameters.DeviceID));

                        // Once a subscriber has been told, the next search starts after 15 seconds
                        // (three times 5000 ms) instead of five, and this loop ends.
                        StartBackgroundTask(DefaultDisconnectTimeout * 3);
                        return;
                    }
                    else
                    {
                        // With no subscribers the found device is only logged, and the search
                        // repeats.
                        GLog.Info("No ANT background search event handlers registered.");
                    }
                }

                // Wait a little bit before trying again, since an error may have occurred during the last attempt which
                // returns very quickly.
                WaitHandle.WaitAny(new[] { cts.Token.WaitHandle }, TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// Search routine shared by all callers. It sets the auth timeout, loads whitelist entries
        /// as search devices and blacklist entries as blackouts, starts the search, and returns the
        /// found parameters on CONNECT_SUCCESS or null otherwise.
        /// </summary>
        private ANTFS.ANTFS_SearchResults IdleToConnectSearch(
            IEnumerable<SearchDevice> whitelist, IEnumerable<IDeviceIdentifier> blacklist, uint timeout, 
            CancellationTokenSource cts = null)
        {
            whitelist = whitelist ?? Enumerable.Empty<SearchDevice>();

            IList<SearchDevice> whitelistlist = (whitelist as IList<SearchDevice>) ?? whitelist.ToList();

            // AuthTimeout grammar: 
            // Valid values: 0x00 - 0xFFFFFFFE
            // Units:
            // 0x00000000 = disabled
            // 0xFFFFFFFF = infinite
            // n (any other value) = 2.5 * n ms.
            ANTFS.ANTFS_ConfigParameters cp = new ANTFS.ANTFS_ConfigParameters();
            m_hostChannel.GetCurrentConfig(ref cp);
            cp.CfgAuthTimeout = AuthTimeout;
            // A rejected configuration is only logged together with the value the channel kept,
            // and the search goes ahead.
            if (!m_hostChannel.SetCurrentConfig(ref cp))
            {
                m_hostChannel.GetCurrentConfig(ref cp);
                GLog.Debug("\nFailed to set Authentication Timeout. Authentication Timeout remains {0}", cp.CfgAuthTimeout);
            }

            // Setup the list of searchable devices
            m_hostChannel.ClearSearchDeviceList();
            // The search list is cleared first, so entries from an earlier search do not carry
            // over; each SearchDevice supplies both a mask and parameters.
            foreach (SearchDevice mask in whitelistlist)
            {
                ANTFS.ANTFS_DeviceParameters searchMask = mask.DeviceMask;
                ANTFS.ANTFS_DeviceParameters searchData = mask.DeviceParams;

                GLog.Verbose("\nANT search mask\n---------------\n{0}", searchMask);
                GLog.Verbose("\nANT search parameters\n---------------------\n{0}", searchData);

                m_hostChannel.AddSearchDevice(ref searchMask, ref searchData);
            }

            // Setup searchable blackout list
            blacklist = blacklist ?? Enumerable.Empty<IDeviceIdentifier>();
            // The blackout list is cleared as well, so an empty or null blacklist leaves no device
            // blacked out.
            m_hostChannel.ClearBlackoutList();
            foreach (var device in blacklist)
            {
                // A blackout needs a nonzero unit ID, manufacturer and device type; an entry with
                // any zero field is skipped with a warning.
                if (device.UnitID == 0 || device.ManufacturerID == 0 || device.DeviceType == 0)
                {
                    GLog.Warning(
                        @"Skipping blackist item with device ID {0} because one or more of its properties "
                        + "were zero.", device.UnitID);
                    continue;
                }

                GLog.Debug(
                    @"ANT search blacklisting Unit ID {0}, Device Type {1}, Manufacturer {2}",
                    device.UnitID, device.DeviceType, device.ManufacturerID);
                m_hostChannel.Blackout((uint)device.UnitID, device.ManufacturerID, device.DeviceType, ushort.MaxValue);
            }

            // Search
            var waiter = new ChannelWaiter(m_hostChannel, ConnectCodes);
            m_hostChannel.SearchForDevice();
            // Foreground callers pass no token; only the background search passes one, which is
            // how BeginAntOperation can interrupt it.
            var response = waiter.Wait(timeout, cts);
            // Any code other than CONNECT_SUCCESS returns null, so callers see no difference
            // between cancellation, link failure and no device.
            if (response.Code != ANTFS.ANTFS_HostChannel.Response.CONNECT_SUCCESS)
            {
                GLog.Debug(@"No matching ANT devices found.");
                return null;
            }
            return m_hostChannel.GetFoundDeviceParameters();
        }
        
        /// <summary>
        /// Initializes performs anything prepation work that needs to be done before we attempt to connect
        /// / communicate with a device over ANT.
        /// </summary>
        private void Init()
        {
            // Builds what is missing in order, host first and then channel. The finally recomputes
            // AntStickStatus every time, including when an exception is leaving.
            try
            {
                //
                // Init host if it doesn't already exist
                //

                if (m_antHost == null)
                {
                    // Blow away existing host
                    m_hostChannel = null;

                    // Could not find an ANT stick or it cannot be initialized
                    if (ANT_Common.getNumDetectedUSBDevices() == 0)
                    {
                        // With no stick, AntLog.LogProcesses is called and an IOException follows,
                        // leaving m_antHost null.
                        AntLog.LogProcesses();

                        throw new IOException("Failed to init ANT host. No ANT sticks detected.");
                    }

                    // Init ANT host (physical ANT stick)
                    try
                    {
                        GLog.Debug(@"AntManager intializing ANT_Device");
                        m_antHost = new ANT_Device();
                    }
                    catch (ANT_Exception e)
                    {
                        AntLog.LogProcesses();
                        // A failed ANT_Device construction is logged and rethrown unchanged, so
                        // m_antHost stays null and the finally reports ConnectedUnavailable.
                        AntLog.Exception("Failed to init ANT host. It is probably in use by another process.", e);
                        throw;
                    }

                    // The serial-error handler is attached once for each new host; ShutdownAntHost
                    // detaches it.
                    m_antHost.serialError += new ANT_Device.dSerialErrorHandler(AntHostOnSerialError);
                }

                //
                // Init host channel if it doesn't already exist
                //

                if (m_antHost != null && m_hostChannel == null)
                {
                    ANT_Channel channel;

                    // Init Host channel (logical/device channel)
                    try
                    {
                        GLog.Debug(@"AntManager intializing HostChannel.");
                        // The host channel always uses channel 0 of the stick.
                        channel = m_antHost.getChannel(0);
                        m_hostChannel = new ANTFS.ANTFS_HostChannel(channel);
                    }
                    catch (ANT_Exception e)
                    {
                        AntLog.Exception("Failed to init host channel.", e);
                        throw;
                    }

                    // The response handler watches for LINK_LAYER_FAILURE in order to tear the
                    // host down; ShutdownAntHost detaches it.
                    m_hostChannel.OnResponse += new Action<ANTFS.ANTFS_HostChannel.Response>(HostChannelOnResponse);

                    // A missing INIT_PASS within eight seconds is only logged; the channel is kept
                    // and the stick is reported available.
                    ChannelWaiter waiter = new ChannelWaiter(m_hostChannel, InitCodes);
                    AntResponse response = waiter.Wait(DefaultTimeout, null);
                    if (response.Code != ANTFS.ANTFS_HostChannel.Response.INIT_PASS)
                    {
                        AntLog.Response(@"Did not receive InitPass from host channel.", response);
                    }
                }
            }
            finally
            {
                // Example: a stick that is plugged in but whose ANT_Device constructor threw ends
                // as ConnectedUnavailable; with no stick the result is Disconnected.
                bool initialized = m_antHost != null && m_hostChannel != null;
                if (initialized)
                {
                    AntStickStatus = AntStickStatus.ConnectedAvailable;
                }
                else
                {
                    AntStickStatus = (ANT_Common.getNumDetectedUSBDevices() > 0) ?
                        AntStickStatus.ConnectedUnavailable : AntStickStatus.Disconnected;
                }
            }
        }

        /// <summary>
        /// Disconnects from the remote device.
        /// </summary>
        private void DisconnectChannel()
        {
            // Without a channel there is no link to drop, so Init builds a fresh channel instead;
            // this can throw when no stick is present.
            if (m_hostChannel == null)
            {
                Init();
                return;
            }

            // Any pending operation is cancelled before the link is dropped.
            CancelChannel();

            if (m_hostChannel.GetStatus() >= ANTFS.ANTFS_HostChannel.State.LINK_LAYER)
            {
                GLog.Debug(
                    "Disconnecting channel from link layer {0}",
                    ANTFS.Print.AsEnum(m_hostChannel.GetStatus()));

                var waiter = new ChannelWaiter(m_hostChannel, DisconnectCodes);
                try
                {
                    m_hostChannel.Disconnect(0, 1, 0, 0);
                }
                catch (ANT_Exception e)
                {
                    GLog.Warning("ANT state: {0}", ANTFS.Print.AsEnum(m_hostChannel.GetStatus()));
                    GLog.Warning("Failed to disconnect. Exception: {0}", e);
                    // Disconnect failures are logged and swallowed, so callers continue with the
                    // channel in whatever state it is in.
                    return;
                }

                AntResponse response = waiter.Wait(DefaultTimeout);
                if (response.Code != ANTFS.ANTFS_HostChannel.Response.DISCONNECT_SUCCESS)
                {
                    GLog.Warning("Failed to disconnect channel.");
                    return;
                }

                GLog.Debug("Succesfully disconnected from device. Link layer is now {0}.",
                           ANTFS.Print.AsEnum(m_hostChannel.GetStatus()));
            }
        }

        /// <summary>
        /// Disposes only the channel and keeps the stick host. Init then builds a new channel 0 and
        /// waits for its INIT_PASS.
        /// </summary>
        private void ResetChannel()
        {
            if (m_hostChannel != null)
            {
                m_hostChannel.Dispose();
                m_hostChannel = null;
            }

            Init();
        }

        /// <summary>
        /// Authentication for transport never pairs: with enablePair false, a pairing-only device
        /// without a passkey makes DoAuthenticate throw AuthIOException.
        /// </summary>
        private void ConnectToTransport(uint deviceID, ANTFS.AuthenticationType authType)
        {
            AntResponse response = AuthenticateRetry(deviceID, authType, false, null);

            // A rejection is raised as AuthIOException, which ManualTransfer maps to code 9; any
            // other non-accepted code becomes AntResponseException.
            if (response.Code == ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_REJECTED)
            {
                throw new AuthIOException(AntLog.Response(
                    "Authentication was rejected.", response, deviceID));
            }

            if (response.Code != ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_ACCEPTED)
            {
                var message = AntLog.Response(@"Authentication Failed.", response, deviceID);

                throw new AntResponseException(message, response.Code);
            }
        }
        
        /// <summary>
        /// Searches for exactly one device ID, passing zero for manufacturer and device type, with
        /// the foreground search timeout and no blacklist.
        /// </summary>
        private void IdleToConnect(uint deviceID)
        {
            GLog.Debug(@"Attempting to open host channel to device {0}.", deviceID);
            var whitelist = new List<SearchDevice>
            {
                new SearchDevice(deviceID, 0, 0, null, null)
            };

            var results = IdleToConnectSearch(whitelist, null, timeout: SearchTimeout);
            if (results == null)
            {
                var message = string.Format(@"Could not connect to ANT device {0}.", deviceID);
                throw new AntConnectionFailedException(message);
            }

            var deviceParameters = results.DeviceParameters;
            // Connecting to a different ID is an error here, not a reason to retry.
            if (deviceParameters.DeviceID != deviceID)
            {
                var message = string.Format(@"ANT device {0} did not connect to expected device.",
                                            deviceID);
                GLog.Warning(message);
                throw new IOException(message);
            }
        }

        /// <summary>
        /// Authenticates against the found device using passthrough, pairing or an existing passkey. This 
        /// is a private API (call AuthenticateRetry instead).
        /// </summary>
        /// <returns>The response of the authentication attempt.</returns>
        private AntResponse DoAuthenticate(uint deviceID, ANTFS.AuthenticationType authType,
            bool enablePair, string clientName)
        {
            clientName = clientName ?? DefaultClientName;

            // Get an existing pass key.
            var passkey = m_passKeys.GetPassKey(deviceID);

            // If this is a pair-capable device and we don't already have a passkey, create one from
            // factory-provided metadata.
            if (passkey == null)
            {
                // Without a stored passkey, a device found in the stick's factory pairing info
                // gets a passkey computed from its ID.
                if (HasFactorySavedPairingInfo(deviceID))
                {
                    passkey = ComputeFactoryPairedDevicePasskey(deviceID);
                }
                
                // If we have set the passkey or know that it isn't set, we can authenticate now.
                else if (!enablePair)
                {
                    // With pairing disabled only pass-through can proceed without a passkey:
                    // pairing-only throws AuthIOException, and any other non-pass-through type
                    // throws IOException.
                    if (authType == ANTFS.AuthenticationType.PairingOnly)
                    {
                        throw new AuthIOException(@"Passkey is required but not found.");
                    }

                    if (authType != ANTFS.AuthenticationType.PassThrough)
                    {
                        throw new IOException(@"Could not authenticate. Pairing is disabled at this time.");
                    }
                }
            }

            AntResponse response;
            // One waiter serves whichever of the three authentication calls below is made, and
            // each call waits up to 30 seconds.
            var waiter = new ChannelWaiter(m_hostChannel, AuthCodes);
            if (authType == ANTFS.AuthenticationType.PassThrough)
            {
                GLog.Debug(@"Attempting to authenticate with ANT Device using pass-through.");
                m_hostChannel.Authenticate(ANTFS.AuthenticationType.PassThrough, clientName, PairingTimeout);
                response = waiter.Wait(PairingTimeout);
            }
            else if (authType == ANTFS.AuthenticationType.PassThroughOrPairing || (passkey == null))
            {
                // Pairing mode is used when the device advertises pass-through-or-pairing, or when
                // no passkey is known.
                GLog.Debug(@"Attempting to authenticate with ANT device using pairing.");
                m_hostChannel.Authenticate(ANTFS.AuthenticationType.PassThroughOrPairing, clientName, PairingTimeout);
                response = waiter.Wait(PairingTimeout);
            }
            else
            {
                // Remaining case: a known passkey, sent with PairingOnly.
                GLog.Debug(@"Attempting to authenticate with ANT device using passkey.");
                m_hostChannel.Authenticate(ANTFS.AuthenticationType.PairingOnly, passkey, PairingTimeout);
                response = waiter.Wait(PairingTimeout);
            }

            switch (response.Code)
            {
                case ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_ACCEPTED:
                    GLog.Debug(@"Device {0} passed auth.", deviceID);

                    GLog.Debug("Setting ping to {0}.", m_pinging);
                    // Each accepted authentication sets ping to match m_pinging, so a new link
                    // follows the current keep-alive setting.
                    m_hostChannel.EnablePing(m_pinging);

                    // When the accepted response carries AuthData, a copy of it is stored as this
                    // device's passkey.
                    if (response.AuthData != null && response.AuthData.Length > 0)
                    {
                        var factoryPasskey = (byte[])response.AuthData.Clone();
                        m_passKeys.SetPassKey(deviceID, ref factoryPasskey);
                    }

                    // The device clock is set after each accepted authentication; SetTime itself
                    // returns early while the channel is below transport.
                    SetTime();
                    return response;
                case ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_FAILED:
                    GLog.Info("Device {0} failed auth.", deviceID);
                    break;
                case ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_REJECTED:
                    GLog.Info("Device {0} rejected auth. Pairing is probably disabled.", deviceID);

                    // Too many missed passkeys can result in having to reset the host or device.
                    // Ony allow a certain number of authenticate rejects in a row before deleting the
                    // passkey we are using for that particular device.
                    if (++s_numAuthenticateRejects >= MaxAuthAttempts)
                    {
                        // Example: three rejects in a row, counted across calls and devices, clear
                        // this device's passkey and reset the counter, so the next attempt runs
                        // without a stored passkey.
                        GLog.Info("Device {0} rejected auth {1} times, deleting passkey.", deviceID, MaxAuthAttempts);
                        m_passKeys.ClearPassKey(deviceID);
                        s_numAuthenticateRejects = 0;
                    }
                    break;
                default:
                    GLog.Info("Device {0} received unexpected response during auth.", response.Code);
                    break;
            }

            // Failed, rejected and unexpected codes are returned for AuthenticateRetry to judge.
            return response;
        }

        /// <summary>
        /// Calls DoAuthenticate up to MaxAuthAttempts times, retrying only on AUTHENTICATION_FAILED
        /// or AUTHENTICATION_REJECTED; any other code, acceptance included, ends the loop.
        /// Exceptions from DoAuthenticate end it at once.
        /// </summary>
        private AntResponse AuthenticateRetry(uint deviceID, ANTFS.AuthenticationType authType,
            bool enablePair, string clientName)
        {
            AntResponse response = new AntResponse();
            for (int attempt = 0; attempt < MaxAuthAttempts; ++attempt)
            {
                response = DoAuthenticate(deviceID, authType, enablePair, clientName);
                // Example: reject, reject, reject makes three calls and returns the last
                // rejection; fail then accept returns after two.
                if (response.Code != ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_FAILED &&
                    response.Code != ANTFS.ANTFS_HostChannel.Response.AUTHENTICATION_REJECTED)
                {
                    break;
                }
            }

            return response;
        }

        /// <summary>
        /// Writes the host's current local time to the device through the command pipe. ANT
        /// failures and unexpected responses are logged as warnings, not thrown.
        /// </summary>
        private void SetTime()
        {
            if (m_hostChannel == null)
            {
                return;
            }

            // check that there is an active channel; race condition during an archive update can cause this to fail occasionally
            if (m_hostChannel.GetStatus() < ANTFS.ANTFS_HostChannel.State.TRANSPORT)
            {
                return;
            }

            var results = m_hostChannel.GetFoundDeviceParameters();
            uint? deviceID = results?.DeviceParameters.DeviceID;

            // F510 workaround
            if (results != null && results.DeviceParameters.ManufacturerID == 0x2)
            {
                // Devices reporting manufacturer ID 0x2 skip the time update.
                return;
            }

            var now = DateTime.Now;
            var totalSeconds = now.GetDorlerenTime();
            // The DateTime extension's TotalSeconds is rounded to the nearest whole second by
            // Convert.ToUInt32, which throws OverflowException for values outside the uint range.
            var dorlerenTime = Convert.ToUInt32(totalSeconds.TotalSeconds);
            var timezone = TimeZone.CurrentTimeZone.GetUtcOffset(now);
            // Offset in quarter hours from UTC: UTC-5 gives -300 / 15 = -20, and UTC+5:30 gives
            // 330 / 15 = 22. Convert.ToSByte rounds non-whole results.
            var offset = Convert.ToSByte(timezone.TotalMinutes / 15);

            GLog.Debug(@"Setting time on ANT device {0} to {1} with a 15-minute increment time zone offset of {2}.",
                deviceID, now, offset);

            byte[] request; 
            // The 16-byte packet is ID at 0, zeros at 1-3, time at 4-7 little-endian, zeros at
            // 8-11, the flag at 12, the offset at 13 and zeros at 14-15.
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write(SetTimeID);
                    writer.Write(new byte[2]);
                    writer.Write((byte)0);
                    writer.Write(dorlerenTime);
                    writer.Write(new byte[4]); // Timestamp field is unused by device, always fill 4 bytes with 0.
                    writer.Write((byte)0x80); // Enable UTC/local time flag
                    // BinaryWriter writes the sbyte as one two's-complement byte, so -20 becomes
                    // 0xEC.
                    writer.Write(offset); // Time zone offset
                    writer.Write(new byte[2]); // Daylight savings offset, Set to zero, since unknown.
                    request = ms.ToArray();
                }
            }

            try
            {
                // Same two-phase upload-then-download command-pipe exchange as CreateFile and
                // FactoryReset, but a failure in either phase is only logged.
                var uploadWaiter = new ChannelWaiter(m_hostChannel, UploadCodes);
                m_hostChannel.Upload(CommandPipeID, request);
                var uploadResponse = uploadWaiter.Wait(DefaultTimeout);
                if (uploadResponse.Code != ANTFS.ANTFS_HostChannel.Response.UPLOAD_COMPLETE)
                {
                    AntLog.Response(@"Failed to set time.", uploadResponse, deviceID, GLogLevel.Warning);
                    return;
                }

                var downloadWaiter = new ChannelWaiter(m_hostChannel, DownloadCodes, SetTimeID);
                m_hostChannel.Download(CommandPipeID, 0, 0);
                var response = downloadWaiter.Wait(DefaultTimeout);
                if (response.Code != ANTFS.ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_NO_DATA)
                {
                    AntLog.Response(@"Failed to set time.", response, deviceID, GLogLevel.Warning);
                }
            }
            catch (ANT_Exception e)
            {
                AntLog.Exception(@"Failed to set time.", e, deviceID, GLogLevel.Warning);
            }
        }

        /// <summary>
        /// Looks for this device ID in the stick's factory pairing list. An ANT_Exception is logged
        /// and treated as no entry.
        /// </summary>
        private bool HasFactorySavedPairingInfo(uint deviceID)
        {
            try
            {
                var factoryInfo = m_antHost.getFactorySavedPairingInfo();
                return factoryInfo.Any(x => deviceID == x.DeviceId);
            }
            catch (ANT_Exception e)
            {
                AntLog.Exception(
                    @"Failed retrieving factory saved pairing info.", e, deviceID, GLogLevel.Warning);
            }
            return false;
        }

        /// <summary>
        /// Builds 8 bytes from two 32-bit words, each being the device ID XORed with a fixed
        /// constant. The first word forms the upper half of a 64-bit value and the second the lower
        /// half.
        /// </summary>
        private byte[] ComputeFactoryPairedDevicePasskey(uint deviceID)
        {
            // XOR the least significant and most significant 32-bits of the deviceID with bit patterns,
            // then put the beginning of them together and copy them into and 8-byte array representing
            // a passkey.
            ulong factoryPairingSource =
                (((ulong)(deviceID ^ 0x7D215ABBu) << 32) + (deviceID ^ 0x42B93F06u));
            var factoryPairingPasskey = new byte[8];
            // The + joins the halves exactly as OR would, since they do not overlap; the loop then
            // emits bytes least-significant first.
            int j = 0;
            for (int shift = 0; shift < 64; shift += 8)
            {
                // So bytes 0-3 hold the lower word from its low byte up, and bytes 4-7 the upper
                // word in the same order.
                factoryPairingPasskey[j++] = (byte)((factoryPairingSource >> shift) & 0xFF);
            }
            return factoryPairingPasskey;
        }

        /// <summary>
        /// Starts a ping session: the channel pings, the background search is cancelled, and a task
        /// logs ping status every five seconds until DisablePing or PingTimeout cancels it. The
        /// continuation then turns ping off and restarts the search.
        /// </summary>
        private void EnablePing()
        {
            // Makes sure a channel exists for the EnablePing call below; an IOException from Init,
            // when no stick is present, reaches KeepAlive's caller unwrapped.
            Init();

            // m_pinging is set before the search is cancelled, so any StartBackgroundTask call
            // made meanwhile starts no new search.
            m_pinging = true;
            m_hostChannel.EnablePing(true);

            if (m_searchCanceller != null)
            {
                m_searchCanceller.Cancel();
            }

            if (m_pingCanceller != null && !m_pingCanceller.IsCancellationRequested)
            {
                GLog.Warning("Starting ping task when a ping task is already active. This should not happen.");
                m_pingCanceller.Cancel();
            }

            var cts = new CancellationTokenSource();
            m_pingCanceller = cts;
            // The session cancels itself after 15 minutes.
            m_pingCanceller.CancelAfter(PingTimeout);
            Task.Factory.StartNew(() =>
            {
                while (!cts.IsCancellationRequested)
                {
                    // Each pass waits five seconds, or less on cancellation, and then logs once.
                    WaitHandle.WaitAny(new[] { cts.Token.WaitHandle }, TimeSpan.FromSeconds(5));
                    LogPingStatus();
                }
            }, m_pingCanceller.Token).ContinueWith(task =>
            {
                // Runs however the task ended. m_pinging is cleared first so the
                // StartBackgroundTask call below is not skipped.
                m_pinging = false;

                if (m_hostChannel != null)
                {
                    m_hostChannel.EnablePing(false);
                }

                StartBackgroundTask();
            });
        }

        /// <summary>
        /// Only cancels the ping token. The continuation in EnablePing does the teardown
        /// asynchronously, so m_pinging can still read true briefly after this returns.
        /// </summary>
        private void DisablePing()
        {
            if (m_pingCanceller != null)
            {
                m_pingCanceller.Cancel();
            }
        }

        /// <summary>
        /// Cancels the channel.
        /// </summary>
        private void CancelChannel()
        {
            // Needs a non-null channel; GoAuthLayer calls it after Init, and DisconnectChannel
            // after its null check. A failed cancel is only logged.
            var waiter = new ChannelWaiter(m_hostChannel, CancelCodes);

            m_hostChannel.Cancel();
            AntResponse response = waiter.Wait(DefaultTimeout);

            if (response.Code != ANTFS.ANTFS_HostChannel.Response.OPERATION_CANCELLED)
            {
                GLog.Warning("Failed to cancel host channel.");
            }
        }

        private void HostChannelOnResponse(ANTFS.ANTFS_HostChannel.Response response)
        {
            if (response == ANTFS.ANTFS_HostChannel.Response.LINK_LAYER_FAILURE)
            {
                GLog.Info(@"Serial fail response on host channel received");
                // Teardown runs on a separate task rather than inside this handler, because
                // ShutdownAntHost waits for the host lock.
                Task.Factory.StartNew(ShutdownAntHost);
            }
        }

        /// <summary>
        /// Receives the serial error events from the ANTHost
        /// serialErrorCode is always equal to 2, which also seems to be the code set in HostChannel even when the 
        /// response code is 0x02
        /// </summary>
        /// <param name="sender">The ANT device</param>
        /// <param name="error">Serial Error Code: error code from response?</param>
        /// <param name="isCritical">unknown</param>
        private void AntHostOnSerialError(ANT_Device sender, ANT_Device.serialErrorCode error, bool isCritical)
        {
            // LOSS_OF_COMMUNICATION is the only serial error acted on; every other code is
            // ignored.
            if (error == ANT_Device.serialErrorCode.LOSS_OF_COMMUNICATION)
            {
                GLog.Info("Serial error detected");
                Task.Factory.StartNew(ShutdownAntHost);
            }
        }

        /// <summary>
        /// Tears down channel and host while holding the host lock, so no operation uses them
        /// mid-shutdown. The next Init rebuilds both, and EndAntOperation reschedules the
        /// background search.
        /// </summary>
        private void ShutdownAntHost()
        {
            BeginAntOperation();
            try
            {
                // Shut down the host channel
                if (m_hostChannel != null)
                {
                    // Detaching before disposal means the disposed channel can no longer trigger
                    // another shutdown through this handler.
                    m_hostChannel.OnResponse -= new Action<ANTFS.ANTFS_HostChannel.Response>(HostChannelOnResponse);

                    try
                    {
                        m_hostChannel.Dispose();
                    }
                    catch (ANT_Exception antException)
                    {
                        AntLog.Exception(@"Failed to dispose host channel.", antException);
                    }

                    m_hostChannel = null;
                }

                if (m_antHost != null)
                {
                    // Clean up serial error handler if it wasn't manually set to null
                    GLog.Info("Unsubscribing from the serial error message");
                    m_antHost.serialError -= new ANT_Device.dSerialErrorHandler(AntHostOnSerialError);

                    // Shut down the host
                    try
                    {
                        GLog.Info("Shutting down ant host instance");
                        // shutdownDeviceInstance takes the field by reference; m_antHost is still
                        // set to null below whatever happens here.
                        ANT_Device.shutdownDeviceInstance(ref m_antHost);
                    }
                    catch (ANT_Exception antException)
                    {
                        AntLog.Exception(@"Failed to shutdown ANT device (ANT stick).", antException);
                    }
                    catch (ThreadAbortException)
                    {
                        // The ThreadAbortException is logged, and the runtime raises it again when
                        // this catch block ends.
                        GLog.Info("Shutdown got thread aborted");
                    }

                    // Set the host to null
                    GLog.Info("Nulling out the ant host");
                    m_antHost = null;

                    GLog.Info("Completed tear down of ant host");
                }
            }
            finally
            {
                EndAntOperation();
            }
        }
	    
        /// <summary>
        /// Logging only: reports whether ping is on and whether the channel state is above the
        /// authentication layer, the only state in which it reports ping as taking effect.
        /// </summary>
        private void LogPingStatus()
        {
            if (m_pinging)
            {
                // Bail if m_hostChannel is destroyed while this task is still active.
                if (m_hostChannel == null)
                {
                    GLog.Debug(@"ANT ping is enabled, but will have no effect. The host channel is null.");
                    return;
                }

                if (m_pinging)
                {
                    ANTFS.ANTFS_HostChannel.State state = m_hostChannel.GetStatus();
                    if (state > ANTFS.ANTFS_HostChannel.State.AUTHENTICATION_LAYER)
                    {
                        GLog.Debug(@"ANT ping is enabled.");
                    }
                    else
                    {
                        GLog.Debug(
                            @"ANT ping is enabled, but will have no effect. The current channel's link layer "
                            + @"of {0} does not support ping.", ANTFS.Print.AsEnum(state));
                    }
                }
            }
            else
            {
                GLog.Debug(@"ANT ping has been disabled.");
            }
        }
        
        private void NotifyAntStickStatusChanged(AntStickStatus status)
        {
            // The handler list is copied to a local first, so an unsubscribe between the null
            // check and the call cannot leave it null.
            EventHandler<AntStickEventArgs> handlers = AntStickStatusChanged;
            if (null != handlers)
            {
                handlers(this, new AntStickEventArgs(status));
            }
        }
    }
}
