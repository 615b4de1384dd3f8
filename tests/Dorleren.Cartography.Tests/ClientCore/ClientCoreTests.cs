/*
 * These tests run the client's device repository, per-device operation queues and backup screen on
 * the UI thread, against the service from the shared fixture. Each test stages a device folder and
 * moves it whole into a free device root with Attach. It then waits for the service to list the
 * unit as new, accepts it, and builds the repositories through Connect. Completed operations are
 * pushed into a BlockingCollection, which the test thread takes from with a timeout. Teardown
 * detaches the folder and waits until the service sees the unit unplugged, so the root is free for
 * the next test. Every test uses its own unit id because the CoreService singleton and the device
 * roots are shared.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.renu.Properties;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.Tests.Client;
using Dorleren.Cartography.Tests.Device;
using Dorleren.Cartography.Tests.Service;
using Dorleren.Cartography.Tests.WebServices;
using Xunit;

namespace Dorleren.Cartography.Tests.ClientCore
{
    /// <summary>
    /// 008's repositories and operation queue (and the backup screen over them) on the client's UI
    /// thread, against the real service started by ServiceFixture, wired as the client program
    /// wires them.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class ClientCoreTests
    {
        /// <summary>
        /// Bounds every wait in this class: event waits, WaitFor polls, TryTake on completions and
        /// the accept task.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly ServiceFixture m_service;
        /// <summary>
        /// This is the process-wide singleton, so the ClientName set below also applies to any
        /// other class that uses CoreService.Instance.
        /// </summary>
        private readonly CoreService m_client = CoreService.Instance;

        public ClientCoreTests(ServiceFixture service)
        {
            m_service = service;
            // xUnit builds a new instance for each test, so the name is set again before every
            // test.
            m_client.ClientName = "Client Core Tests";
        }

        [Fact]
        public void DeviceRepositoryListsAnAcceptedDeviceFolderAndFollowsItsDetach()
        {
            // A unit id no other test uses, so the detach filter and the service lookups match
            // only this test's device.
            const long unitId = 3900000071;
            string root = Attach(unitId, new Dictionary<string, byte[]>());
            AcceptNewDevice(unitId);

            DeviceRepository repo = null;
            // The repository is built on the UI thread from the service's current device list,
            // each entry wrapped in a ClientDevice.
            UiThread.Invoke(() => repo = new DeviceRepository(m_client.GetAllDevices(false).Select(d => new ClientDevice(d)).Cast<IClientDevice>(), m_client, false));
            try
            {
                var device = repo.AllDevices.Single(x => x.UnitID == unitId);
                Assert.True(device.IsConnected);
                Assert.Equal("Test Navigator", device.Model);
                // The mount point is made absolute and its trailing '/' removed, so it compares
                // equal to the root string Attach returned.
                Assert.Equal(root, Path.GetFullPath(device.MountPoint.Value.ToString()).TrimEnd('/'));
                Assert.True(device.DataTypes.Contains("GPSData"));

                var detached = new ManualResetEventSlim();
                // Subscribed before Detach so the event cannot fire unseen; the unit id filter
                // ignores other devices the service lists.
                repo.DeviceDetached += (s, e) => { if (e.Device.UnitID == unitId) detached.Set(); };
                // Detach itself waits until the service reports the unit disconnected, so the
                // repository event may already be set when the wait starts.
                Detach(root, unitId);
                Assert.True(detached.Wait(Timeout), "The repository did not follow the detach.");
                // After the detach the device stays listed; only IsConnected turns false.
                Assert.False(repo.AllDevices.Single(x => x.UnitID == unitId).IsConnected);
            }
            finally
            {
                repo.Dispose();
            }
        }

        [Fact]
        public void BackupOfADeviceFolderThenRestorePutsTheFilesBack()
        {
            const long unitId = 3900000072;
            // Together the two backed-up files are 150000 + 70000 = 220000 bytes, which the
            // restore's kilobyte count below is derived from.
            var files = new Dictionary<string, byte[]>
            {
                { "gpx/waypoints.gpx", Payload(150000, 3) },
                { "gpx/tracks.gpx", Payload(70000, 5) },
                { "gpx/notes.txt", Payload(100, 7) },   // not a backed-up type
            };
            string root = Attach(unitId, files);
            string backupRoot = TestEnvironment.NewFolder("backups");
            var dto = AcceptNewDevice(unitId);

            OperationQueueRepository opRepo;
            // Connect gives fresh repositories that hold only this device, so GetOperationQueue
            // returns the queue made for it.
            var repo = Connect(dto, out opRepo);
            try
            {
                var queue = opRepo.GetOperationQueue(unitId);
                Assert.NotNull(queue);
                var completed = new BlockingCollection<IDeviceOpProgress>();
                // For each operation type, each (TotalInstalled, TotalInstallSize) pair read when
                // TotalInstalled changes; a concurrent bag because handlers may run off the test
                // thread.
                var seen = new ConcurrentDictionary<DeviceOpType, ConcurrentBag<Tuple<long, long>>>();
                // Progress objects already hooked; HashSet.Add returns false for one seen before,
                // so each progress gets exactly one PropertyChanged handler.
                var watched = new HashSet<IDeviceOpProgress>();
                queue.OperationComplete += (s, e) => completed.Add(e.Progress);
                queue.QueueChanged += (s, e) =>
                {
                    // Re-scanned on every queue change, because progress objects appear only as
                    // operations are queued.
                    foreach (var progress in queue.GetDeviceOpProgresses().Where(watched.Add))
                        progress.PropertyChanged += (p, a) =>
                        {
                            var op = (IDeviceOpProgress)p;
                            // Both values are read at the moment of the change, so each recorded
                            // pair is a consistent snapshot.
                            if (a.PropertyName == "TotalInstalled")
                                seen.GetOrAdd(op.Type, _ => new ConcurrentBag<Tuple<long, long>>()).Add(Tuple.Create(op.TotalInstalled, op.TotalInstallSize));
                        };
                };
                var device = repo.AllDevices.Single(x => x.UnitID == unitId);

                // Queued on the UI thread, as the client does; the backup goes under backupRoot.
                UiThread.Invoke(() => queue.QueueDeviceFileTransfer(device, DeviceFileTransferType.Backup, backupRoot, false));
                // Takes the next completion in order, so this must run before the restore is
                // queued or the two could be confused.
                AssertSucceeded(completed, DeviceOpType.Backup);
                // Single fails unless the backup made exactly one folder under the unit's backups
                // folder.
                string dated = Directory.GetDirectories(Path.Combine(backupRoot, "Dorleren", "Backups", unitId.ToString())).Single();
                // Paths are made relative by cutting the folder prefix and its separator;
                // notes.txt must be absent and the two .gpx files present, compared after sorting.
                Assert.Equal(new[] { "gpx/tracks.gpx", "gpx/waypoints.gpx" },
                    Directory.GetFiles(dated, "*", SearchOption.AllDirectories).Select(x => x.Substring(dated.Length + 1)).OrderBy(x => x));
                Assert.Equal(files["gpx/waypoints.gpx"], File.ReadAllBytes(Path.Combine(dated, "gpx", "waypoints.gpx")));
                // One step per file.
                Assert.Contains(Tuple.Create(2L, 2L), seen[DeviceOpType.Backup]);

                // Removing one file from the device means the restore has to write it back;
                // tracks.gpx stays and is compared as well.
                File.Delete(Path.Combine(root, "gpx", "waypoints.gpx"));
                UiThread.Invoke(() => queue.QueueDeviceFileTransfer(device, DeviceFileTransferType.Restore, dated, false));
                AssertSucceeded(completed, DeviceOpType.Restore);
                Assert.Equal(files["gpx/waypoints.gpx"], File.ReadAllBytes(Path.Combine(root, "gpx", "waypoints.gpx")));
                Assert.Equal(files["gpx/tracks.gpx"], File.ReadAllBytes(Path.Combine(root, "gpx", "tracks.gpx")));
                // In whole kilobytes of the files sent.
                long kb = (150000 + 70000) / 1024;
                // The integer division 220000 / 1024 gives 214 (214.84 truncated), so the pair
                // (214, 214) must have been reported.
                Assert.Contains(Tuple.Create(kb, kb), seen[DeviceOpType.Restore]);
            }
            finally
            {
                // The queue repository was built over repo, so it is disposed first.
                opRepo.Dispose();
                repo.Dispose();
                // Moving the folder out and waiting frees this root for later tests.
                Detach(root, unitId);
            }
        }

        /// <summary>
        /// The backup screen, opened on one device, follows the switch to a device plugged in
        /// later: a restore of that device's backup chosen there shows its running progress and
        /// is noticed when it ends.
        /// </summary>
        [Fact]
        public void BackupScreenFollowsTheQueueOfTheDeviceSwitchedTo()
        {
            // Two units: the screen opens while the first is current and must switch to the second
            // once it is added.
            const long firstId = 3900000075, unitId = 3900000073;
            string firstRoot = Attach(firstId, new Dictionary<string, byte[]>());
            var first = AcceptNewDevice(firstId);
            string root = Attach(unitId, new Dictionary<string, byte[]> { { "gpx/tracks.gpx", Payload(1000, 5) } });
            var dto = AcceptNewDevice(unitId);
            // Settings.Default is process-wide, so the old backup path is kept here and put back
            // in finally.
            string oldPath = Settings.Default.BackupPath;
            Settings.Default.BackupPath = TestEnvironment.NewFolder("backups");
            // The backup is laid out as the backup operation writes it, under the backups folder,
            // then the unit id, then a dated folder; it holds waypoints.gpx, which the device
            // lacks.
            string backup = Path.Combine(Settings.Default.BackupPath, "Dorleren", "Backups", unitId.ToString(), "2025-01-01", "gpx");
            Directory.CreateDirectory(backup);
            File.WriteAllBytes(Path.Combine(backup, "waypoints.gpx"), Payload(3000, 3));
            var shown = new ConcurrentBag<IDeviceOpProgress>();
            // Records the dialogs the screen shows, so the test can find and drive the restore
            // dialog.
            var modal = new RecordingModal();
            BackupRestoreViewModel screen = null;
            OperationQueueRepository opRepo;
            // Connected with the first device only, so that device is current when the screen
            // activates.
            var repo = Connect(first, out opRepo);
            UiThread.Invoke(() =>
            {
                // Built and activated before the second device is added, so the switch happens
                // while the screen is active.
                screen = new BackupRestoreViewModel(repo, opRepo, new QueueProgressRepository(), modal);
                screen.Activate();
                // Keeps every non-null progress the screen exposes, so running progress can be
                // checked after the fact.
                screen.PropertyChanged += (s, e) => { if (e.PropertyName == "RestoreProgress" && screen.RestoreProgress != null) shown.Add(screen.RestoreProgress); };
                // Plugged in, the new device becomes the current one.
                repo.AddDevice(new ClientDevice(dto));
                screen.StartRestoreCommand.Execute(null);
                // Single requires exactly one restore dialog to have been shown; executing its
                // command starts the restore on the current device.
                modal.Shown.OfType<RestoreViewModel>().Single().RestoreCommand.Execute(null);
            });
            try
            {
                // Polls the screen itself, not the queue, because the test checks what the screen
                // noticed.
                ServiceFixture.WaitFor(() => screen.BackupCompleteMessage != null, Timeout, "the screen to notice the end of the restore");
                Assert.Equal(Resources.RestoreComplete, screen.BackupCompleteMessage);
                Assert.True(screen.IsBackupSuccessful);
                Assert.Equal(Payload(3000, 3), File.ReadAllBytes(Path.Combine(root, "gpx", "waypoints.gpx")));
                // At least one shown progress must be a restore that reached its full size with a
                // size above zero.
                Assert.Contains(shown, x => x.Type == DeviceOpType.Restore && x.TotalInstalled == x.TotalInstallSize && x.TotalInstalled > 0);
            }
            finally
            {
                // Deactivated on the UI thread it was activated on.
                UiThread.Invoke(() => screen.Deactivate());
                Settings.Default.BackupPath = oldPath;
                opRepo.Dispose();
                repo.Dispose();
                Detach(firstRoot, firstId);
                Detach(root, unitId);
            }
        }

        /// <summary>
        /// An extras item (a vehicle) that the web services offer, queued for the device: the
        /// service downloads it, the operation copies it into the device's vehicle folder and ends
        /// as succeeded.
        /// </summary>
        [Fact]
        public void GarageItemIsCopiedOntoTheDeviceAndSucceeds()
        {
            const long unitId = 3900000074;
            string root = Attach(unitId, new Dictionary<string, byte[]>());
            // The device gets a vehicle folder before it is accepted; the item is expected to land
            // there.
            Directory.CreateDirectory(Path.Combine(root, "vehicle"));
            var dto = AcceptNewDevice(unitId);
            // The item's file lives under files/garage in the web services data, which is the path
            // "garage/car.srf" in garage.json resolves to.
            string files = Path.Combine(m_service.WebServices.Data, "files", "garage");
            Directory.CreateDirectory(files);
            File.WriteAllBytes(Path.Combine(files, "car.srf"), Payload(5000, 11));
            File.WriteAllText(Path.Combine(m_service.WebServices.Data, "garage.json"), @"[{ ""id"": 7, ""contentType"": ""Vehicle"", ""displayName"": ""Car"", ""file"": ""garage/car.srf"" }]");
            // Retrieval is started without waiting for it, so the content list is polled until it
            // is filled.
            m_client.BeginRetrievingGarageContentFromServer();
            ServiceFixture.WaitFor(() => m_client.GetGarageContent().Any(), Timeout, "the garage content");
            OperationQueueRepository opRepo;
            var repo = Connect(dto, out opRepo);
            try
            {
                var queue = opRepo.GetOperationQueue(unitId);
                var completed = new BlockingCollection<IDeviceOpProgress>();
                queue.OperationComplete += (s, e) => completed.Add(e.Progress);
                // Single expects the one item written to garage.json; CurrentDevice is the only
                // device Connect added.
                UiThread.Invoke(() => queue.QueueGarageUpdate(repo.CurrentDevice, m_client.GetGarageContent().Single(), new QueueProgressRepository()));
                AssertSucceeded(completed, DeviceOpType.GarageUpdate);
                // The file keeps its name in the device's vehicle folder and must match byte for
                // byte.
                Assert.Equal(Payload(5000, 11), File.ReadAllBytes(Path.Combine(root, "vehicle", "car.srf")));
            }
            finally
            {
                opRepo.Dispose();
                repo.Dispose();
                Detach(root, unitId);
            }
        }

        /// <summary>
        /// A map update whose download the web services fail (the manifest of its content names a
        /// file the download host lacks, and the server answers 500): the service reports the
        /// update failed, and the client's operation ends failed with the download error's code.
        /// </summary>
        [Fact]
        public void MapUpdateFailedByTheServerEndsWithItsErrorCode()
        {
            const long unitId = 3900000076;
            WebServicesTests.AddUnit(m_service, unitId, "maps/europe/europe.map", "maps/europe/withdrawn.map");
            string root = Attach(unitId, new Dictionary<string, byte[]>());
            var dto = AcceptNewDevice(unitId);
            // The service must offer exactly one map update for this unit.
            var map = WebServicesTests.RetrieveUpdates(unitId).OfType<CoreMapUpdateDto>().Single();
            OperationQueueRepository opRepo;
            var repo = Connect(dto, out opRepo);
            try
            {
                var queue = opRepo.GetOperationQueue(unitId);
                // The recommended content's part number is the one selected for install.
                UiThread.Invoke(() => queue.QueueMapUpdate(repo.CurrentDevice, map, map.RecommendedContent.PartNumber));
                // Looked up by the update's key right after queueing, on the UI thread, then
                // polled from the test thread.
                var progress = UiThread.Invoke(() => queue.GetDeviceOpProgresses().Single(x => x.Key == map.Key));
                ServiceFixture.WaitFor(() => progress.IsComplete, Timeout, "the map update to end");
                // Phase and error code are compared as one array, so a failure message shows both
                // values.
                Assert.Equal(new object[] { OperationPhase.Failed, DeviceOpErrorCode.DownloadError }, new object[] { progress.Phase, progress.ErrorCode });
            }
            finally
            {
                opRepo.Dispose();
                repo.Dispose();
                Detach(root, unitId);
            }
        }

        /// <summary>
        /// Computer installs run through an elevated helper, which here cannot be launched (no
        /// installed helper is registered): every install queued for it ends failed.
        /// </summary>
        [Fact]
        public void ComputerInstallsQueuedWhenTheHelperCannotStartEndFailed()
        {
            var installer = new ElevatedInstallerProxy(m_client);
            var ended = new ConcurrentDictionary<string, bool>();
            // Success is recorded per key and null keys are skipped; a repeated key overwrites its
            // entry, so a count of 2 means both names ended.
            installer.InstallationEnded += (key, success, error, messages) => { if (key != null) ended[key] = success; };
            installer.QueueInstallation("first");
            installer.QueueInstallation("second");
            ServiceFixture.WaitFor(() => ended.Count == 2, Timeout, "both installs to end");
            // No install may have ended with success.
            Assert.DoesNotContain(true, ended.Values);
        }

        /// <summary>
        /// Asset collection, as the queue runs it for a device that comes in and declares error
        /// shutdown reports: with the upload settings out of reach it ends canceled and the report
        /// stays; with them, the report goes to the report server with the file's creation time as
        /// its timestamp, and is deleted from the device.
        /// </summary>
        [Fact]
        public void ErrorShutdownReportIsSentWithItsCreationTimeAndDeleted()
        {
            const long unitId = 3900000077;
            WebServicesTests.AddUnit(m_service, unitId, "{", "{");
            // The description MakeDevice writes gets an extra output-from-unit data type inserted
            // before its first <UpdateFile>; its files live in the Reports folder, with base name
            // err and extension bin, which matches err1.bin below.
            string xml = File.ReadAllText(Path.Combine(DeviceTests.MakeDevice(TestEnvironment.NewFolder("xml"), unitId), "Dorleren", "DorlerenDevice.xml")).Replace("<UpdateFile>",
                "<DataType><Name>ErrorShutdownReports</Name><File><Location><Path>Dorleren/Reports</Path><BaseName>err</BaseName><FileExtension>bin</FileExtension></Location><TransferDirection>OutputFromUnit</TransferDirection></File></DataType><UpdateFile>");
            // Includes zero and non-text bytes; the uploaded data is compared with this array at
            // the end.
            var report = new byte[] { 0, 1, 0xFF, 0xFE, 65 };
            string root = Attach(unitId, new Dictionary<string, byte[]> { { "Dorleren/DorlerenDevice.xml", Encoding.UTF8.GetBytes(xml) }, { "Dorleren/Reports/err1.bin", report } });
            string file = Path.Combine(root, "Dorleren", "Reports", "err1.bin");
            // Whole seconds from the Unix epoch to the file's creation time in UTC; for example
            // 90.7 seconds becomes 90, which is then compared as "90".
            long created = (long)(File.GetCreationTimeUtc(file) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // The device is not put in a repository; the operation runs on it directly.
            var device = new ClientDevice(AcceptNewDevice(unitId));
            var antManager = new AntManager();
            var deviceIO = new DeviceIO(new DotNetAgentFactory(antManager, false), antManager);
            // Handles requests to the report address inside this process.
            ReportServer.Register();
            try
            {
                // The offline pass comes first: if it ran second, the online pass would already
                // have deleted the report.
                foreach (bool online in new[] { false, true })
                {
                    // Null clears the variable, which puts the upload settings out of reach;
                    // online, it is given the web services' value.
                    Environment.SetEnvironmentVariable("DORLEREN_OMT_BASE_URL", online ? m_service.WebServices.Environment["DORLEREN_OMT_BASE_URL"] : null);
                    // A new operation on every pass, created on the UI thread.
                    var op = UiThread.Invoke(() => new AssetCollectionOperation(device, deviceIO));
                    var completed = new BlockingCollection<IDeviceOpProgress>();
                    op.OperationComplete += (s, e) => completed.Add(e.Progress);
                    // Letting the operation reach the device is what runs it; completion arrives
                    // later through the event.
                    UiThread.Invoke(op.AllowDeviceAccess);
                    IDeviceOpProgress progress;
                    Assert.True(completed.TryTake(out progress, Timeout), "The asset collection did not complete.");
                    Assert.Equal(online ? OperationPhase.Succeeded : OperationPhase.Canceled, progress.Phase);
                    // The report must remain after the canceled pass and be gone after the
                    // successful one.
                    Assert.Equal(!online, File.Exists(file));
                }
                TransactionRequest sent;
                // The online pass's upload is taken from the requests the report handler recorded.
                Assert.True(ReportServer.Received.TryTake(out sent, Timeout), "No report was sent.");
                var asset = sent.service_request.Single().device_asset_request.save_asset_request;
                Assert.Equal(report, asset.asset_data);
                // The timestamp is sent as the creation time's epoch seconds in decimal text.
                Assert.Equal(created.ToString(), asset.timestamp);
            }
            finally
            {
                // The variable is process-wide, so it is cleared even when an assertion fails.
                Environment.SetEnvironmentVariable("DORLEREN_OMT_BASE_URL", null);
                Detach(root, unitId);
            }
        }

        /// <summary>
        /// The client's repositories, started empty as on a first run, so that only the devices
        /// added get a queue; the device comes in as an accepted new device does.
        /// </summary>
        private DeviceRepository Connect(CoreDeviceDto dto, out OperationQueueRepository opRepo)
        {
            DeviceRepository repo = null;
            OperationQueueRepository queues = null;
            // Each call makes its own AntManager and DeviceIO for the queue repository.
            var antManager = new AntManager();
            var deviceIO = new DeviceIO(new DotNetAgentFactory(antManager, false), antManager);
            UiThread.Invoke(() =>
            {
                repo = new DeviceRepository(Enumerable.Empty<IClientDevice>(), m_client, false);
                // The queue repository exists over repo before AddDevice, so the added device
                // reaches it.
                queues = new OperationQueueRepository(repo, m_client, deviceIO);
                repo.AddDevice(new ClientDevice(dto));
            });
            opRepo = queues;
            return repo;
        }

        /// <summary>
        /// Puts a device folder holding the files into a free device root, whole at once.
        /// </summary>
        private string Attach(long unitId, IDictionary<string, byte[]> files)
        {
            // The device is built in a fresh staging folder, so its files are complete before the
            // service can see it.
            string staging = Path.Combine(TestEnvironment.NewFolder("device"), unitId.ToString());
            DeviceTests.MakeDevice(staging, unitId);
            foreach (var file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(staging, file.Key)));
                File.WriteAllBytes(Path.Combine(staging, file.Key), file.Value);
            }
            // A root that does not exist is free, because Detach moves folders out; First throws
            // if every root is taken.
            string root = m_service.DeviceRoots.First(x => !Directory.Exists(x));
            // Directory.Move needs the destination's parent to exist and the destination itself to
            // be absent.
            Directory.CreateDirectory(Path.GetDirectoryName(root));
            Directory.Move(staging, root);
            return root;
        }

        /// <summary>
        /// Takes the device folder out of its root, as unplugging does, freeing the root once the
        /// service has seen it go (a root emptied and filled between two of its looks is no change).
        /// </summary>
        private void Detach(string root, long unitId)
        {
            // If the folder is already gone, only the wait runs.
            if (Directory.Exists(root))
                Directory.Move(root, Path.Combine(TestEnvironment.NewFolder("unplugged"), "device"));
            // Polls the service until no connected device with this unit id remains.
            ServiceFixture.WaitFor(() => !m_client.GetAllDevices().Any(x => x.UnitId == unitId && new ClientDevice(x).IsConnected), Timeout, "the service to see " + unitId + " unplugged");
        }

        private CoreDeviceDto AcceptNewDevice(long unitId)
        {
            // The unit must appear in the service's new-device list before it can be accepted.
            ServiceFixture.WaitFor(() => m_client.GetNewDevices().Any(x => x.UnitId == unitId), Timeout, "the new device " + unitId);
            var accept = m_client.AcceptDeviceAsync(unitId);
            // The accept task is bounded by Timeout, and its result must be non-null; the device
            // DTO it returns is what Connect uses.
            Assert.True(accept.Wait(Timeout), "AcceptDevice did not finish.");
            Assert.NotNull(accept.Result);
            return accept.Result;
        }

        private static void AssertSucceeded(BlockingCollection<IDeviceOpProgress> completed, DeviceOpType type)
        {
            IDeviceOpProgress progress;
            // Consumes exactly one completion, which must be the expected type, succeeded and with
            // no error code.
            Assert.True(completed.TryTake(out progress, Timeout), "No " + type + " completed.");
            Assert.Equal(type, progress.Type);
            Assert.Equal(OperationPhase.Succeeded, progress.Phase);
            Assert.Equal(DeviceOpErrorCode.None, progress.ErrorCode);
        }

        private static byte[] Payload(int length, int seed)
        {
            // Byte i is 'a' + (i * seed) % 26. With seed 3, i = 1 gives 'd' and i = 9 gives 27 %
            // 26 = 1, so 'b'. The output is deterministic, so two calls with the same arguments
            // compare equal.
            return Enumerable.Range(0, length).Select(i => (byte)('a' + (i * seed) % 26)).ToArray();
        }
    }
}
