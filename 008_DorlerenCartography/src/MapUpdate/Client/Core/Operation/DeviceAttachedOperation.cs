using System;
using System.IO;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    /// <summary>
    /// Operation to run after a device is attached
    /// </summary>
    public class DeviceAttachedOperation : IDeviceOperation
    {
        /// <summary>
        /// Path to file
        /// </summary>
        private const string DeviceFilePath = @"/spdtest";

        /// <summary>
        /// File size to test with
        /// </summary>
        private const int TestFileSizeBytes = 5242880;

        /// <summary>
        /// File size to test with if fitness device
        /// </summary>
        private const int FitnessTestFileSizeBytes = 1048576;

        /// <summary>
        /// Size a fitness device needs before using the other test file size
        /// </summary>
        private const int FitnessDeviceCapacityCheckBytes = 26214400; // 25MB

        private readonly CoreService m_coreService;
        private readonly DeviceOpProgress m_progress;

        public IDeviceOpProgress Progress
        {
            get { return m_progress; }
        }
        public bool Hidden
        {
            get { return true; }
        }

        public bool Sticky
        {
            get { return false; }
        }

        public long UnitID
        {
            get { return Device.UnitID; }
        }

        private IDeviceIO DeviceIO { get; set; }
        private IClientDevice Device { get; set; }

        public bool NeedsCrossProcessLock
        {
            get { return Device.IsSupportedByConnect; }
        }

        public event EventHandler<OperationCompleteArgs> OperationComplete;

        public DeviceAttachedOperation(IClientDevice device, IDeviceIO deviceIO, CoreService coreService)
        {
            GAssert.ArgumentIsNotNull(() => device);
            GAssert.ArgumentIsNotNull(() => deviceIO);
            GAssert.ArgumentIsNotNull(() => coreService);

            Device = device;
            DeviceIO = deviceIO;
            m_coreService = coreService;
            // Progress starts behind WaitingForDeviceLock, and no device work happens until
            // AllowDeviceAccess lifts it.
            m_progress = new DeviceOpProgress
            {
                Type = DeviceOpType.TransferRateTest,
                Phase = OperationPhase.NotStarted,
                Barriers = OperationBarrier.WaitingForDeviceLock,
                DisplayName = "TransferRateTest",
                Key = "TransferRateTest"
            };
        }

        /// <summary>
        /// Nothing runs here. The test starts only from AllowDeviceAccess.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Enables device access of this device operation.
        /// </summary>
        public void AllowDeviceAccess()
        {
            m_progress.Barriers &= ~OperationBarrier.WaitingForDeviceLock; // remove the waiting barrier
            // Device I/O runs on a pool thread. The continuation runs on the UI scheduler whether
            // the work finished, returned early or threw, so OperationComplete is always raised.
            Task.Factory.StartNew(() =>
            {
                if (!Device.IsConnected) // Device Removed
                {
                    // Calling a test transfer would attempt to transfer to the C:\ drive on the PC causing a huge mess.
                    // Stop this operation
                    m_progress.Phase = OperationPhase.Canceled;
                    return; // nothing more to do, the device was removed.
                }

                // Demo content is removed before the test, so the space it frees is included in
                // the free-space reading that sizes the test file.
                m_progress.Phase = OperationPhase.Copying;

                // remove demo files
                DeleteDemoFiles();

                // attempt the transfer speed test
                TryTransfer();
            })
            .ContinueWith(result => // continuation task
            {
                OnOperationComplete();
            }, TaskHelper.Instance.UITaskScheduler);
        }

        public void UpdateDevice(IClientDevice device)
        {
        }

        public void Cancel()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// If present, deletes the "Demo.gir" file from the device
        /// </summary>
        private void DeleteDemoFiles()
        {
            try
            {
                // Both deletions share one try, so an IOException on the demo file also skips the
                // Tutorials directory. Other exception types are not caught here.
                if (DeviceIO.FileExistsInternal(Device.MountPoint, "Demo\\Demo.gir"))
                {
                    DeviceIO.DeleteFileInternal(Device.MountPoint, "Demo\\Demo.gir");
                }

                if (DeviceIO.DirectoryExistsInternal(Device.MountPoint, "Tutorials"))
                {
                    DeviceIO.DeleteDirectoryInternal(Device.MountPoint, "Tutorials");
                }
            }
            catch (IOException)
            {
                // The user is going to see the file/directory after the unit is rebooted, that is okay.
            }
        }

        /// <summary>
        /// Attempts a file transfer, the result of the transfers size can be used with the result of the time
        /// information to calculate a transfer rate for this device and update the database with a more accurate
        /// transfer rate estimate.
        /// </summary>
        private void TryTransfer()
        {
            // These devices get no test file and no rate update, and the phase stays Copying.
            if (Device.DeviceStorageType == DeviceMountPoint.StorageType.Encrypted ||
                Device.DeviceStorageType == DeviceMountPoint.StorageType.BaseMapLocked ||
                Device.DeviceStorageType == DeviceMountPoint.StorageType.AutoLock ||
                Device.MarketSegment == CoreMarketSegment.Aviation ||
                Device.MarketSegment == CoreMarketSegment.Marine)
            {
                GLog.Info("Skipping free space file check for {0} because of device type", Device.UnitID);

                return;
            }

            try //prepare then transfer test file
            {
                // get free internal space
                long freeInternalSpace = 0;
                var deviceMountPoint = Device.MountPoint;
                var deviceInternalFreeSpace = DeviceIO.FreeInternalSpace(deviceMountPoint);
                // Non-automotive devices get 1 MB (1048576 bytes) when capacity is above 25 MB and
                // more than 1 MB is free. Otherwise they get 150 KB (153600 bytes) when more than
                // 154624 bytes are free, else 0, which the 100 KB floor then skips.
                if (Device.MarketSegment != CoreMarketSegment.Automotive)
                {
                    // Use the lesser test size if the device has more than 25MB capacity (mostly old GPSMAP 96x models)
                    if (DeviceIO.TotalInternalCapacity(deviceMountPoint) > FitnessDeviceCapacityCheckBytes && deviceInternalFreeSpace > FitnessTestFileSizeBytes)
                    {
                        freeInternalSpace = FitnessTestFileSizeBytes;
                    }
                    else if (deviceInternalFreeSpace > 154624) // 151k(tcx size) + 1k
                    {
                        freeInternalSpace = 153600; // 150k test file size (Note: TCX+GPX < 151KB)
                    }
                }
                else
                {
                    // Example: 8 MB free gives 4 MB. 20 MB free gives 10 MB, which the cap below
                    // cuts to 5242880 bytes.
                    freeInternalSpace = (long) (deviceInternalFreeSpace*0.50); // 50% of free space
                }

                var freeSizeBytes = Math.Min(freeInternalSpace, TestFileSizeBytes); // no more than 5MB
                // 102400 bytes is 100 KB. An automotive device with under 200 KB free also ends
                // here.
                if (freeSizeBytes < 102400) // 100k minimum required file size to test transfer speed
                {
                    GLog.Info("Skipping free space file check for {0} because test file < 100k", Device.UnitID);
                    return;
                }

                // build a test file
                var data = new byte[freeSizeBytes];
                var random = new Random();
                random.NextBytes(data);
                var transferObject = TransferObject.CreateDataTransferObject(data, DeviceFilePath,
                                                                             TransferObject.StorageLocation.Internal);

                // transfer the file
                // NOTE: can't use DateTime.UtcNow because .NET CE does not know about time zones
                var start = DateTime.Now; //Get start-time
                // Only this call is timed, so building the data does not count toward the rate.
                DeviceIO.TransferFileToDevice(deviceMountPoint, transferObject, null);
                var seconds = DateTime.Now.Subtract(start).TotalSeconds; // Get time elapsed

                // calculate KB/sec (1048576/1024 = 1024)
                double kbytesPerSecond = freeSizeBytes/seconds/1024.0d;

                // Save the new historical transfer rate in KB/sec
                GLog.Info("Device ({0}) transfer rate calculated to be {1} KB/sec", UnitID, kbytesPerSecond);
                // The stored rate is in KB/sec. Example: 1048576 bytes written in 2 s gives 512.
                m_coreService.SetDeviceHistoricalTransferRate(UnitID, kbytesPerSecond);

                // Reached only when the transfer and the save succeed. An exception earlier leaves
                // the test file on the device.
                DeviceIO.DeleteFileInternal(deviceMountPoint, DeviceFilePath); //clean up the test file
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // their handlers must stay ahead of it or they would map to plain WriteError.
                // Failures are reported through phase and error code, not rethrown.
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.WriteErrorFileNotFound;
            }
            catch (DirectoryNotFoundException)
            {
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.WriteErrorDirectoryNotFound;
            }
            catch (IOException)
            {
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.WriteError;
            }
            catch (UnauthorizedAccessException)
            {
                m_progress.Phase = OperationPhase.Failed;
                m_progress.ErrorCode = DeviceOpErrorCode.WriteErrorNoAccess;
            }
        }

        /// <summary>
        /// Send out a notification that the operation has completed
        /// </summary>
        private void OnOperationComplete()
        {
            // Clears every barrier, not only the device lock, before listeners see the final
            // progress.
            m_progress.Barriers = OperationBarrier.None; // remove all the barriers

            // The local copy keeps a handler removed on another thread between the null check and
            // the call from causing a NullReferenceException.
            var opCompleteEvent = OperationComplete;
            if (opCompleteEvent != null)
            {
                opCompleteEvent(this, new OperationCompleteArgs(Progress)); // get the latest op progress
            }
        }
    }
}
