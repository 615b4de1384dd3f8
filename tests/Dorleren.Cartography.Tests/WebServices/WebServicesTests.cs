/*
 * Exercises the process-wide CoreService against the server started by ServiceFixture. That
 * server's data folder holds both the unit records read for expected values and the uploads,
 * events and request log the server writes. Most jobs run asynchronously, so each test subscribes
 * to a CoreService event and feeds results into a BlockingCollection, or polls with
 * ServiceFixture.WaitFor, and gives up after Timeout. A device must be accepted before its updates
 * are fetched and signed in before a sync uploads, so tests call AcceptDevice, RetrieveUpdates and
 * SignIn first. Handlers go on the shared client and are removed in finally blocks so they do not
 * fire during later tests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Sync.ConnectIq;
using Dorleren.Cartography.Tests.Service;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dorleren.Cartography.Tests.WebServices
{
    /// <summary>
    /// The service's update, log, sync and app-store jobs against the stand-in web services
    /// (ServiceFixture starts both, the server knowing the fixture's first device), through the
    /// client class CoreLibrary.CoreService.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class WebServicesTests
    {
        /// <summary>
        /// Bounds every wait and TryTake, so a job that never finishes fails its test instead of
        /// hanging the run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        private readonly ServiceFixture m_service;

        public WebServicesTests(ServiceFixture service)
        {
            m_service = service;
            // The client is shared across tests, so a name already set is kept.
            if (Client.ClientName == null)
                Client.ClientName = "Web Services Tests";
        }

        private static CoreService Client => CoreService.Instance;
        private static long UnitId => ServiceFixture.FirstUnitId;
        /// <summary>
        /// First of the fixture's device folders; the sync tests write into it and read from it.
        /// </summary>
        private string Device => m_service.DeviceRoots[0];

        [Fact]
        public void UpdateDiscoveryListsTheUpdatesTheServerHoldsForTheUnit()
        {
            // Expected values come from the server's own record for the unit, so the test follows
            // that file; each Single fails unless the record holds exactly one software and one
            // map update.
            var unit = JObject.Parse(File.ReadAllText(Path.Combine(m_service.WebServices.Data, "units", UnitId + ".json")));
            var held = (JObject)unit["softwareUpdates"].Single();
            var heldMap = (JObject)unit["mapUpdates"].Single();

            var updates = RetrieveUpdates();

            var software = updates.OfType<CoreSoftwareUpdateDto>().Single();
            Assert.Equal(new object[] { UnitId, (string)held["partNumber"], (string)held["version"], (string)held["displayName"] },
                new object[] { software.UnitId, software.PartNumber, software.Version, software.DisplayName });
            var map = updates.OfType<CoreMapUpdateDto>().Single();
            Assert.Equal(new object[] { UnitId, (string)heldMap["productGroup"], (int)heldMap["majorVersion"], (int)heldMap["minorVersion"], (string)heldMap["displayName"] },
                new object[] { map.UnitId, map.GroupCode, map.Version.MajorPart, map.Version.MinorPart, map.DisplayName });
            // Content part numbers must match the record's, in the same order.
            Assert.Equal(heldMap["contents"].Select(x => (string)x["partNumber"]), map.AvailableContent.Select(x => x.PartNumber));
        }

        [Fact]
        public void PurchaseNowMapIsOfferedForSaleButNotActivatedOrDownloaded()
        {
            const long unitId = 3900000071;
            // The quotes make the replacement hit the JSON string value "Lifetime" and not text
            // that merely contains the word.
            AddUnit(m_service, unitId, "\"Lifetime\"", "\"PurchaseNow\"");
            m_service.AddDevice(unitId);

            var map = RetrieveUpdates(unitId).OfType<CoreMapUpdateDto>().Single();

            // A purchasable map lists no content, the server refuses its activation with
            // NotPurchasedException, and StartUpdate throws a CoreException.
            Assert.Equal(CoreMapUpdateType.Purchasable, map.MapUpdateType);
            Assert.Empty(map.AvailableContent);
            var refused = Assert.Throws<CoreWebException>(() => Client.ActivateMapUpdate(map.Key, "010-D0001-00"));
            Assert.Equal("NotPurchasedException", refused.ServerExceptionType);
            Assert.Throws<CoreException>(() => Client.StartUpdate(map.Key, new CoreMapUpdateOptionsDto { InstallLocations = CoreInstallLocations.Unit, SelectedContentPartNumber = "010-D0001-00" }));
        }

        [Fact]
        public void SoftwareUpdateIsDownloadedCheckedAndInstalledIntoTheDeviceFolder()
        {
            var software = RetrieveUpdates().OfType<CoreSoftwareUpdateDto>().Single();
            SignIn();
            var stages = new BlockingCollection<CoreUpdateStage>();
            // The shared client reports every update's status, so only this update's stages are
            // collected.
            CoreUpdateStatusChangedEventHandler onStatus = (update, status) => { if (update.Key == software.Key) stages.Add(status.Stage); };
            Client.UpdateStatusChanged += onStatus;
            try
            {
                // A sync with firmware runs the update's stages (download, checksum) and then
                // writes the file into the device folder.
                Assert.True(Client.StartSync(UnitId, true, true), "StartSync refused.");
                string installed = Path.Combine(Device, "Dorleren", "GUPDATE.GCD");
                // Completion needs both the Complete stage and the device record showing software
                // version 430.
                ServiceFixture.WaitFor(() => stages.Contains(CoreUpdateStage.Complete) && Client.GetAllDevices().Single(x => x.UnitId == UnitId).SoftwareVersion == "430", Timeout, "the software install");

                Assert.Equal(File.ReadAllBytes(Path.Combine(m_service.WebServices.Data, "files", "fw", "GUPDATE.GCD")), File.ReadAllBytes(installed));
                // Distinct keeps first-seen order and folds repeated reports of one stage, so the
                // first two distinct stages must be Downloading then Complete.
                Assert.Equal(new[] { CoreUpdateStage.Downloading, CoreUpdateStage.Complete }, stages.Distinct().Take(2).ToArray());
            }
            finally
            {
                Client.UpdateStatusChanged -= onStatus;
            }
        }

        [Fact]
        public void LogsSentReachTheServer()
        {
            byte[] logs = Client.CollectLogs().LogData;
            // The reference is unique to this run, so the matching report can be picked out among
            // uploads from earlier runs.
            string reference = "ref-" + Guid.NewGuid().ToString("N");

            Assert.Equal(-1, Client.SendLogsToServer(logs, reference));

            string folder = Path.Combine(m_service.WebServices.Data, "uploads", "logs");
            string report = Directory.GetFiles(folder, "*.json").Single(x => File.ReadAllText(x).Contains(reference));
            // The server stores the log data as a zip beside its JSON report under the same name,
            // and that zip's bytes must equal what was sent.
            Assert.Equal(logs, File.ReadAllBytes(Path.ChangeExtension(report, ".zip")));
        }

        [Fact]
        public void SyncUploadsAFitFileFromTheDeviceFolderAndTheServerKeepsIt()
        {
            AcceptDevice();
            SignIn();
            // Seconds counted from the FIT epoch given here stamp the activity with the current
            // time.
            byte[] fit = FitFile((uint)UnitId, (uint)(DateTime.UtcNow - new DateTime(1989, 12, 31)).TotalSeconds);
            string activities = Directory.CreateDirectory(Path.Combine(Device, "Dorleren", "Activities")).FullName;
            // Five random hex characters give the file a name unlikely to clash with files from
            // earlier runs.
            File.WriteAllBytes(Path.Combine(activities, "ACT" + Guid.NewGuid().ToString("N").Substring(0, 5) + ".FIT"), fit);

            Assert.True(Client.StartSync(UnitId, true, false), "StartSync refused.");

            string uploads = Path.Combine(m_service.WebServices.Data, "uploads", UnitId.ToString());
            // The server keeps uploads per unit id; the wait ends only when one stored file
            // matches the written bytes exactly.
            ServiceFixture.WaitFor(() => Directory.Exists(uploads) && Directory.GetFiles(uploads, "*.fit").Any(x => File.ReadAllBytes(x).SequenceEqual(fit)), Timeout, "the upload");
        }

        /// <summary>
        /// A fitness unit (the server's device type 4): the service asks the server whether it is
        /// supported, and its sync uploads its activity.
        /// </summary>
        [Fact]
        public void FitnessDeviceIsAskedAboutAndItsSyncUploadsAFitFile()
        {
            const long unitId = 3900000061;
            // The clone swaps the record's "Automotive" value for "Fitness", which must surface as
            // the device's Fitness market segment.
            AddUnit(m_service, unitId, "\"Automotive\"", "\"Fitness\"");
            string activities = Directory.CreateDirectory(Path.Combine(m_service.AddDevice(unitId), "Dorleren", "Activities")).FullName;
            AcceptDevice(unitId);
            // IsSupportedByConnect stays null until the service has the server's answer, so the
            // test waits for it to gain a value before checking that it is true.
            ServiceFixture.WaitFor(() => Client.GetAllDevices().Single(x => x.UnitId == unitId).IsSupportedByConnect.HasValue, Timeout, "the support check");
            var device = Client.GetAllDevices().Single(x => x.UnitId == unitId);
            Assert.Equal(new object[] { CoreMarketSegment.Fitness, true }, new object[] { device.MarketSegment, device.IsSupportedByConnect });
            SignIn(unitId);
            byte[] fit = FitFile((uint)unitId, (uint)(DateTime.UtcNow - new DateTime(1989, 12, 31)).TotalSeconds);
            File.WriteAllBytes(Path.Combine(activities, "ACT01.FIT"), fit);

            Assert.True(Client.StartSync(unitId, true, false), "StartSync refused.");

            string uploads = Path.Combine(m_service.WebServices.Data, "uploads", unitId.ToString());
            ServiceFixture.WaitFor(() => Directory.Exists(uploads) && Directory.GetFiles(uploads, "*.fit").Any(x => File.ReadAllBytes(x).SequenceEqual(fit)), Timeout, "the upload");
        }

        [Fact]
        public void AppInstalledThroughTheStoreIsListedAmongTheDownloadedApps()
        {
            AcceptDevice();
            SignIn();
            const string appId = "0a1b2c3d-0000-0000-0000-000000000001";
            // BeginInstallApps and BeginRetrievingDownloadedAppsFromServer return before
            // finishing, so their finished events feed these collections and each TryTake waits
            // for one result or for Timeout.
            var installed = new BlockingCollection<Tuple<List<InstallAppsResponse>, CoreException>>();
            var downloaded = new BlockingCollection<Tuple<List<AppItem>, CoreException>>();
            Action<InstallAppsRequest, List<InstallAppsResponse>, CoreException> onInstalled = (request, result, error) => installed.Add(Tuple.Create(result, error));
            Action<long, List<AppItem>, CoreException> onDownloaded = (unitId, result, error) => downloaded.Add(Tuple.Create(result, error));
            Client.InstallAppsFinished += onInstalled;
            Client.DownloadedAppsRetrievalFinished += onDownloaded;
            try
            {
                // The internal version 2 requested here is what the store listing must later
                // report as the app's latest.
                Client.BeginInstallApps(new InstallAppsRequest { unitId = UnitId.ToString(), apps = new[] { new AppItemRequest { appId = appId, internalVersionNumber = 2 } } });
                Tuple<List<InstallAppsResponse>, CoreException> install;
                Assert.True(installed.TryTake(out install, Timeout), "No InstallAppsFinished.");
                Assert.Null(install.Item2);
                // A null error and status 200 for this app mark the install as accepted.
                Assert.Equal(200, install.Item1.Single(x => x.AppId == appId).Status);

                Client.BeginRetrievingDownloadedAppsFromServer(UnitId, AppType.WatchApp);
                Tuple<List<AppItem>, CoreException> apps;
                Assert.True(downloaded.TryTake(out apps, Timeout), "No DownloadedAppsRetrievalFinished.");
                Assert.Null(apps.Item2);
                var app = apps.Item1.Single(x => x.AppId == appId);
                Assert.Equal(new object[] { "Run", AppType.WatchApp, 2u, "2.0" }, new object[] { app.Name, app.Type, app.LatestInternalVersionNumber, app.LatestVersionName });

                // The device folder lists no apps yet: the unit gets the app at its next sync.
                var device = Client.GetAllDevices().Single(x => x.UnitId == UnitId);
                // The unit's app limits must read 16 apps and 1048576 bytes, that is 1 MiB.
                Assert.Equal(new object[] { 16, 1048576L }, new object[] { device.MaxIqApps, device.MaxIqAppsBytes });
                Assert.Empty(Client.GetInstalledApps(new GetInstalledAppsRequest(device)).StoreApps);
            }
            finally
            {
                Client.InstallAppsFinished -= onInstalled;
                Client.DownloadedAppsRetrievalFinished -= onDownloaded;
            }
        }

        [Fact]
        public void ClientExitEventReachesTheServersAnalytics()
        {
            // The client queues the event under its shared data folder, which here is this test
            // run's own, so the queued folder is moved to the service's before it is notified.
            CoreEventReporter.ShouldNotifyService = false;
            string marker = "page-" + Guid.NewGuid().ToString("N");
            CoreEventReporter.LogAnalyticEvent(new CoreExitEvent { ExitReason = CoreExitReason.UserExit, PageHistory = { new CorePageView { PageName = marker } } });
            // The marker picks this event's folder out of any other queued events; Single fails if
            // none or several contain it.
            string queued = Directory.GetDirectories(CoreEventReporter.AnalyticEventReportPath, "Queued_*")
                .Single(x => File.ReadAllText(Path.Combine(x, CoreEventReporter.EventXmlFileName)).Contains(marker));
            string analytics = Directory.CreateDirectory(Path.Combine(m_service.ProgramData, "Events", "Analytics")).FullName;
            Directory.Move(queued, Path.Combine(analytics, Path.GetFileName(queued)));

            Client.NotifyEventOccurred();

            string events = Path.Combine(m_service.WebServices.Data, "events", "analytic.jsonl");
            // The server appends analytic events to one JSON Lines file, so the wait looks for the
            // marker anywhere in it.
            ServiceFixture.WaitFor(() => File.Exists(events) && File.ReadAllText(events).Contains(marker), Timeout, "the exit event");
        }

        [Fact]
        public void BandwidthIsMeasuredByDownloadingTheServersTestFile()
        {
            string log = Path.Combine(m_service.WebServices.Data, "server.log");
            // Counts request-log lines for the test file with a status beginning 20; the count is
            // taken before and after because the log also holds requests from earlier tests.
            Func<int> fetches = () => File.ReadAllLines(log).Count(x => x.Contains("/dlm/temp.tmp -> 20"));
            int before = fetches();
            var measured = new BlockingCollection<double>();
            // The handler is the collection's Add, so each measured value is queued for TryTake.
            CoreBandwidthCalculatedEventHandler onMeasured = measured.Add;
            Client.BandwidthCalculated += onMeasured;
            try
            {
                Client.BeginCalculatingBandwidth();
                double bandwidth;
                Assert.True(measured.TryTake(out bandwidth, Timeout), "No BandwidthCalculated.");
                Assert.True(bandwidth > 0, "Bandwidth " + bandwidth);
                Assert.True(fetches() > before, "The test file was not fetched.");
            }
            finally
            {
                Client.BandwidthCalculated -= onMeasured;
            }
        }

        /// <summary>Has the server know a unit as it knows the first device, with one text of its data replaced.</summary>
        internal static void AddUnit(ServiceFixture service, long unitId, string text, string replacement)
        {
            // Copies the first unit's record, replacing every occurrence of its id and then every
            // occurrence of text, so text must match only the value meant to change. Example:
            // AddUnit(service, 3900000071, "\"Lifetime\"", "\"PurchaseNow\"") writes
            // units/3900000071.json with that one value swapped.
            string units = Path.Combine(service.WebServices.Data, "units");
            File.WriteAllText(Path.Combine(units, unitId + ".json"), File.ReadAllText(Path.Combine(units, UnitId + ".json"))
                .Replace(UnitId.ToString(), unitId.ToString()).Replace(text, replacement));
        }

        /// <summary>The accepted device's updates, fetched from the server.</summary>
        internal static List<CoreDeviceUpdateDto> RetrieveUpdates(long unitId = ServiceFixture.FirstUnitId)
        {
            // The device is accepted first; the handler ignores other units' events, and a null
            // error list counts as none. The updates are read from the client only after the
            // finished event, so they reflect this fetch.
            AcceptDevice(unitId);
            var finished = new BlockingCollection<List<CoreException>>();
            CoreDeviceUpdateRetrievalFinishedEventHandler onFinished = (id, errors) => { if (id == unitId) finished.Add(errors); };
            Client.DeviceUpdateRetrievalFinished += onFinished;
            try
            {
                Client.BeginRetrievingDeviceUpdatesFromServer(unitId);
                List<CoreException> errors;
                Assert.True(finished.TryTake(out errors, Timeout), "No DeviceUpdateRetrievalFinished.");
                Assert.Empty(errors ?? new List<CoreException>());
            }
            finally
            {
                Client.DeviceUpdateRetrievalFinished -= onFinished;
            }
            return Client.GetDeviceUpdates(unitId);
        }

        internal static void AcceptDevice(long unitId = ServiceFixture.FirstUnitId)
        {
            // A device may show up in either the new or the known list; only a new one is
            // accepted, so calling this twice is harmless.
            ServiceFixture.WaitFor(() => Client.GetNewDevices().Concat(Client.GetAllDevices()).Any(x => x.UnitId == unitId), Timeout, "the device to be found");
            if (Client.GetNewDevices().Any(x => x.UnitId == unitId))
                Assert.True(Client.AcceptDeviceAsync(unitId).Wait(Timeout), "AcceptDevice did not finish.");
        }

        /// <summary>
        /// Signs in at the server as the client's sign-in page does, then hands the ticket to the
        /// service, which gets the account's token and keeps it for the device.
        /// </summary>
        private void SignIn(long unitId = ServiceFixture.FirstUnitId)
        {
            JObject signedIn;
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.Accept] = "application/json";
                // The reply's service and ticket fields are passed to GetOAuthToken; the username
                // and password are fixed test values.
                signedIn = JObject.Parse(Encoding.UTF8.GetString(web.UploadValues(m_service.WebServices.HttpBase + "/sso/signin", new NameValueCollection { { "username", "tester" }, { "password", "any" } })));
            }
            var oauth = Client.GetOAuthToken((string)signedIn["service"], (string)signedIn["ticket"]);
            Client.SetOAuthData(unitId, oauth);
        }

        /// <summary>A FIT activity file holding one file_id message (type, maker, product, serial, time created).</summary>
        internal static byte[] FitFile(uint serial, uint timeCreated)
        {
            // Definition then data message for the file_id record, with the serial and creation
            // time appended by BitConverter in the machine's byte order.
            var records = new List<byte> { 0x40, 0, 0, 0, 0, 5, 0, 1, 0x00, 1, 2, 0x84, 2, 2, 0x84, 3, 4, 0x8C, 4, 4, 0x86, 0x00, 4, 1, 0, 1, 0 };
            records.AddRange(BitConverter.GetBytes(serial));
            records.AddRange(BitConverter.GetBytes(timeCreated));
            // The header ends with the record length as a four-byte int and the .FIT tag; the
            // records and then the CRC follow it.
            var file = new List<byte> { 12, 0x10, 0x2D, 0x08 };
            file.AddRange(BitConverter.GetBytes(records.Count));
            file.AddRange(Encoding.ASCII.GetBytes(".FIT"));
            file.AddRange(records);
            // CRC-16 over header and records, taken one bit at a time with the reflected
            // polynomial 0xA001. Starting from 0, the first byte 12 gives 6, then 3, then 1 xor
            // 0xA001 = 0xA000, and after five more halvings 0x0500.
            ushort crc = 0;
            foreach (byte b in file)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            // The two CRC bytes close the file, in the same byte order as the other fields.
            file.AddRange(BitConverter.GetBytes(crc));
            return file.ToArray();
        }
    }
}
