namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Device.DataTypes;
    using Device.PortableDeviceLib;
    using GLib.Testing;

    /// <summary>
    /// Provides management functions for Dorleren Mode USB-connected devices. Uses the portable device Win32 API.
    /// </summary>
    public class DorlerenModeUsbDeviceAgent : IDeviceAgent
    {
        /// <summary>
        /// Region numbers double as the only folder names this agent exposes: "14" for software and
        /// "49" for the map image.
        /// </summary>
        private const int SoftwareRegion = 14;
        private const int PromRegion = 49;

        private readonly List<string> m_descriptions;
        private readonly DeviceMountPoint m_mountPoint;
        private readonly string m_root;
        private readonly List<string> m_protocols;

        /// <summary>
        /// Gets or sets a value indicating whether to remount an SD card available on this device.
        /// </summary>
        /// <value>A value of true indicates the device will be re-mounted; otherwise, false.</value>
        public bool RemountSD { get; set; }

        /// <summary>
        /// Gets a list of the supported DorlerenMode protocols.
        /// </summary>
        private List<string> Protocols
        {
            get
            {
                // Loaded lazily on first use and cached; if the device reports no protocols, the
                // query runs again on each access.
                if (!m_protocols.Any())
                {
                    int maxBulkTransferSize;
                    int maxBulkPacketSize;
                    DorlerenModeDeviceUtilities.GetProtocolsDescriptionsVersionProductId(m_root, m_protocols, m_descriptions, out maxBulkTransferSize, out maxBulkPacketSize);
                }

                return m_protocols;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DorlerenModeUsbDeviceAgent"/> class.
        /// </summary>
        /// <param name="mountPoint">The mount point for this device.</param>
        public DorlerenModeUsbDeviceAgent(DeviceMountPoint mountPoint)
        {
            GAssert.ArgumentIsNotNull(() => mountPoint, "mountPoint");

            m_descriptions = new List<string>();
            m_mountPoint = mountPoint;
            m_root = (string)mountPoint.Value;
            m_protocols = new List<string>();
        }

        /// <summary>
        /// Returns true if the device needs authentication
        /// </summary>
        /// <returns>true if the device needs authentication</returns>
        public bool NeedsAuthentication()
        {
            return false;
        }

        /// <summary>
        /// Authenticate with the device. No authentication is required.
        /// </summary>
        /// <param name="clientName">The name of the client requesting to start authentication (used for communication with device user).</param>
        /// <returns>True upon successful authentication, false otherwise</returns>
        public bool Authenticate(string clientName)
        {
            return true;
        }
        
        /// <summary>
        /// Deletes the directory located at path.
        /// </summary>
        /// <param name="path">The path to the directory to delete.</param>
        public void DeleteDirectoryInternal(string path)
        {
            // No directory support for DorlerenMode.
        }

        /// <summary>
        /// Deletes the directory located at path on the device's SD card.
        /// </summary>
        /// <param name="path">The path to the directory to delete.</param>
        public void DeleteDirectorySD(string path)
        {
            // No directory support for DorlerenMode.
        }

        /// <summary>
        /// Returns a boolean indicating whether the device can be programattically restarted.
        /// </summary>
        /// <returns>A value of true if the device can be programatically restarted; otherwise, false</returns>
        public bool CanRestartDevice()
        {
            return false;
        }

        /// <summary>
        /// Request that the device restart.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// The <see cref="RestartDevice"/> method is invoked on a device for
        /// which the <see cref="CanRestartDevice"/> method returns false.
        /// </exception>
        public void RestartDevice()
        {
            throw new NotSupportedException("USB Dorleren mode devices do not support device restart.");
        }

        /// <summary>
        /// Returns a boolean indicating whether the device can be programattically factory reset.
        /// </summary>
        /// <returns>A value of true if the device can be programatically factory reset; otherwise, false</returns>
        public bool CanFactoryReset()
        {
            return false;
        }

        /// <summary>
        /// Request that the device factory reset.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// The <see cref="FactoryReset"/> method is invoked on a device for
        /// which the <see cref="CanFactoryReset"/> method returns false.
        /// </exception>
        public void FactoryReset()
        {
            throw new NotSupportedException("USB Dorleren mode devices do not support device restart.");
        }
        
        /// <summary>
        /// Deletes the file at path on the device.
        /// </summary>
        /// <param name="path">The path to the file to delete.</param>
        public void DeleteFileInternal(string path)
        {
            // No file support for DorlerenMode.
        }

        /// <summary>
        /// Deletes the file located at path on the device's SD card.
        /// </summary>
        /// <param name="path">The path to the file to delete.</param>
        public void DeleteFileSD(string path)
        {
            // No file support for DorlerenMode.
        }

        /// <summary>
        /// Tests whether the specified path exists on the internal device. A directory containing directories for
        /// PROM and software installation files is returned.
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>true if the directory exists internally; otherwise, false.</returns>
        public bool DirectoryExistsInternal(string path)
        {
            // A null path counts as the root and reports true.
            return path == null || path.Equals(SoftwareRegion.ToString(CultureInfo.InvariantCulture)) || path.Equals(PromRegion.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Tests whether the specified path exists on the SD card.
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>true if the directory exists on an SD; otherwise, false.</returns>
        public bool DirectoryExistsSD(string path)
        {
            return false;
        }

        /// <summary>
        /// Enumerates all directories at a given source.
        /// </summary>
        /// <param name="path">The path to enumerate.</param>
        /// <param name="recursive">Should we also enumerate sub directories?</param>
        /// <returns>A list of directories or Enumerable.Empty&lt;string&gt; if no directories exist.</returns>
        public IEnumerable<string> EnumerateDirectoriesInternal(string path, bool recursive)
        {
            // Only the root (null, empty or whitespace) has subfolders; the two region folders are
            // reported as empty.
            if (!string.IsNullOrWhiteSpace(path))
            {
                return Enumerable.Empty<string>();
            }

            return new[] { SoftwareRegion.ToString(CultureInfo.InvariantCulture), PromRegion.ToString(CultureInfo.InvariantCulture) };
        }

        /// <summary>
        /// Enumerates all directories at a given source on an SD.
        /// </summary>
        /// <param name="path">The path to enumerate.</param>
        /// <param name="recursive">Should we also enumerate sub directories?</param>
        /// <returns>A list of directories or Enumerable.Empty&lt;string&gt; if no directories exist.</returns>
        public IEnumerable<string> EnumerateDirectoriesSD(string path, bool recursive)
        {
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Enumerates the specified path. Supports no other than the two potential return values
        /// "14\\firmware.rgn" and "49\\gmapprom.img".
        /// </summary>
        /// <param name="path">The path to enumerate.</param>
        /// <param name="recursive">Should we also enumerate sub directories?</param>
        /// <returns>A list of file paths enumerated internally on the device</returns>
        public IEnumerable<string> EnumerateInternal(string path, bool recursive, ProgressDelegate progress)
        {
            // path.Equals is called on the argument, so a null path throws NullReferenceException
            // here, while empty or whitespace returns both files.
            if (path.Equals(SoftwareRegion.ToString(CultureInfo.InvariantCulture)))
            {
                return new[] { string.Format("{0}\\firmware.rgn", SoftwareRegion.ToString(CultureInfo.InvariantCulture)) };
            }

            if (path.Equals(PromRegion.ToString(CultureInfo.InvariantCulture)))
            {
                return new[] { string.Format("{0}\\gmapprom.img", PromRegion.ToString(CultureInfo.InvariantCulture)) };
            }

            if (!string.IsNullOrWhiteSpace(path))
            {
                return Enumerable.Empty<string>();
            }

            return new[] { string.Format("{0}\\firmware.rgn", SoftwareRegion.ToString(CultureInfo.InvariantCulture)), string.Format("{0}\\gmapprom.img", PromRegion.ToString(CultureInfo.InvariantCulture)) };
        }

        /// <summary>
        /// Enumerates the specified path on the SD card. Always empty.
        /// </summary>
        /// <param name="path">The path to enumerate.</param>
        /// <param name="recursive">Should we also enumerate sub directories?</param>
        /// <returns>A list of file paths enumerated on the SD card</returns>
        public IEnumerable<string> EnumerateSD(string path, bool recursive)
        {
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Does a file exist on the device's permanent storage
        /// </summary>
        /// <param name="path">The path to the file</param>
        /// <returns>True if the file exists</returns>
        public bool FileExistsInternal(string path)
        {
            // Any path inside either region folder reports as existing, and null reports true,
            // without asking the device.
            return path == null || path.Contains(string.Format("{0}\\", SoftwareRegion.ToString(CultureInfo.InvariantCulture))) || path.Contains(string.Format("{0}\\", PromRegion.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Does a file exist on the device's SD card
        /// </summary>
        /// <param name="path">The path to the file</param>
        /// <returns>True if the file exists</returns>
        public bool FileExistsSD(string path)
        {
            return false;
        }

        /// <summary>
        /// Get the size of a given file on the device's permanent storage
        /// </summary>
        /// <param name="path">Path to the item</param>
        /// <returns>Size in bytes</returns>
        public long FileSizeInternal(string path)
        {
            // No file support for DorlerenMode.
            return 0;
        }

        /// <summary>
        /// Get the size of a given file on device's SD card
        /// </summary>
        /// <param name="path">Path to the item</param>
        /// <returns>Size in bytes</returns>
        public long FileSizeSD(string path)
        {
            // No file support for DorlerenMode.
            return 0;
        }

        /// <summary>
        /// The amount of space on the device that is unused
        /// </summary>
        /// <returns>Number of bytes free</returns>
        public long FreeInternalSpace()
        {
            return 0;
        }

        /// <summary>
        /// The amount of unused space on the device's SD card
        /// </summary>
        /// <returns>Number of bytes free</returns>
        public long FreeSDSpace()
        {
            return 0;
        }

        /// <summary>
        /// Returns a stream to read the file located at path on the device's permanent storage.
        /// </summary>
        /// <param name="path">The path to the file to read.</param>
        /// <returns>A readonly stream to use to read from the file located at path on the device. The stream must be disposed after the file operations are complete.</returns>
        public Stream ReadFileInternal(string path)
        {
            // No file support for DorlerenMode.
            return Stream.Null;
        }

        /// <summary>
        /// Returns a stream to read the file located at path on the device's permanent storage.
        /// </summary>
        /// <param name="path">The path to the file to read.</param>
        /// <param name="progressDelegate">a delegate for progress updates to use when reading the file'.</param>
        /// <returns>
        /// A readonly stream to use to read from the file located at path on the device. The stream must
        /// be disposed after the file operations are complete.
        /// </returns>
        public Stream ReadFileInternal(string path, ProgressDelegate progressDelegate)
        {
            // No file support for DorlerenMode.
            return Stream.Null;
        }

        /// <summary>
        /// Returns a stream to read the file located at path on the device's SD card.
        /// </summary>
        /// <param name="path">The path to the file to read.</param>
        /// <returns>
        /// A readonly stream to use to read from the file located at path on the device. The stream must
        /// be disposed after the file operations are complete.
        /// </returns>
        public Stream ReadFileSD(string path)
        {
            // No file support for DorlerenMode.
            return Stream.Null;
        }

        /// <summary>
        /// Refreshes the SD storage medium.
        /// </summary>
        public void RefreshSD()
        {
            // No file support for DorlerenMode.
        }

        /// <summary>
        /// Get the total size of the device's internal permanent storage
        /// </summary>
        /// <returns>Size in bytes</returns>
        public long TotalInternalCapacity()
        {
            // Capacity is only queried when the device lists protocol "A908"; otherwise it is
            // reported as 0.
            if (!Protocols.Contains("A908"))
            {
                return 0;
            }

            return DorlerenModeDeviceUtilities.GetRegionSize(m_root, PromRegion);
        }

        /// <summary>
        /// Get the total size of the device's SD card
        /// </summary>
        /// <returns>Size in bytes</returns>
        public long TotalSDCapacity()
        {
            // No SD support for DorlerenMode.
            return 0;
        }

        /// <summary>
        /// Sends a file to the device.
        /// </summary>
        /// <param name="transferObject">Transfer object.</param>
        /// <param name="progressDelegate">Progress delegate</param>
        /// <returns>File path on the device</returns>
        public string TransferFileToDevice(TransferObject transferObject, ProgressDelegate progressDelegate)
        {
            // Progress arrives through a static event, so handlers from concurrent transfers on
            // different devices would each see every update.
            TransferProgressDelegate gmLibProgress = args =>
            {
                progressDelegate(args.BytesSent, args.Total);
            };

            DorlerenModeDeviceUtilities.TransferProgresUpdate += gmLibProgress;

            try
            {
                // Destination matching is exact and case-sensitive against "14\firmware.rgn",
                // "49\gmapprom.img" or "49\gmapprom.unl"; the first two need a source file, the unlock
                // needs in-memory data.
                if (transferObject.DestinationPath.Equals(string.Format("{0}\\firmware.rgn", SoftwareRegion.ToString(CultureInfo.InvariantCulture))) && !string.IsNullOrWhiteSpace(transferObject.SourcePath))
                {
                    // The handler is removed in the finally block, whether the transfer returns or
                    // throws.
                    TransferSoftware(transferObject);
                }
                else if (transferObject.DestinationPath.Equals(string.Format("{0}\\gmapprom.img", PromRegion.ToString(CultureInfo.InvariantCulture))) && !string.IsNullOrWhiteSpace(transferObject.SourcePath))
                {
                    TransferMapImage(transferObject);
                }
                else if (transferObject.DestinationPath.Equals(string.Format("{0}\\gmapprom.unl", PromRegion.ToString(CultureInfo.InvariantCulture))) && transferObject.SourceData != null)
                {
                    TransferUnlock(transferObject);
                }
                else
                {
                    // This path throws; the handler is detached in the finally block.
                    throw new ArgumentException(string.Format("Tranfering file {0} is not supported by DorlerenMode devices.", transferObject.DestinationPath));
                }
            }
            finally
            {
                DorlerenModeDeviceUtilities.TransferProgresUpdate -= gmLibProgress;
            }

            return transferObject.DestinationPath;
        }

        /// <summary>
        /// Transfers multiple files to the device. All files are transfered to the devices internal storage.
        /// </summary>
        /// <param name="transferObjects">The transfer objects to use.</param>
        /// <param name="progressDelegate">The progress delegate to use.</param>
        public void TransferFilesToDevice(List<TransferObject> transferObjects, ProgressDelegate progressDelegate)
        {
            // Each file is sent separately and reports its own bytes, so progress restarts from
            // zero for every item rather than covering the whole batch.
            foreach (var transferObject in transferObjects)
            {
                TransferFileToDevice(transferObject, progressDelegate);
            }
        }

        /// <summary>
        /// Returns the attributes of the file located at path on the device's permanent storage.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>An IOFileAttributes structure containing the attributes of the file.</returns>
        public IOFileAttributes GetFileAttributesInternal(string path)
        {
            // No file support for DorlerenMode.
            return null;
        }

        /// <summary>
        /// Returns the attributes of the file located at path on the device's SD card.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>An IOFileAttributes structure containing the attributes of the file.</returns>
        public IOFileAttributes GetFileAttributesSD(string path)
        {
            // No file support for DorlerenMode.
            return null;
        }

        /// <summary>
        /// Sends the unlock sequence to the device.
        /// </summary>
        /// <param name="transferObject">The transfer object containing all the information which is required to make the transfer happen.</param>
        private void TransferUnlock(TransferObject transferObject)
        {
            // The unlock is skipped without error unless the device lists both "A905" and "A902",
            // so the caller is not told it did nothing.
            if (!Protocols.Contains("A905") || !Protocols.Contains("A902"))
            {
                return;
            }

            // The code is sent as ASCII text with trailing NUL padding and surrounding whitespace
            // removed.
            string unlockString = Encoding.ASCII.GetString(transferObject.SourceData);
            unlockString = unlockString.TrimEnd('\0').Trim();
            DorlerenModeDeviceUtilities.TransferUnlock(m_root, unlockString);
        }

        /// <summary>
        /// Transfers the map (PROM) to the device.
        /// </summary>
        /// <param name="transferObject">The transfer object containing the information about the PROM (GMAPPROM).</param>
        private void TransferMapImage(TransferObject transferObject)
        {
            // The source file is opened for reading only and may be shared with other readers or
            // writers.
            using (BinaryReader reader = new BinaryReader(File.Open(transferObject.SourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // The length is cast to uint, so the size passed to the device is only valid for
                // files under 4 GiB.
                DorlerenModeDeviceUtilities.TransferMap(m_root, reader, PromRegion, (uint)new FileInfo(transferObject.SourcePath).Length);
            }
        }

        /// <summary>
        /// Transfers the software (new firmware) to the device.
        /// </summary>
        /// <param name="transferObject">The transfer object containing the information about the new firmware to be uploaded to the device.</param>
        private void TransferSoftware(TransferObject transferObject)
        {
            using (BinaryReader reader = new BinaryReader(File.Open(transferObject.SourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                DorlerenModeDeviceUtilities.TransferSoftware(m_root, reader);
            }
        }

        /// <summary>
        /// Checks whether file stream contains the proper identifier at the beginning of the firmware file.
        /// </summary>
        /// <param name="b">The binary reader which provides access to the file which shall be checked.</param>
        /// <returns>A value indicating whether file stream contains the proper identifier at the beginning of the firmware file.</returns>
        private bool FirmwareFileHasWrapper(BinaryReader b)
        {
            // Little-endian packing of the four ASCII characters, so a file starting with the
            // bytes "KpGr" matches when read as one UInt32.
            const uint WrapperSignatureBytes = ('K') | ('p' << 8) | ('G' << 16) | ('r' << 24);
            if (b.ReadUInt32() == WrapperSignatureBytes)
            {
                // the firmware file is already wrapped
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether the wrapped firmware file is valid.
        /// </summary>
        /// <param name="b">The binary reader which provides access to the file which shall be checked.</param>
        /// <returns>A value indicating whether the wrapped firmware file is valid.</returns>
        private bool IsWrappedFirmwareFileValid(BinaryReader b)
        {
            const ushort ExpectedMajorProtocolVersion = 100;
            // Compared with a single char read by BinaryReader, which decodes UTF-8 by default, so
            // one byte 'D' matches.
            const uint BadlenSignatureBytes = ('D');

            ushort fileDescription = b.ReadUInt16();
            if (fileDescription != ExpectedMajorProtocolVersion)
            {
                return false;
            }

            uint bytesToRead = b.ReadUInt32();

            char signature = b.ReadChar();
            if (signature != BadlenSignatureBytes)
            {
                return false;
            }

            // Read the characters and ensure the first one is 'd'
            if (bytesToRead > 0)
            {
                // Reads all bytesToRead characters even though only the first is checked, leaving
                // the reader positioned past that block.
                for (int i = 0; i < bytesToRead; i++)
                {
                    char read = b.ReadChar();
                    if (i == 0 && read != 'd')
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }    
}
