/*
 * Describes one upload to a device: the destination path, internal or SD storage, and the source,
 * either a file on disk or a byte buffer. Instances come only from the static factory methods.
 * Each method picks a private constructor that validates its input and sets Type, and Type then
 * decides how the size and the text form are produced.
 */
using System;
using System.IO;
using System.Text;

namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    public class TransferObject
    {
        public string SourcePath { get; private set; }
        public string DestinationPath { get; private set; }
        public StorageLocation Location { get; private set; }
        public byte[] SourceData { get; private set; }
        public SourceType Type { get; private set; }

        public enum SourceType
        {
            File,
            Data
        }

        public enum StorageLocation
        {
            Internal, Sd
        }

        public static TransferObject CreateFileTransferObject(string src, string dest, StorageLocation location)
        {
            return new TransferObject(src, dest, location);
        }

        /// <summary>
        /// The string is sent as its UTF-8 bytes, so "héllo" becomes six bytes and GetSourceSize
        /// reports 6, not 5.
        /// </summary>
        public static TransferObject CreateDataTransferObject(string data, string dest, StorageLocation location)
        {
            var bytes = Encoding.UTF8.GetBytes(data);
            return CreateDataTransferObject(bytes, dest, location);
        }

        public static TransferObject CreateDataTransferObject(byte[] bytes, string dest, StorageLocation location)
        {
            return new TransferObject(bytes, dest, location);
        }

        private TransferObject(string sourcePath, string destinationPath, StorageLocation location)
        {
            // Only null, empty or whitespace paths are rejected; the source file's existence is
            // not checked here, so a missing file surfaces later, when GetSourceSize reads its
            // length.
            if (string.IsNullOrWhiteSpace(sourcePath))
                throw new ArgumentException("Source path can not be empty");
            if (string.IsNullOrWhiteSpace(destinationPath))
                throw new ArgumentException("Destination path can not be empty");

            SourcePath = sourcePath;
            DestinationPath = destinationPath;
            Location = location;
            Type = SourceType.File;
        }

        private TransferObject(byte[] sourceData, string destinationPath, StorageLocation location)
        {
            // An empty array passes this check; only null is rejected.
            if (sourceData == null)
                throw new ArgumentException("Source data can not be empty");
            if (string.IsNullOrWhiteSpace(destinationPath))
                throw new ArgumentException("Destination path can not be empty");

            SourceData = sourceData;
            DestinationPath = destinationPath;
            Location = location;
            Type = SourceType.Data;
        }

        /// <summary>
        /// Number of bytes to send: the source file's length, or the length of the byte buffer.
        /// </summary>
        public long GetSourceSize()
        {
            // A file's length is read from disk on each call, so it reflects the file as it is at
            // call time.
            return Type == SourceType.Data ? SourceData.LongLength : new FileInfo(SourcePath).Length;
        }

        public override string ToString()
        {
            // For data transfers SourcePath is null and prints as empty text.
            return string.Format("TransferObject ({0}): {1} => {2}\\{3}", Type == SourceType.Data ? "Data" : "File", SourcePath,
                Location == StorageLocation.Internal ? "Internal" : "SD", DestinationPath);
        }

    }
}
