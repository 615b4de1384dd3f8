/*
 * These tests call the CoreService client singleton against the shared fixture's service; the
 * restart class uses a service of its own. Waits are bounded at 15 seconds, through TryTake,
 * WaitFor or a task's wait handle. The download tests pause downloads so a started update stays in
 * Downloading, cancel it, and resume in finally so the pause does not outlast the test. The
 * restart test stops the service, edits its settings file while it is down, and starts it again.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.Messages;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.Tests.WebServices;
using Ionic.Zip;
using Xunit;

namespace Dorleren.Cartography.Tests.Service
{
    /// <summary>
    /// The client class CoreLibrary.CoreService against the real service started by ServiceFixture.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class CoreServiceTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
        private readonly ServiceFixture m_service;

        public CoreServiceTests(ServiceFixture service)
        {
            m_service = service;
        }

        [Fact]
        public void MessageBroadcastByOneClientReachesTheOtherButNotItself()
        {
            // The singleton is one client; the fixture makes a second, separate client, so the
            // broadcast crosses between two sessions.
            var first = CoreService.Instance;
            first.ClientName = "Service Tests";
            var second = ServiceFixture.NewClient("Service Tests Other");
            var toFirst = new BlockingCollection<string>();
            var toSecond = new BlockingCollection<string>();
            // Kept in a variable so this handler can be removed from the shared singleton in
            // finally.
            CoreMessageReceivedEventHandler onFirst = m => toFirst.Add(BalloonText(m));
            first.MessageReceived += onFirst;
            second.MessageReceived += m => toSecond.Add(BalloonText(m));
            try
            {
                // A fresh Guid makes the text unique, so a message from any other source cannot
                // match it.
                string fromSecond = "from second " + Guid.NewGuid();
                second.BroadcastMessage(new CoreTrayShowBalloonMessage(fromSecond));
                string received;
                Assert.True(toFirst.TryTake(out received, Timeout), "The first client got no message.");
                Assert.Equal(fromSecond, received);

                // Sent after the first message went out to every client, so an echo of it would
                // reach the second client before this one.
                string fromFirst = "from first " + Guid.NewGuid();
                first.BroadcastMessage(new CoreTrayShowBalloonMessage(fromFirst));
                Assert.True(toSecond.TryTake(out received, Timeout), "The second client got no message.");
                Assert.Equal(fromFirst, received);
            }
            finally
            {
                first.MessageReceived -= onFirst;
            }
        }

        [Fact]
        public void UnknownUnitIdComesBackAsCoreExceptionAndTheSessionGoesOn()
        {
            // GetDeviceUpdates declares CoreWebException as its first fault type, GetLastSyncTime only CoreException.
            foreach (Action call in new Action[] { () => CoreService.Instance.GetLastSyncTime(999), () => CoreService.Instance.GetDeviceUpdates(999) })
            {
                var task = Task.Run(call);
                Assert.True(Finishes(task), "The call hung.");
                // Task.Run captures the call's exception; InnerException unwraps the
                // AggregateException, and it is null if the call returned normally.
                var error = task.Exception?.InnerException;
                Assert.True(error is CoreException, "Not a CoreException: " + error);
                Assert.Contains("999", error.Message);
            }

            // A registration is begun and answered later: its failure comes as an event.
            var registration = new TaskCompletionSource<CoreException>();
            // Only unit 999 counts; TrySetResult ignores any later reports.
            CoreRegisterDeviceFinishedEventHandler onRegistered = (unitId, result, error) => { if (unitId == 999) registration.TrySetResult(error); };
            CoreService.Instance.RegisterDeviceFinished += onRegistered;
            try
            {
                // Returns before the answer, which arrives through RegisterDeviceFinished.
                CoreService.Instance.BeginRegisterDeviceWithConnect(999);
                Assert.True(Finishes(registration.Task), "The registration's failure was not reported.");
                // A non-null error means the registration was reported as failed.
                Assert.NotNull(registration.Task.Result);
            }
            finally
            {
                CoreService.Instance.RegisterDeviceFinished -= onRegistered;
            }

            // After all these failures the same session still answers ordinary calls.
            Assert.Equal(m_service.ProgramData, CoreService.Instance.GetDataDirectory());
            Assert.Equal(CoreApiStatus.Available, CoreService.Instance.ApiStatus);
        }

        [Fact]
        public void DownloadingUpdateCancelledStaysCancelled()
        {
            var client = CoreService.Instance;
            client.ClientName = "Service Tests";
            // The service must offer exactly one software update.
            string key = WebServicesTests.RetrieveUpdates().OfType<CoreSoftwareUpdateDto>().Single().Key;
            // While downloads are paused a started update waits in Downloading.
            ServiceFixture.Invoke(client, c => { c.PauseDownloads(); return true; }, "PauseDownloads");
            try
            {
                client.StartUpdate(key, new CoreUpdateOptionsDto());
                ServiceFixture.WaitFor(() => client.GetUpdateStatus(key).Stage == CoreUpdateStage.Downloading, Timeout, "the download");

                // Invoke returns CancelUpdate's result, which must be true.
                Assert.True(ServiceFixture.Invoke(client, c => c.CancelUpdate(key), "CancelUpdate"));
                // A retrieval after the cancel must not bring the update back out of Canceled.
                WebServicesTests.RetrieveUpdates();
                Assert.Equal(CoreUpdateStage.Canceled, client.GetUpdateStatus(key).Stage);
            }
            finally
            {
                ServiceFixture.Invoke(client, c => { c.ResumeDownloads(); return true; }, "ResumeDownloads");
            }
        }

        [Fact]
        public void CollectedLogsHoldTheServiceLog()
        {
            // A client log beside the service's, as the client writes it.
            string clientLogs = Directory.CreateDirectory(Path.Combine(m_service.ProgramData, "Logs", ApplicationComponent.ExpressClient.ToString())).FullName;
            File.WriteAllText(Path.Combine(clientLogs, "ExpressClientLog_[" + DateTime.Now.ToString("yyyy-MM-dd") + "].txt"), "client");

            var results = CoreService.Instance.CollectLogs();

            Assert.True(results.HasLogs);
            using (var zip = ZipFile.Read(new MemoryStream(results.LogData)))
                Assert.Contains("Logs/CoreService/" + Path.GetFileName(Directory.GetFiles(m_service.LogFolder).Max()), zip.EntryFileNames);
        }

        private static bool Finishes(Task task)
        {
            // The wait handle is set when the task ends in any state; WaitOne returns false if
            // that does not happen within Timeout.
            return ((IAsyncResult)task).AsyncWaitHandle.WaitOne(Timeout);
        }

        private static string BalloonText(CoreMessage message)
        {
            // Other message types become their type name, so an unexpected message shows in the
            // failed comparison.
            return (message as CoreTrayShowBalloonMessage)?.BalloonText ?? message.Type.ToString();
        }
    }

    /// <summary>
    /// Tests that restart the service, on a service of their own: a restart ends what other tests
    /// count on from the first session (software updates are not kept over it, and a device's
    /// Connect support is decided anew at load).
    /// </summary>
    public class CoreServiceRestartTests : IClassFixture<ServiceFixture>
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
        private readonly ServiceFixture m_service;

        public CoreServiceRestartTests(ServiceFixture service)
        {
            m_service = service;
        }

        [Fact]
        public void MapUpdateCancelledWhileDownloadingStaysCancelledOverRetrievalsAndARestartUntilStarted()
        {
            var client = CoreService.Instance;
            client.ClientName = "Service Tests";
            string key = WebServicesTests.RetrieveUpdates().OfType<CoreMapUpdateDto>().Single().Key;
            // Install to the unit, with the content part number selected explicitly.
            var options = new CoreMapUpdateOptionsDto { InstallLocations = CoreInstallLocations.Unit, SelectedContentPartNumber = "010-D0001-00" };
            // Reused for the second start after the restart.
            Action pause = () => ServiceFixture.Invoke(client, c => { c.PauseDownloads(); return true; }, "PauseDownloads");
            Action startWhilePaused = () =>
            {
                client.StartUpdate(key, options);
                ServiceFixture.WaitFor(() => client.GetUpdateStatus(key).Stage == CoreUpdateStage.Downloading, Timeout, "the download");
            };
            pause();
            try
            {
                startWhilePaused();
                Assert.True(ServiceFixture.Invoke(client, c => c.CancelUpdate(key), "CancelUpdate"));

                // Restarted as if the map check interval ran out at every retrieval, so that each
                // fetches the map updates from the server; the second replaces the cancelled copy.
                m_service.Stop();
                // The settings file is edited while the service is stopped, so the new interval is
                // read at Start.
                string settings = Path.Combine(m_service.Home, ".config", "Dorleren", "Core Update Service", "core_service_settings.xml");
                // The ISO 8601 interval P7D (seven days) becomes PT0S (zero); Replace changes
                // nothing if that exact text is missing.
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("<MapUpdateCheckInterval>P7D<", "<MapUpdateCheckInterval>PT0S<"));
                m_service.Start();
                for (int retrieval = 0; retrieval < 2; retrieval++)
                {
                    // Each of the two retrievals must leave the update Canceled.
                    WebServicesTests.RetrieveUpdates();
                    Assert.Equal(CoreUpdateStage.Canceled, client.GetUpdateStatus(key).Stage);
                }

                pause();
                // A start after the retrievals moves the update back to Downloading; the cancel
                // that follows must succeed again.
                startWhilePaused();
                Assert.True(ServiceFixture.Invoke(client, c => c.CancelUpdate(key), "CancelUpdate"));
            }
            finally
            {
                // Resumed even when an assertion fails, so the pause does not carry over.
                ServiceFixture.Invoke(client, c => { c.ResumeDownloads(); return true; }, "ResumeDownloads");
            }
        }
    }
}
