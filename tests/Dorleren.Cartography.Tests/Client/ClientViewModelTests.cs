using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate;
using Dorleren.Cartography.MapUpdate.Client.Core.Messaging;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.Client.Core.Services;
using Dorleren.Cartography.MapUpdate.Client.renu.Migration;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.Modals;
using Dorleren.Cartography.MapUpdate.Client.renu.ViewModels.NewDevice;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet;
using Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.Tests.Device;
using Dorleren.Cartography.Tests.Service;
using Dorleren.Cartography.Tests.WebServices;
using Xunit;

namespace Dorleren.Cartography.Tests.Client
{
    /// <summary>
    /// View models of the WPF client (002) whose logic loads under Mono without WPF types, run on
    /// a dispatcher thread standing in for the UI thread, against the real service.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class ClientViewModelTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly ServiceFixture m_service;

        public ClientViewModelTests(ServiceFixture service)
        {
            m_service = service;
            if (CoreService.Instance.ClientName == null)
                CoreService.Instance.ClientName = "Client View Model Tests";
        }

        /// <summary>
        /// A device the service has found but not yet accepted, added through its item on the
        /// add-device screen: the account offer is skipped, the service accepts it, the client's
        /// repository holds it, the main screen is asked for and registration is offered.
        /// </summary>
        [Fact]
        public void AddDeviceFlowAcceptsTheNewDeviceThroughTheService()
        {
            const long unitId = 3900000081;
            var client = CoreService.Instance;
            m_service.AddDevice(unitId);
            ServiceFixture.WaitFor(() => client.GetNewDevices().Any(x => x.UnitId == unitId), Timeout, "the service to find the new device");
            var dto = client.GetNewDevices().Single(x => x.UnitId == unitId);
            Assert.DoesNotContain(client.GetAllDevices(), x => x.UnitId == unitId);

            var modal = new RecordingModal();
            var screens = new List<ScreenType>();
            var recipient = new object();
            ChangeScreenMessage.Register(recipient, m => { lock (screens) screens.Add(m.Screen); });
            UiThread.TakeErrors();
            DeviceRepository deviceRepo = null;
            NewDeviceItemViewModel item = null;
            try
            {
                // As the add-device screen builds and shows its items.
                UiThread.Invoke(() =>
                {
                    deviceRepo = new DeviceRepository(Enumerable.Empty<IClientDevice>(), client, false);
                    var deviceIO = new DeviceIO(new DotNetAgentFactory((AntManager)null, false), null);
                    item = new NewDeviceItemViewModel(new ClientDeviceInfo(dto), deviceRepo, new QueueProgressRepository(), false, modal, deviceIO);
                    Assert.True(item.SetupDevice(), "SetupDevice turned the device down.");
                    Assert.True(item.AddDeviceCommand.CanExecute(null));
                    item.AddDeviceCommand.Execute(null);
                });

                // The device is supported by Connect (the service does not say otherwise), so an
                // account is offered first; the user skips it.
                var linkOrSkip = modal.WaitFor<SSOLinkAccountOrSkipViewModel>(Timeout);
                Assert.False(UiThread.Invoke(() => item.AddDeviceCommand.CanExecute(null)), "A second add can start while the first runs.");
                UiThread.Invoke(() => linkOrSkip.SkipCommand.Execute(null));

                modal.WaitFor<RegisterDeviceViewModel>(Timeout);
                UiThread.Drain();

                Assert.Contains(client.GetAllDevices(), x => x.UnitId == unitId);
                Assert.DoesNotContain(client.GetNewDevices(), x => x.UnitId == unitId);
                var added = UiThread.Invoke(() => deviceRepo.AllDevices.SingleOrDefault(x => x.UnitID == unitId));
                Assert.NotNull(added);
                Assert.Equal("Test Navigator", added.Model);
                Assert.Equal(unitId, UiThread.Invoke(() => deviceRepo.CurrentDevice?.UnitID));
                lock (screens)
                    Assert.Contains(ScreenType.MainUpdate, screens);
                Assert.Empty(modal.Shown.OfType<GenericOkViewModel>());
                Assert.Empty(UiThread.TakeErrors());
            }
            finally
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(recipient);
                if (item != null)
                    UiThread.Invoke(() => item.Cleanup());
                deviceRepo?.Dispose();
            }
        }

        /// <summary>
        /// The device list's add item, picked, asks for the help screen (About, which the main
        /// window answers with the help over the content area) and leaves the current device as
        /// it was, the list rebuilt with the device and the add item. A device that has no queue
        /// yet leaves the rest of the list standing.
        /// </summary>
        [Fact]
        public void DeviceListAddItemAsksForHelpAndKeepsTheCurrentDevice()
        {
            var client = CoreService.Instance;
            WebServicesTests.AcceptDevice();
            var screens = new List<ScreenType>();
            var recipient = new object();
            ChangeScreenMessage.Register(recipient, m => { lock (screens) screens.Add(m.Screen); });
            DeviceRepository deviceRepo = null;
            OperationQueueRepository queueRepo = null;
            DeviceListViewModel list = null, withoutQueue = null;
            DeviceRepository otherDevices = null;
            OperationQueueRepository otherQueues = null;
            try
            {
                UiThread.Invoke(() =>
                {
                    deviceRepo = new DeviceRepository(Enumerable.Empty<IClientDevice>(), client, false);
                    queueRepo = new OperationQueueRepository(deviceRepo, client, new DeviceIO(new DotNetAgentFactory((AntManager)null, false), null));
                    deviceRepo.AddDevice(new ClientDevice(client.GetAllDevices().Single(x => x.UnitId == ServiceFixture.FirstUnitId)));
                    list = new DeviceListViewModel(deviceRepo, queueRepo);
                });
                UiThread.Drain();
                UiThread.Invoke(() => list.CurrentDevice = list.AllDevices.Single(x => !x.HasDevice));
                UiThread.Drain();

                lock (screens)
                    Assert.Equal(ScreenType.About, Assert.Single(screens));
                UiThread.Invoke(() =>
                {
                    Assert.Equal(ServiceFixture.FirstUnitId, list.CurrentDevice.Device.UnitID);
                    Assert.Equal(new[] { true, false }, list.AllDevices.Select(x => x.HasDevice));
                });

                // A device whose queue the queue repository does not hold yet is left out, and
                // the rest of the list is still built.
                UiThread.Invoke(() =>
                {
                    otherDevices = new DeviceRepository(Enumerable.Empty<IClientDevice>(), client, false);
                    otherQueues = new OperationQueueRepository(otherDevices, client, new DeviceIO(new DotNetAgentFactory((AntManager)null, false), null));
                    withoutQueue = new DeviceListViewModel(deviceRepo, otherQueues);
                });
                UiThread.Drain();
                UiThread.Invoke(() => Assert.Equal(new[] { false }, withoutQueue.AllDevices.Select(x => x.HasDevice)));
            }
            finally
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(recipient);
                if (list != null)
                    UiThread.Invoke(() => list.Cleanup());
                if (withoutQueue != null)
                    UiThread.Invoke(() => withoutQueue.Cleanup());
                otherQueues?.Dispose();
                otherDevices?.Dispose();
                // The repository leaves its queues listening to the service's sync statuses.
                (queueRepo?.GetOperationQueue(ServiceFixture.FirstUnitId) as OperationQueue)?.CleanUp();
                queueRepo?.Dispose();
                deviceRepo?.Dispose();
            }
        }

        /// <summary>
        /// A device the lifetime uninstaller (018) left in Lifetime Conversion/&lt;id&gt;/Dorleren,
        /// named in LifetimeNames.txt (by its later line where it is listed twice), is migrated into the service by the client's startup step;
        /// the folder is then removed. The client's application data folder is XDG_CONFIG_HOME.
        /// </summary>
        [Fact]
        public void LifetimeDeviceLeftByTheUninstallerIsMigratedIntoTheService()
        {
            const long unitId = 3900000091, renamedId = 3900000092;
            string appData = TestEnvironment.NewFolder("appdata");
            string conversion = Path.Combine(appData, "Dorleren", "Express", "Lifetime Conversion");
            DeviceTests.MakeDevice(Path.Combine(conversion, unitId.ToString()), unitId);
            DeviceTests.MakeDevice(Path.Combine(conversion, renamedId.ToString()), renamedId);
            // An uninstaller run twice lists a unit twice; its later name is the one kept.
            File.WriteAllText(Path.Combine(conversion, "LifetimeNames.txt"), unitId + ",Old Car\n" + renamedId + ",Boat\n" + renamedId + ",New Boat\n");
            var client = CoreService.Instance;
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            try
            {
                DeviceInfoMigrator.MigrateLifetimeDevices();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            }

            Assert.Equal("Old Car", client.GetAllDevices().Single(x => x.UnitId == unitId).FriendlyName);
            Assert.Equal("New Boat", client.GetAllDevices().Single(x => x.UnitId == renamedId).FriendlyName);
            Assert.False(Directory.Exists(conversion));
        }

        /// <summary>
        /// The download schedule set on the service shows when Settings opens (Monday first, as a
        /// German culture's labels are) and is still the service's each time Settings is closed.
        /// </summary>
        [Fact]
        public void SettingsShowTheDownloadScheduleAndKeepItWhenClosed()
        {
            var hours = Enumerable.Range(0, 7).Select(d => Enumerable.Range(0, 24).Select(h => (d + h) % 3 == 0).ToArray()).ToArray();
            var culture = Utilities.Culture;
            Utilities.Culture = new CultureInfo("de-DE");
            try
            {
                CoreService.Instance.SetDownloadSchedule(new CoreDownloadScheduleDto(hours));
                var schedule = new ScheduleViewModel();
                // Settings opened and closed twice, as the main window and SettingsViewModel do
                // (SettingsViewModel holds WPF's Grid, which Mono lacks).
                for (int i = 0; i < 2; i++)
                {
                    schedule.Activate();
                    Assert.Equal(hours.Skip(1).Concat(hours.Take(1)), schedule.Schedule.ActiveHours);
                    schedule.SaveSchedule();
                    schedule.Deactivate();
                    Assert.Equal(hours, CoreService.Instance.GetDownloadSchedule().ActiveHours);
                }
            }
            finally
            {
                Utilities.Culture = culture;
                CoreService.Instance.SetDownloadSchedule(new CoreDownloadScheduleDto());
            }
        }

        /// <summary>
        /// A screen's buttons still answer after a garbage collection: the command's condition,
        /// a lambda sharing its closure with the constructor's argument checks, is kept alive.
        /// </summary>
        [Fact]
        public void DeviceNotSupportedButtonsOutliveAGarbageCollection()
        {
            // As the main window shows it for a device the client does not support.
            var screen = UiThread.Invoke(() => new DeviceNotSupportedViewModel(new RecordingModal()));
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.True(UiThread.Invoke(() => screen.CloseCommand.CanExecute(null)));
        }

        /// <summary>
        /// The map and software pods show what the current queue's progress (the real
        /// OperationQueueProgress an operation queue keeps) makes of its operations, follow it as
        /// its timer re-reads them, and follow the repository to another queue's progress.
        /// </summary>
        [Fact]
        public void UpdatePodsReadTheRunningOperationsFromTheQueueProgress()
        {
            var client = CoreService.Instance;
            var modal = new RecordingModal();
            var updateRepo = new QueueProgressRepository();
            var mapChanges = new List<string>();
            var offThread = new List<string>();
            // Operations report their progress from worker threads once the UI thread exists.
            UiThread.Drain();
            var copying = new DeviceOpProgress { Key = "map-1", Type = DeviceOpType.MapUpdate, Phase = OperationPhase.Copying, Barriers = OperationBarrier.WaitingForDevice };
            var waiting = new DeviceOpProgress { Key = "map-2", Type = DeviceOpType.MapUpdate, Phase = OperationPhase.NotStarted, Barriers = OperationBarrier.WaitingForDownload };
            var software = new DeviceOpProgress { Key = "sw-1", Type = DeviceOpType.SoftwareUpdate, Phase = OperationPhase.Preparing };
            var prepare = new DeviceOpProgress { Key = "prepare", Type = DeviceOpType.PrepareUpdates, Phase = OperationPhase.Preparing, Barriers = OperationBarrier.WaitingForUserDriveSpace };
            OperationQueueProgress progress = null;
            OperationQueueProgress next = null;
            DeviceRepository deviceRepo = null;
            MapUpdatePodViewModel mapPod = null;
            SoftwareUpdatePodViewModel softwarePod = null;
            UiThread.TakeErrors();
            try
            {
                UiThread.Invoke(() =>
                {
                    progress = new OperationQueueProgress(3900000082, client, GLog.Writer);
                    updateRepo.CurrentQueueProgress = progress;
                    deviceRepo = new DeviceRepository(Enumerable.Empty<IClientDevice>(), client, false);
                    var queueRepo = new OperationQueueRepository(deviceRepo, client, new DeviceIO(new DotNetAgentFactory((AntManager)null, false), null));
                    mapPod = new MapUpdatePodViewModel(deviceRepo, updateRepo, queueRepo, modal);
                    softwarePod = new SoftwareUpdatePodViewModel(deviceRepo, updateRepo, queueRepo, modal);
                    var ui = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                    mapPod.PropertyChanged += (s, e) =>
                    {
                        lock (mapChanges)
                        {
                            mapChanges.Add(e.PropertyName);
                            if (!ui.CheckAccess())
                                offThread.Add(e.PropertyName);
                        }
                    };

                    // As the queue hands its operations over when they change.
                    progress.QueueChanged(new IDeviceOpProgress[] { copying, waiting, software, prepare }, null);
                });

                lock (mapChanges)
                    Assert.Subset(new HashSet<string>(mapChanges), new HashSet<string> { "IsPodUpdateRunning", "OverallUpdatePhase", "OverallUpdateBarriers" });
                UiThread.Invoke(() =>
                {
                    // The map operation stuck on the device outweighs the one waiting for its download.
                    Assert.True(mapPod.IsPodUpdateRunning);
                    Assert.Equal(OperationPhase.Copying, mapPod.OverallUpdatePhase);
                    Assert.Equal(OperationBarrier.WaitingForDevice, mapPod.OverallUpdateBarriers);
                    Assert.True(softwarePod.IsPodUpdateRunning);
                    Assert.Equal(OperationPhase.Preparing, softwarePod.OverallUpdatePhase);
                    Assert.Equal(OperationBarrier.None, softwarePod.OverallUpdateBarriers);
                });

                // The device is back and copying goes on: the progress's timer re-reads the
                // operations off the UI thread, and the pod hears of it on the UI thread.
                lock (mapChanges)
                    mapChanges.Clear();
                copying.Barriers = OperationBarrier.None;
                ServiceFixture.WaitFor(() => UiThread.Invoke(() => mapPod.OverallUpdateBarriers == OperationBarrier.WaitingForDownload), Timeout, "the pod to show the next barrier");
                UiThread.Drain();
                lock (mapChanges)
                {
                    Assert.Contains("OverallUpdateBarriers", mapChanges);
                    Assert.Empty(offThread);
                }

                // Another device's queue becomes current: the pods follow its progress and no
                // longer hear the old one.
                UiThread.Invoke(() =>
                {
                    next = new OperationQueueProgress(3900000083, client, GLog.Writer);
                    updateRepo.CurrentQueueProgress = next;
                    progress.Reset();
                    lock (mapChanges)
                        mapChanges.Clear();
                    progress.QueueChanged(new IDeviceOpProgress[] { copying }, null);
                    lock (mapChanges)
                        Assert.Empty(mapChanges);

                    next.QueueChanged(new IDeviceOpProgress[] { software }, null);
                    lock (mapChanges)
                        Assert.Contains("IsPodUpdateRunning", mapChanges);
                    Assert.False(mapPod.IsPodUpdateRunning);
                    Assert.Equal(OperationPhase.NotStarted, mapPod.OverallUpdatePhase);
                    Assert.True(softwarePod.IsPodUpdateRunning);
                });
                Assert.Empty(UiThread.TakeErrors());
            }
            finally
            {
                UiThread.Invoke(() =>
                {
                    progress?.Reset();
                    next?.Reset();
                    mapPod?.Cleanup();
                    softwarePod?.Cleanup();
                });
                deviceRepo?.Dispose();
            }
        }

        /// <summary>
        /// A map update whose install has a prerequisite (the client's own switch that always asks
        /// requires a smaller region) waits for the user; the updates screen opens the interrogator
        /// for it, and the region chosen on its region page moves the update on, into the place of
        /// the device's preprogrammed map.
        /// </summary>
        [Fact]
        public void MapUpdateWaitingForUserInputGoesOnWithTheRegionChosenInTheInterrogator()
        {
            WithInterrogator((screen, progress, interrogator) =>
            {
                Assert.Equal(OperationBarrier.WaitingForUserInput, progress.Barriers & OperationBarrier.WaitingForUserInput);
                UiThread.Invoke(() =>
                {
                    // The intro lists what the install needs.
                    Assert.Equal(new[] { "A smaller region is needed to fit the device." }, Assert.IsType<InterrogatorIntroViewModel>(interrogator.CurrentView).Prerequisites);
                    Assert.True(interrogator.CanChangeRegion);
                    interrogator.DisplayRegionSelectCommand.Execute(null);
                    // As its continue command does for a device without speech data (that command's
                    // method names a WPF message box, which Mono cannot load).
                    ((RegionSelectViewModel)interrogator.CurrentView).FinishRegionSelect();
                });

                ServiceFixture.WaitFor(() => progress.IsComplete, Timeout, "the map update to finish");
                Assert.Equal(OperationPhase.Succeeded, progress.Phase);
                // The content comes through a manifest: the device gets the image the service built.
                Assert.StartsWith("DCMI", File.ReadAllText(Path.Combine(m_service.DeviceRoots[0], "Map", "gmapprom.img")));
            });
        }

        /// <summary>
        /// The interrogator closed without a choice cancels the map update waiting for it, so that
        /// the device's queue is free again and the interrogator does not open again.
        /// </summary>
        [Fact]
        public void InterrogatorClosedWithoutAChoiceCancelsTheWaitingMapUpdate()
        {
            WithInterrogator((screen, progress, interrogator) =>
            {
                UiThread.Invoke(() => interrogator.NavBackCommand.Execute(null));

                ServiceFixture.WaitFor(() => progress.IsComplete, Timeout, "the map update to end");
                Assert.Equal(OperationPhase.Canceled, progress.Phase);
                UiThread.Drain();
                Assert.Null(UiThread.Invoke(() => screen.Queue.CurrentOperation));
                Assert.Single(screen.Modal.Shown.OfType<InterrogatorViewModel>());
            });
        }

        /// <summary>
        /// A software update for a Recreation device (the server's Outdoor type) whose storage is
        /// full waits for leave to delete activities, and the updates screen asks for it: Back
        /// cancels the update; queued again, it goes on with Continue, deleting the oldest activity
        /// to make room, and installs the firmware.
        /// </summary>
        [Fact]
        public void SoftwareUpdateShortOfSpaceGoesOnOnlyWhenTheUserLetsActivitiesBeDeleted()
        {
            const long unitId = 3900000101;
            WebServicesTests.AddUnit(m_service, unitId, "\"Automotive\"", "\"Outdoor\"");
            string root = m_service.AddDevice(unitId);
            string activity = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "Dorleren", "Activities")).FullName, "OLD.FIT");
            File.WriteAllBytes(activity, new byte[4096]);
            var software = WebServicesTests.RetrieveUpdates(unitId).OfType<CoreSoftwareUpdateDto>().Single();
            ServiceFixture.WaitFor(() => CoreService.Instance.GetAllDevices().Single(x => x.UnitId == unitId).MarketSegment == CoreMarketSegment.Recreation, Timeout, "the device's details");
            UiThread.TakeErrors();
            using (var screen = new UpdatesScreen(unitId, FullDeviceIO.Of(new DeviceIO(new DotNetAgentFactory((AntManager)null, false), null))))
            {
                var progress = screen.Start(queue => queue.QueueFirmwareUpdate(screen.Device, software), software.Key);
                var prompt = screen.Modal.WaitFor<DeleteActivitiesViewModel>(Timeout);
                UiThread.Invoke(() => prompt.NavBackCommand.Execute(null));
                ServiceFixture.WaitFor(() => progress.IsComplete, Timeout, "the software update to end");
                Assert.Equal(OperationPhase.Canceled, progress.Phase);
                Assert.True(File.Exists(activity));

                progress = screen.Start(queue => queue.QueueFirmwareUpdate(screen.Device, software), software.Key);
                ServiceFixture.WaitFor(() => screen.Modal.Shown.OfType<DeleteActivitiesViewModel>().Count() == 2, Timeout, "the second prompt");
                UiThread.Invoke(() => screen.Modal.Shown.OfType<DeleteActivitiesViewModel>().Last().ContinueCommand.Execute(null));
                ServiceFixture.WaitFor(() => progress.IsComplete, Timeout, "the software update to finish");
                Assert.Equal(OperationPhase.Succeeded, progress.Phase);
                Assert.False(File.Exists(activity));
                Assert.Equal(File.ReadAllBytes(Path.Combine(m_service.WebServices.Data, "files", "fw", "GUPDATE.GCD")), File.ReadAllBytes(Path.Combine(root, "Dorleren", "GUPDATE.GCD")));
                Assert.Empty(UiThread.TakeErrors());
            }
        }

        /// <summary>
        /// Queues the map update the server offers for the first device, with the client's switch
        /// that always asks for an install choice set, and hands the test the updates screen, the
        /// update's progress and the interrogator the screen opens for it.
        /// </summary>
        private static void WithInterrogator(Action<UpdatesScreen, IDeviceOpProgress, InterrogatorViewModel> test)
        {
            var map = WebServicesTests.RetrieveUpdates().OfType<CoreMapUpdateDto>().Single();
            InterrogatorViewModel interrogator = null;
            Environment.SetEnvironmentVariable("DORLEREN_FORCE_INTERROGATOR", "1");
            UiThread.TakeErrors();
            using (var screen = new UpdatesScreen(ServiceFixture.FirstUnitId, new DeviceIO(new DotNetAgentFactory((AntManager)null, false), null)))
            {
                try
                {
                    var progress = screen.Start(queue => queue.QueueMapUpdate(screen.Device, map, map.RecommendedContent.PartNumber), map.Key);
                    interrogator = screen.Modal.WaitFor<InterrogatorViewModel>(Timeout);
                    test(screen, progress, interrogator);
                    Assert.Empty(UiThread.TakeErrors());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("DORLEREN_FORCE_INTERROGATOR", null);
                    if (interrogator != null)
                        UiThread.Invoke(() => interrogator.Cleanup());
                }
            }
        }

        /// <summary>
        /// The updates screen as the program joins it for a device the service knows: the device's
        /// repository and operation queue, and the screen answering the queue's barriers through a
        /// recording modal service (the pods play no part in them).
        /// </summary>
        private sealed class UpdatesScreen : IDisposable
        {
            private DeviceRepository m_deviceRepo;
            private OperationQueueRepository m_queueRepo;

            public UpdatesScreen(long unitId, IDeviceIO deviceIO)
            {
                var client = CoreService.Instance;
                UiThread.Invoke(() =>
                {
                    m_deviceRepo = new DeviceRepository(Enumerable.Empty<IClientDevice>(), client, false);
                    m_queueRepo = new OperationQueueRepository(m_deviceRepo, client, deviceIO);
                    Device = new ClientDevice(client.GetAllDevices().Single(x => x.UnitId == unitId));
                    m_deviceRepo.AddDevice(Device);
                    Queue = m_queueRepo.GetOperationQueue(unitId);
                    var updateRepo = new QueueProgressRepository { CurrentQueueProgress = Queue.QueueProgress };
                    new UpdatesViewModel(m_deviceRepo, updateRepo, m_queueRepo, Modal, new EulaServiceAgent(), deviceIO, null, null, null, null, null, null, null);
                });
            }

            public RecordingModal Modal { get; } = new RecordingModal();
            public IOperationQueue Queue { get; private set; }
            public ClientDevice Device { get; private set; }

            /// <summary>
            /// Queues an operation on the UI thread, as the screens do, and returns its progress.
            /// </summary>
            public IDeviceOpProgress Start(Action<IOperationQueue> queueOperation, string key)
            {
                return UiThread.Invoke(() =>
                {
                    queueOperation(Queue);
                    return Queue.GetDeviceOpProgresses().Single(x => x.Key == key);
                });
            }

            public void Dispose()
            {
                m_queueRepo?.Dispose();
                m_deviceRepo?.Dispose();
            }
        }
    }
}
