/*
 * Error codes for device operations, grouped by category in the bits above the low twelve: 0x1000
 * write, 0x2000 read, 0x3000 map, 0x4000 download, 0x5000 core service and 0x6000 sync.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    public enum DeviceOpErrorCode
    {
        None = 0,
        Cancelled = 1,

        /// <summary>
        /// Each category's base value doubles as its generic error, and each specific code adds a
        /// small offset to that base.
        /// </summary>
        WriteError = 0x1000,
        WriteErrorDeviceFull = 0x1001,
        WriteErrorPcFull = 0x1002,
        WriteErrorFileNotFound = 0x1003,
        WriteErrorDirectoryNotFound = 0x1004,
        WriteErrorNoAccess = 0x1005,
        WriteErrorBlocked = 0x1006,

        ReadError = 0x2000,
        ReadErrorFileNotFound = 0x2000 + 0x0003,
        ReadErrorDirectoryNotFound = 0x2000 + 0x0004,
        ReadErrorNoAccess = 0x2000 + 0x0001,
        ReadErrorRestoreFirmwareNotFound = 0x2000 + 0x0002,

        MapError = 0x3000,
        MapErrorBuildFailed = 0x3001,
        MapErrorBuildVerifyFailed = 0x3002,
        MapErrorActivationFailed = 0x3003,
        MapErrorConfigurationFailed = 0x3004,
        MapErrorComputerInstallMsiFailed = 0x3005,
        MapErrorComputerInstallElevateFailed = 0x3006,
        MapErrorInvalidPartNumber = 0x3007,
        MapComputerBuildCancelled = 0x3008,

        DownloadError = 0x4000,
        DownloadErrorConnectionLost = 0x4001,
        DownloadErrorVerificationFailed = 0x4002,
        /// <summary>
        /// HTTP failures add the status code to the base, so 0x4000 + 404 is 0x4194. Every such
        /// offset stays below 0x1000, so the category survives masking.
        /// </summary>
        DownloadErrorHttp403 = 0x4000 + 403,
        DownloadErrorHttp404 = 0x4000 + 404,
        DownloadErrorHttp417 = 0x4000 + 417,
        DownloadErrorHttp500 = 0x4000 + 500,
        DownloadErrorCustomServerError = 0x4000 + 555,

        CoreServiceError = 0x5000,
        CoreServiceErrorStartUpdateFailed = 0x5001,

        SyncError = 0x6000,
        SyncErrorNetwork = 0x6001,
        SyncErrorNoAntDevice = 0x6002,
        SyncErrorNoAntStick = 0x6003,
        SyncErrorTrackerConflict = 0x6004,
        SyncErrorPartial = 0x6005,

        /// <summary>
        /// AND a code with this mask to get its category: WriteErrorNoAccess 0x1005 gives 0x1000,
        /// DownloadErrorHttp500 gives 0x4000, and None or Cancelled give 0.
        /// </summary>
        CategoryMask = unchecked((int)0x0FFFF000)
    }
}
