/*
 * Builds fake mass-storage devices as folders holding a device XML and checks detection, device
 * reading and file transfer on them. The detection roots come from an environment variable that
 * must be set before the device manager is created. That variable, the shared DeviceIO and the
 * manager are made once, lazily, and reused by both tests. MakeDevice is also used by other test
 * classes to make devices for the running service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.Detection.DotNet;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Xunit;

namespace Dorleren.Cartography.Tests.Device
{
    /// <summary>
    /// A mass-storage device is a folder holding Dorleren/DorlerenDevice.xml; the folders that
    /// detection looks at are named by DORLEREN_DEVICE_ROOTS. The program wires the parts as here.
    /// </summary>
    public class DeviceTests
    {
        // Backups are read from the data-type folders with lower-cased paths, so the gpx folder is lower case.
        private const string DeviceXml = @"<Device xmlns=""http://www.dorleren.com/xmlschemas/DorlerenDevice/v2"">
  <Model><PartNumber>006-B0001-00</PartNumber><SoftwareVersion>420</SoftwareVersion><Description>Test Navigator</Description></Model>
  <Id>{0}</Id>
  <MassStorageMode>
    <DataType><Name>FIT_TYPE_4</Name><File><Location><Path>Dorleren/Activities</Path><FileExtension>FIT</FileExtension></Location><TransferDirection>OutputFromUnit</TransferDirection></File></DataType>
    <DataType><Name>Map</Name><File><Location><Path>Map</Path><FileExtension>img</FileExtension></Location><TransferDirection>InputToUnit</TransferDirection></File></DataType>
    <DataType><Name>IQWatchApps</Name><File><Location><Path>Dorleren/Apps</Path><FileExtension>PRG</FileExtension></Location><TransferDirection>InputToUnit</TransferDirection></File></DataType>
    <DataType><Name>PreProgrammedMaps</Name><File><Location><Path>Map</Path><BaseName>gmapprom</BaseName><FileExtension>img</FileExtension></Location><TransferDirection>InputToUnit</TransferDirection></File></DataType>
    <DataType><Name>GPSData</Name><File><Location><Path>gpx</Path><FileExtension>GPX</FileExtension></Location><TransferDirection>InputOutput</TransferDirection></File></DataType>
    <DataType><Name>Vehicle</Name><File><Location><Path>vehicle</Path><FileExtension>srf</FileExtension></Location><TransferDirection>InputToUnit</TransferDirection></File></DataType>
    <UpdateFile><PartNumber>006-B0001-00</PartNumber><Version><Major>4</Major><Minor>20</Minor></Version></UpdateFile>
  </MassStorageMode>
  <Extensions><IQAppExt xmlns=""http://www.dorleren.com/xmlschemas/IqExt/v1""><MaxApps>16</MaxApps><AppSpace>1048576</AppSpace></IQAppExt></Extensions></Device>";

        /// <summary>
        /// Creates the folder Dorleren/Apps, the path of the IQWatchApps data type, and writes the
        /// device XML with the unit id placed into its Id element. string.Format treats braces as
        /// placeholders, so any literal brace added to DeviceXml must be doubled.
        /// </summary>
        internal static string MakeDevice(string root, long unitId)
        {
            Directory.CreateDirectory(Path.Combine(root, "Dorleren", "Apps"));
            File.WriteAllText(Path.Combine(root, "Dorleren", "DorlerenDevice.xml"), string.Format(DeviceXml, unitId));
            return root;
        }

        private static readonly string s_baseDir = TestEnvironment.NewFolder("devices");
        /// <summary>
        /// Made at type initialization, so the first device exists before any detection runs.
        /// </summary>
        private static readonly string s_first = MakeDevice(Path.Combine(s_baseDir, "first"), 3900000001);
        /// <summary>
        /// Only a path: the later device is created by the first test to see it arrive.
        /// </summary>
        private static readonly string s_later = Path.Combine(s_baseDir, "later");
        /// <summary>
        /// Lazy makes the environment variable, the AntManager, the DeviceIO and the manager exist
        /// once for both tests. The variable is set inside, just before the manager is made.
        /// </summary>
        private static readonly Lazy<Tuple<DeviceIO, DotNetDeviceManager>> s_parts = new Lazy<Tuple<DeviceIO, DotNetDeviceManager>>(() =>
        {
            // Both roots are joined with the platform path separator; s_later does not exist yet.
            Environment.SetEnvironmentVariable("DORLEREN_DEVICE_ROOTS", s_first + Path.PathSeparator + s_later);
            var antManager = new AntManager();
            var deviceIO = new DeviceIO(new DotNetAgentFactory(antManager, false), antManager);
            return Tuple.Create(deviceIO, new DotNetDeviceManager(new DotNetDeviceReaderFactory(deviceIO, antManager), antManager));
        });

        [Fact]
        public void DeviceFolderIsDetectedAndReadAndOneMadeLaterArrives()
        {
            var manager = s_parts.Value.Item2;
            var arrived = new ManualResetEventSlim();
            // Subscribed before the later device is made, so its insertion cannot be missed.
            manager.DevicesChangedEvent += (s, e) => { if (e.Inserted.Any(x => x.UnitID == 3900000002)) arrived.Set(); };

            var info = manager.FindAttachedDevicesAsync().Result.Single(x => x.UnitID == 3900000001);
            Assert.Equal("Test Navigator", info.Model);
            Assert.Equal(DeviceMountPoint.StorageType.MassStorage, info.MountPoint.DeviceStorageType);
            var device = manager.LoadDeviceAsync(info.MountPoint).Result;
            Assert.Equal(3900000001, device.UnitID);
            Assert.Equal("006-B0001-00", device.FirmwarePartNumber);
            Assert.Equal("420", device.FirmwareVersion);
            Assert.True(device.DataTypes.Contains("FIT_TYPE_4"));
            Assert.True(device.DataTypes.Contains("Map"));

            // Creating the device XML in the second root should raise DevicesChangedEvent with
            // unit 3900000002 among the inserted devices.
            MakeDevice(s_later, 3900000002);
            Assert.True(arrived.Wait(TimeSpan.FromSeconds(15)));
        }

        [Fact]
        public void FileIsTransferredWithProgressAndReadBack()
        {
            var deviceIO = s_parts.Value.Item1;
            var mp = s_parts.Value.Item2.FindAttachedDevicesAsync().Result.Single(x => x.UnitID == 3900000001).MountPoint;
            var source = Path.Combine(s_baseDir, "source.bin");
            // 3 MiB plus 17 bytes, so the size is not a multiple of a round block; byte i is i * 7
            // truncated to a byte.
            var payload = Enumerable.Range(0, 3 * 1024 * 1024 + 17).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(source, payload);
            // The target folder of the map file is created first; the notes folder is not.
            Directory.CreateDirectory(Path.Combine(s_first, "Map"));
            var progress = new List<Tuple<long, long>>();

            // Two objects in one call, a file and an in-memory string; progress reports carry
            // bytes sent and the total for the whole call.
            deviceIO.TransferFilesToDevice(mp, new List<TransferObject>
            {
                TransferObject.CreateFileTransferObject(source, "Map/gmapsupp.img", TransferObject.StorageLocation.Internal),
                TransferObject.CreateDataTransferObject("hello device", "Dorleren/Notes/hello.txt", TransferObject.StorageLocation.Internal),
            }, (sent, total) => progress.Add(Tuple.Create(sent, total)));

            using (var stream = deviceIO.ReadFileInternal(mp, "Map/gmapsupp.img"))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                Assert.Equal(payload, copy.ToArray());
            }
            using (var reader = new StreamReader(deviceIO.ReadFileInternal(mp, "Dorleren/Notes/hello.txt")))
            {
                Assert.Equal("hello device", reader.ReadToEnd());
            }
            // At least three reports are expected for this payload. Every report's total is
            // payload.Length + 12, the 12 bytes being "hello device", and the last report reaches
            // that total.
            Assert.True(progress.Count >= 3);
            Assert.All(progress, x => Assert.Equal(payload.Length + 12, x.Item2));
            Assert.Equal(payload.Length + 12, progress.Last().Item1);
        }
    }
}
