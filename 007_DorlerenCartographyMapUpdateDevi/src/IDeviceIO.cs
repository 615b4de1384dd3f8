/*
 * Device access keyed by mount point. Every file, directory, capacity, transfer, restart, reset
 * and authentication call names its device through a DeviceMountPoint, and the method suffix
 * selects internal storage or the SD card. KeepAlive and SetRemountSD take no mount point and act
 * across devices.
 */
using System.Collections.Generic;
using System.IO;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    public interface IDeviceIO
    {
        /// <summary>
        /// progress may be omitted; DeviceIO then supplies an empty callback before calling the
        /// agent.
        /// </summary>
        IEnumerable<string> EnumerateInternal(DeviceMountPoint mp, string path, bool recursive, ProgressDelegate progress = null);
        IEnumerable<string> EnumerateSD(DeviceMountPoint mp, string path, bool recursive);

        IEnumerable<string> EnumerateDirectoriesInternal(DeviceMountPoint mp, string path, bool recursive);
        IEnumerable<string> EnumerateDirectoriesSD(DeviceMountPoint mp, string path, bool recursive);

        bool FileExistsInternal(DeviceMountPoint mp, string path);
        bool FileExistsSD(DeviceMountPoint mp, string path);

        bool DirectoryExistsInternal(DeviceMountPoint mp, string path);
        bool DirectoryExistsSD(DeviceMountPoint mp, string path);

        void RefreshSD(DeviceMountPoint mp);

        string TransferFileToDevice(DeviceMountPoint mp, TransferObject transferObject, ProgressDelegate progressDelegate);
        void TransferFilesToDevice(DeviceMountPoint mp, List<TransferObject> transferObjects, ProgressDelegate progressDelegate);

        void DeleteFileInternal(DeviceMountPoint mp, string path);
        void DeleteFileSD(DeviceMountPoint mp, string path);

        void DeleteDirectoryInternal(DeviceMountPoint mp, string path);
        void DeleteDirectorySD(DeviceMountPoint mp, string path);

        /// <summary>
        /// The stream comes straight from the device agent, and the optional progress delegate is
        /// passed along even when null.
        /// </summary>
        Stream ReadFileInternal(DeviceMountPoint mp, string path, ProgressDelegate progressDelegate = null);
        Stream ReadFileSD(DeviceMountPoint mp, string path);

        long TotalInternalCapacity(DeviceMountPoint mp);
        long TotalSDCapacity(DeviceMountPoint mp);
        long FreeInternalSpace(DeviceMountPoint mp);
        long FreeSDSpace(DeviceMountPoint mp);

        long FileSizeInternal(DeviceMountPoint mp, string path);
        long FileSizeSD(DeviceMountPoint mp, string path);

        bool CanRestartDevice(DeviceMountPoint mp);
        void RestartDevice(DeviceMountPoint mp);

        bool CanFactoryReset(DeviceMountPoint mp);

        void FactoryReset(DeviceMountPoint mp);

        bool NeedsAuthentication(DeviceMountPoint mp);

        bool Authenticate(DeviceMountPoint mp, string clientName);

        IOFileAttributes GetFileAttributesInternal(DeviceMountPoint mp, string path);
        IOFileAttributes GetFileAttributesSD(DeviceMountPoint mp, string path);

        /// <summary>
        /// Takes no mount point; DeviceIO passes it to the ANT manager, or ignores it when none was
        /// given.
        /// </summary>
        void KeepAlive(bool enable);

        /// <summary>
        /// Applies to every agent already cached rather than to one device, and not to agents
        /// created afterwards.
        /// </summary>
        void SetRemountSD(bool remountSD);
    }
}
