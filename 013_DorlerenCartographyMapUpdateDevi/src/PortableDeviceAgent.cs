// Stands in for the agent of a Windows portable (MTP) device, whose WPD implementation is not in
// the repo. No portable device is reachable here: every call on the device reports so with an
// IOException.
using System;
using System.Collections.Generic;
using System.IO;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet
{
    /// <summary>
    /// Only RefreshSD, the capability checks and the authentication members return normally. Every
    /// storage member throws the IOException from NotReachable. RestartDevice and FactoryReset
    /// throw NotSupportedException instead, so a caller that checks CanRestartDevice or
    /// CanFactoryReset first never reaches them.
    /// </summary>
    internal class PortableDeviceAgent : IDeviceAgent
    {
        /// <summary>
        /// Set once by the constructor and never null or blank; its only use is to name the device
        /// in the NotReachable message.
        /// </summary>
        private readonly string m_deviceID;

        public bool RemountSD { get; set; }

        public PortableDeviceAgent(string deviceID)
        {
            // A blank ID such as "   " is refused here, so every agent carries a printable ID for
            // its error messages.
            if (string.IsNullOrWhiteSpace(deviceID))
            {
                throw new ArgumentException("device ID can not be empty");
            }

            m_deviceID = deviceID;
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so each member can have throw
        /// NotReachable() as its whole body and the stack trace starts in that member.
        /// </summary>
        private IOException NotReachable()
        {
            return new IOException(string.Format("Portable device {0} is not reachable.", m_deviceID));
        }

        /// <summary>
        /// None of the enumeration members is an iterator (there is no yield), so the IOException
        /// is thrown when the method is called, not on the first MoveNext of its result.
        /// </summary>
        public IEnumerable<string> EnumerateInternal(string path, bool recursive, ProgressDelegate progress) { throw NotReachable(); }
        public IEnumerable<string> EnumerateSD(string path, bool recursive) { throw NotReachable(); }
        public IEnumerable<string> EnumerateDirectoriesInternal(string path, bool recursive) { throw NotReachable(); }
        public IEnumerable<string> EnumerateDirectoriesSD(string path, bool recursive) { throw NotReachable(); }
        public long TotalInternalCapacity() { throw NotReachable(); }
        public long TotalSDCapacity() { throw NotReachable(); }
        public long FreeInternalSpace() { throw NotReachable(); }
        public long FreeSDSpace() { throw NotReachable(); }
        public long FileSizeInternal(string path) { throw NotReachable(); }
        public long FileSizeSD(string path) { throw NotReachable(); }
        public bool FileExistsInternal(string path) { throw NotReachable(); }
        public bool FileExistsSD(string path) { throw NotReachable(); }
        public bool DirectoryExistsInternal(string path) { throw NotReachable(); }
        public bool DirectoryExistsSD(string path) { throw NotReachable(); }
        /// <summary>
        /// Both transfer members throw before looking at their arguments, so a null transferObject
        /// or list also gives an IOException rather than an ArgumentNullException.
        /// </summary>
        public string TransferFileToDevice(TransferObject transferObject, ProgressDelegate progressDelegate) { throw NotReachable(); }
        public void TransferFilesToDevice(List<TransferObject> transferObjects, ProgressDelegate progressDelegate) { throw NotReachable(); }
        public void DeleteFileInternal(string path) { throw NotReachable(); }
        public void DeleteFileSD(string path) { throw NotReachable(); }
        public void DeleteDirectoryInternal(string path) { throw NotReachable(); }
        public void DeleteDirectorySD(string path) { throw NotReachable(); }
        public Stream ReadFileInternal(string path, ProgressDelegate progressDelegate) { throw NotReachable(); }
        public Stream ReadFileSD(string path) { throw NotReachable(); }
        public IOFileAttributes GetFileAttributesInternal(string path) { throw NotReachable(); }
        public IOFileAttributes GetFileAttributesSD(string path) { throw NotReachable(); }

        /// <summary>
        /// The SD card is looked up anew on each call, so there is nothing to refresh.
        /// </summary>
        public void RefreshSD()
        {
        }

        public bool CanRestartDevice()
        {
            return false;
        }

        public void RestartDevice()
        {
            throw new NotSupportedException("Portable devices do not support device restart.");
        }

        public bool CanFactoryReset()
        {
            return false;
        }

        public void FactoryReset()
        {
            throw new NotSupportedException("Portable devices do not support factory reset.");
        }

        /// <summary>
        /// Portable devices are opened without authentication.
        /// </summary>
        public bool NeedsAuthentication()
        {
            return false;
        }

        /// <summary>
        /// clientName is ignored and the answer is always true, which matches NeedsAuthentication
        /// returning false: a caller that authenticates anyway goes on as if it had succeeded.
        /// </summary>
        public bool Authenticate(string clientName)
        {
            return true;
        }
    }
}
