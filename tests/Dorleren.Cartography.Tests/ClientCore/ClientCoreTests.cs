using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.Tests.Client;
using Dorleren.Cartography.Tests.Device;
using Dorleren.Cartography.Tests.Service;
using Xunit;

namespace Dorleren.Cartography.Tests.ClientCore
{
    /// <summary>
    /// 008's repositories and operation queue on the client's UI thread, against the real service
    /// started by ServiceFixture, wired as the client program wires them.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class ClientCoreTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly ServiceFixture m_service;
        private readonly CoreService m_client = CoreService.Instance;

        public ClientCoreTests(ServiceFixture service)
        {
            m_service = service;
            m_client.ClientName = "Client Core Tests";
        }

        [Fact]
        public void DeviceRepositoryListsAnAcceptedDeviceFolderAndFollowsItsDetach()
        {
            const long unitId = 3900000071;
            string root = Attach(unitId, new Dictionary<string, byte[]>());
            AcceptNewDevice(unitId);

            DeviceRepository repo = null;
            UiThread.Invoke(() => repo = new DeviceRepository(m_client.GetAllDevices(false).Select(d => new ClientDevice(d)).Cast<IClientDevice>(), m_client, false));
            try
            {
                var device = repo.AllDevices.Single(x => x.UnitID == unitId);
                Assert.True(device.IsConnected);
                Assert.Equal("Test Navigator", device.Model);
                Assert.Equal(root, Path.GetFullPath(device.MountPoint.Value.ToString()).TrimEnd('/'));
                Assert.True(device.DataTypes.Contains("GPSData"));

                var detached = new ManualResetEventSlim();
                repo.DeviceDetached += (s, e) => { if (e.Device.UnitID == unitId) detached.Set(); };
                Detach(root);
                Assert.True(detached.Wait(Timeout), "The repository did not follow the detach.");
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
            var files = new Dictionary<string, byte[]>
            {
                { "gpx/waypoints.gpx", Payload(150000, 3) },
                { "gpx/tracks.gpx", Payload(70000, 5) },
                { "gpx/notes.txt", Payload(100, 7) },   // not a backed-up type
            };
            string root = Attach(unitId, files);
            string backupRoot = TestEnvironment.NewFolder("backups");
            var dto = AcceptNewDevice(unitId);

            // Started empty, as on a first run, so that only this device gets a queue; the device
            // comes in as an accepted new device does.
            DeviceRepository repo = null;
            OperationQueueRepository opRepo = null;
            var antManager = new AntManager();
            var deviceIO = new DeviceIO(new DotNetAgentFactory(antManager, false), antManager);
            UiThread.Invoke(() =>
            {
                repo = new DeviceRepository(Enumerable.Empty<IClientDevice>(), m_client, false);
                opRepo = new OperationQueueRepository(repo, m_client, deviceIO);
                repo.AddDevice(new ClientDevice(dto));
            });
            try
            {
                var queue = opRepo.GetOperationQueue(unitId);
                Assert.NotNull(queue);
                var completed = new BlockingCollection<IDeviceOpProgress>();
                var seen = new ConcurrentDictionary<DeviceOpType, ConcurrentBag<Tuple<long, long>>>();
                var watched = new HashSet<IDeviceOpProgress>();
                queue.OperationComplete += (s, e) => completed.Add(e.Progress);
                queue.QueueChanged += (s, e) =>
                {
                    foreach (var progress in queue.GetDeviceOpProgresses().Where(watched.Add))
                        progress.PropertyChanged += (p, a) =>
                        {
                            var op = (IDeviceOpProgress)p;
                            if (a.PropertyName == "TotalInstalled")
                                seen.GetOrAdd(op.Type, _ => new ConcurrentBag<Tuple<long, long>>()).Add(Tuple.Create(op.TotalInstalled, op.TotalInstallSize));
                        };
                };
                var device = repo.AllDevices.Single(x => x.UnitID == unitId);

                UiThread.Invoke(() => queue.QueueDeviceFileTransfer(device, DeviceFileTransferType.Backup, backupRoot, false));
                AssertSucceeded(completed, DeviceOpType.Backup);
                string dated = Directory.GetDirectories(Path.Combine(backupRoot, "Dorleren", "Backups", unitId.ToString())).Single();
                Assert.Equal(new[] { "gpx/tracks.gpx", "gpx/waypoints.gpx" },
                    Directory.GetFiles(dated, "*", SearchOption.AllDirectories).Select(x => x.Substring(dated.Length + 1)).OrderBy(x => x));
                Assert.Equal(files["gpx/waypoints.gpx"], File.ReadAllBytes(Path.Combine(dated, "gpx", "waypoints.gpx")));
                // One step per file.
                Assert.Contains(Tuple.Create(2L, 2L), seen[DeviceOpType.Backup]);

                File.Delete(Path.Combine(root, "gpx", "waypoints.gpx"));
                UiThread.Invoke(() => queue.QueueDeviceFileTransfer(device, DeviceFileTransferType.Restore, dated, false));
                AssertSucceeded(completed, DeviceOpType.Restore);
                Assert.Equal(files["gpx/waypoints.gpx"], File.ReadAllBytes(Path.Combine(root, "gpx", "waypoints.gpx")));
                Assert.Equal(files["gpx/tracks.gpx"], File.ReadAllBytes(Path.Combine(root, "gpx", "tracks.gpx")));
                // In whole kilobytes of the files sent.
                long kb = (150000 + 70000) / 1024;
                Assert.Contains(Tuple.Create(kb, kb), seen[DeviceOpType.Restore]);
            }
            finally
            {
                opRepo.Dispose();
                repo.Dispose();
                Detach(root);
            }
        }

        /// <summary>
        /// Puts a device folder holding the files into a free device root, whole at once.
        /// </summary>
        private string Attach(long unitId, IDictionary<string, byte[]> files)
        {
            string staging = Path.Combine(TestEnvironment.NewFolder("device"), unitId.ToString());
            DeviceTests.MakeDevice(staging, unitId);
            foreach (var file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(staging, file.Key)));
                File.WriteAllBytes(Path.Combine(staging, file.Key), file.Value);
            }
            string root = m_service.DeviceRoots.First(x => !Directory.Exists(x));
            Directory.CreateDirectory(Path.GetDirectoryName(root));
            Directory.Move(staging, root);
            return root;
        }

        /// <summary>
        /// Takes the device folder out of its root, as unplugging does, freeing the root.
        /// </summary>
        private static void Detach(string root)
        {
            if (Directory.Exists(root))
                Directory.Move(root, Path.Combine(TestEnvironment.NewFolder("unplugged"), "device"));
        }

        private CoreDeviceDto AcceptNewDevice(long unitId)
        {
            ServiceFixture.WaitFor(() => m_client.GetNewDevices().Any(x => x.UnitId == unitId), Timeout, "the new device " + unitId);
            var accept = m_client.AcceptDeviceAsync(unitId);
            Assert.True(accept.Wait(Timeout), "AcceptDevice did not finish.");
            Assert.NotNull(accept.Result);
            return accept.Result;
        }

        private static void AssertSucceeded(BlockingCollection<IDeviceOpProgress> completed, DeviceOpType type)
        {
            IDeviceOpProgress progress;
            Assert.True(completed.TryTake(out progress, Timeout), "No " + type + " completed.");
            Assert.Equal(type, progress.Type);
            Assert.Equal(OperationPhase.Succeeded, progress.Phase);
            Assert.Equal(DeviceOpErrorCode.None, progress.ErrorCode);
        }

        private static byte[] Payload(int length, int seed)
        {
            return Enumerable.Range(0, length).Select(i => (byte)('a' + (i * seed) % 26)).ToArray();
        }
    }
}
