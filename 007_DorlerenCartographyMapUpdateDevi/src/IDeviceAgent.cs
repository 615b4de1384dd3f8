/*
 * Per-device operations that DeviceIO forwards to once it has picked the agent for a mount point.
 * Each file and directory operation comes in an Internal and an SD form, one for each storage area
 * of the device.
 */
using System.Collections.Generic;
using System.IO;

namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    public interface IDeviceAgent
    {
        /// <summary>
        /// Written by DeviceIO.SetRemountSD for every cached agent at once.
        /// </summary>
        bool RemountSD { get; set; }

        /// <summary>
        /// The only enumeration given a progress callback; DeviceIO never passes null here.
        /// </summary>
        IEnumerable<string> EnumerateInternal(string path, bool recursive, ProgressDelegate progress);
        IEnumerable<string> EnumerateSD(string path, bool recursive);

        IEnumerable<string> EnumerateDirectoriesInternal(string path, bool recursive);
        IEnumerable<string> EnumerateDirectoriesSD(string path, bool recursive);

        long TotalInternalCapacity();
        long TotalSDCapacity();
        long FreeInternalSpace();
        long FreeSDSpace();
        long FileSizeInternal(string path);
        long FileSizeSD(string path);

        bool FileExistsInternal(string path);
        bool FileExistsSD(string path);

        void RefreshSD();

        bool DirectoryExistsInternal(string path);
        bool DirectoryExistsSD(string path);
        /// <summary>
        /// The returned string is handed back unchanged by DeviceIO.TransferFileToDevice.
        /// </summary>
        string TransferFileToDevice(TransferObject transferObject, ProgressDelegate progressDelegate);
        void TransferFilesToDevice(List<TransferObject> transferObjects, ProgressDelegate progressDelegate);

        void DeleteFileInternal(string path);

        void DeleteFileSD(string path);

        void DeleteDirectoryInternal(string path);

        void DeleteDirectorySD(string path);

        bool CanRestartDevice();
        void RestartDevice();
        bool CanFactoryReset();
        void FactoryReset();

        /// <summary>
        /// progressDelegate may be null when the caller of DeviceIO.ReadFileInternal omits it.
        /// </summary>
        Stream ReadFileInternal(string path, ProgressDelegate progressDelegate);
        Stream ReadFileSD(string path);

        bool NeedsAuthentication();
        bool Authenticate(string clientName);

        IOFileAttributes GetFileAttributesInternal(string path);
        IOFileAttributes GetFileAttributesSD(string path);
    }
}
