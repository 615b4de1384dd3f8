using System;
using System.IO;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Operations
{
    /// <summary>
    /// Reads the wrapper that downloaded firmware files may carry: a marker, a 'D' header block
    /// (format version 100), then blocks of UInt32 length and one type char. The 'R' block holds
    /// the region number and is followed by the firmware itself, to the end of the file.
    /// </summary>
    internal static class FirmwareHelper
    {
        private const uint WrapperMarker = 1917284427u;

        /// <summary>
        /// True when the file starts with the wrapper marker.
        /// </summary>
        public static bool FirmwareHasWrapper(string path)
        {
            using (var reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.BaseStream.Length >= 4 && reader.ReadUInt32() == WrapperMarker;
            }
        }

        /// <summary>
        /// Writes the firmware inside a wrapped file to a new temporary file (firmwareFile) and
        /// gives the region number of its 'R' block. The downloaded file is left as it is. The
        /// wrapper is the same for ANT and other devices, so isAnt does not change the result.
        /// Throws IOException when the wrapper is invalid or holds no firmware.
        /// </summary>
        public static void StripFirmwareHeader(string path, bool isAnt, out string firmwareFile, out int regionNumber)
        {
            using (var reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                if (reader.ReadUInt32() != WrapperMarker || reader.ReadUInt16() != 100)
                    throw new IOException("Invalid wrapped firmware file: " + path);

                uint headerLength = reader.ReadUInt32();
                if (reader.ReadChar() != 'D')
                    throw new IOException("Invalid wrapped firmware file: " + path);
                reader.BaseStream.Position += headerLength;

                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    uint blockLength = reader.ReadUInt32();
                    if (reader.ReadChar() != 'R')
                    {
                        reader.BaseStream.Position += blockLength;
                        continue;
                    }

                    // Region number, an unused UInt32, then the length of the region header.
                    regionNumber = reader.ReadUInt16();
                    reader.ReadUInt32();
                    uint regionHeaderLength = reader.ReadUInt32();
                    // Region 12 carries header strings before its firmware.
                    if (regionNumber == 12)
                    {
                        reader.BaseStream.Position += regionHeaderLength;
                        continue;
                    }

                    firmwareFile = Path.GetTempFileName();
                    using (var output = new FileStream(firmwareFile, FileMode.Create, FileAccess.Write))
                    {
                        reader.BaseStream.CopyTo(output);
                    }
                    return;
                }
            }

            throw new IOException("No firmware found in wrapped firmware file: " + path);
        }
    }
}
