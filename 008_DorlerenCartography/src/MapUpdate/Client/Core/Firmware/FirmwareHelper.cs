using System;
using System.IO;
using System.Windows;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Firmware
{
    /// <summary>
    /// Helper class used to extract the real firmware from a downloaded firmware file (if necessary)
    /// </summary>
    public static class FirmwareHelper
    {
        /// <summary>
        /// Firmware files downloaded from the MapUpdate3 website are wrapped in a custom file format that must be
        /// removed before we can send them to the cu.  This method will extract the original firmware file from
        /// the download and write it back over the downloaded file.  If the file is not wrapped, 0 is returned
        /// and nothing is changed; if the wrapper is invalid, the error is logged and a FileFormatException thrown.
        /// </summary>
        /// <param name="computerFirmwarePath">the path on the computer for the firmware</param>
        /// <returns>an internal firmware version of the device</returns>
        public static UInt16 StripFirmwareHeader(string computerFirmwarePath)
        {
            String tempFile;
            UInt16 internalFirmwareVersion = 0;
            bool payloadWritten = false;

            GLog.Info("start of validation");

            // FileShare.ReadWrite lets the file be read while other handles still have it open.
            using (Stream stream = new FileStream(computerFirmwarePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                    long totalSize = binaryReader.BaseStream.Length;
                    // This consumes the first four bytes. When they are not the marker, 0 is
                    // returned and the file is left unchanged.
                    if (!FirmwareFileHasWrapper(binaryReader))
                    {
                        //no firmware to strip. exit gracefully
                        return 0;
                    }

                    // Creates an empty temp file that later receives the extracted payload.
                    tempFile = Path.GetTempFileName();

                    //ensure firmware wrapper is valid format
                    if (!IsWrappedFirmwareFileValid(binaryReader))
                    {
                        GLog.Error("Firmware file failed validation");
                        throw new FileFormatException("Invalid Wrapped firmware file");
                    }

                    GLog.Info("in the validation");

                    // Each block starts with a UInt32 length followed by one type char.
                    while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
                    {
                        uint blockLength = binaryReader.ReadUInt32();
                        char currentBlockType = binaryReader.ReadChar();

                        if (currentBlockType != 'R')
                        {
                            // Blocks other than 'R' are skipped whole, using their stated length.
                            binaryReader.BaseStream.Position += blockLength;
                        }
                        else
                        {
                            // An 'R' block holds a UInt16 version, an unused UInt32, then a UInt32
                            // data length.
                            internalFirmwareVersion = binaryReader.ReadUInt16();
                            binaryReader.ReadUInt32();
                            UInt32 blockDataLength = binaryReader.ReadUInt32();

                            // Version 12 blocks are skipped and the scan goes on to the next
                            // block.
                            if (internalFirmwareVersion == 12) //version==12 has header strings that we don't need yet
                            {
                                //skip over header
                                binaryReader.BaseStream.Position += blockDataLength;
                            }
                            else
                            {
                                //Create Real Version File

                                using (FileStream writeToNewFile = new FileStream(tempFile, FileMode.OpenOrCreate))
                                {
                                    // Everything from here to the end of the file is the payload.
                                    // For example, a 1000-byte file at position 46 gives 954
                                    // bytes. Convert.ToInt32 throws when the remainder exceeds
                                    // int.MaxValue.
                                    int remainLength = Convert.ToInt32(totalSize - binaryReader.BaseStream.Position);
                                    byte[] remainBuf = binaryReader.ReadBytes(remainLength);
                                    writeToNewFile.Write(remainBuf, 0, remainLength);
                                    payloadWritten = true;
                                    break;
                                }
                            }
                        }
                    }
                    binaryReader.Close();
                }
            }

            GLog.Info("end of validation");
            if (!payloadWritten)
            {
                GLog.Error("Firmware file failed validation");
                throw new FileFormatException("Invalid Wrapped firmware file");
            }
            // Clears read-only and similar attributes so the overwriting copy below can succeed.
            File.SetAttributes(computerFirmwarePath, FileAttributes.Normal);
            // The extracted payload replaces the downloaded file in place.
            File.Copy(tempFile, computerFirmwarePath, true);
            return internalFirmwareVersion;
        }

        /// <summary>
        /// Determine if the firmware file has a wrapper
        /// </summary>        
        /// <returns>true if the firmware is wrapped</returns>
        /// <summary>
        /// True when the file starts with the firmware wrapper marker.
        /// </summary>
        public static bool FirmwareHasWrapper(string computerFirmwarePath)
        {
            using (Stream stream = new FileStream(computerFirmwarePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BinaryReader binaryReader = new BinaryReader(stream))
            {
                return stream.Length >= sizeof(UInt32) && FirmwareFileHasWrapper(binaryReader);
            }
        }

        /// <summary>
        /// Strips the wrapper into a copy and leaves the downloaded file as it is: the copy's path
        /// goes out in strippedFirmwarePath and the region number of its 'R' block in regionNumber
        /// (0 when the file has no wrapper, in which case the copy equals the file). The payload is
        /// the same whether an ANT link (isAnt) or USB carries it.
        /// </summary>
        public static void StripFirmwareHeader(string computerFirmwarePath, bool isAnt, out string strippedFirmwarePath, out int regionNumber)
        {
            strippedFirmwarePath = Path.GetTempFileName();
            File.Copy(computerFirmwarePath, strippedFirmwarePath, true);
            regionNumber = StripFirmwareHeader(strippedFirmwarePath);
            GLog.Info("Stripped firmware {0} for {1} into {2}, region {3}", computerFirmwarePath, isAnt ? "ANT" : "USB", strippedFirmwarePath, regionNumber);
        }

        private static bool FirmwareFileHasWrapper(BinaryReader binaryReader)
        {
            var check = binaryReader.ReadUInt32();
            // The first four bytes, read as a little-endian UInt32, must equal the wrapper marker.
            return check == 1917284427u; //true wrapper
        }

        /// <summary>
        /// Validates the firmware file is valid
        /// </summary>        
        /// <returns>true if the firmware is valid</returns>
        private static bool IsWrappedFirmwareFileValid(BinaryReader binaryReader)
        {
            UInt16 version = binaryReader.ReadUInt16();
            // The wrapper format version must be exactly 100.
            if (version != 100)
                return false;

            uint blockDataLength = binaryReader.ReadUInt32();
            char currentBlockType = binaryReader.ReadChar();
            if (currentBlockType != 'D')
                return false;

            if (blockDataLength > 0)
            {
                // All blockDataLength chars are read so the stream ends up past the header, but
                // only the first must be 'd'.
                for (int i = 0; i < blockDataLength; i++)
                {
                    char dataType = binaryReader.ReadChar();
                    if (i == 0 && dataType != 'd')
                        return false;
                }
            }
            return true;
        }
    }
}
