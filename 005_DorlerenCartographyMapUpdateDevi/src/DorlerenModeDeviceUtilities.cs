/*
 * Static USB operations on a map device. Each public method takes the shared Lock, powers the
 * device up on the given path and sends one command packet. It then picks reply packets by
 * PacketId and byte layout, and powers the device down in a finally block even if parsing throws.
 * TransferSoftware walks a stream of size-prefixed entries and hands each 'R' entry to
 * TransferRegion. TransferMap hands one region straight to TransferRegion. TransferRegion
 * power-cycles the link, announces the region, streams offset-tagged chunks and sends an end
 * packet. On the way it reports progress through the static TransferProgresUpdate event, whose
 * handlers OnProgressReport invokes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib
{
    public class DorlerenModeDeviceUtilities : UsbDeviceBase
    {

        #region Events
        /// <summary>
        /// Combined handler list behind TransferProgresUpdate. It is replaced as a whole on each
        /// subscribe or unsubscribe and read once per report by OnProgressReport.
        /// </summary>
        private static TransferProgressDelegate m_progresUpdate;

        /// <summary>
        /// Event that can be subscribed to get updates on the progress of the download.
        /// </summary>
        public static event TransferProgressDelegate TransferProgresUpdate
        {
            // Lock-free subscribe: build a new combined list from the value last read and install
            // it only if the field still holds that value. Otherwise retry with the newer list, so
            // concurrent subscribers are not lost.
            add
            {
                TransferProgressDelegate invocationList = m_progresUpdate;
                TransferProgressDelegate comparand;
                do
                {
                    comparand = invocationList;
                    TransferProgressDelegate newInvocationList = (TransferProgressDelegate)Delegate.Combine(comparand, value);
                    // CompareExchange returns what was in the field before the call. That equals
                    // comparand only when the swap took place, which ends the loop.
                    invocationList = Interlocked.CompareExchange(ref m_progresUpdate, newInvocationList, comparand);
                }
                while (invocationList != comparand);
            }

            // Same compare-and-swap loop as add. Delegate.Remove of a handler that is not
            // subscribed returns the list unchanged, so the loop ends after one pass.
            remove
            {
                TransferProgressDelegate invocationList = m_progresUpdate;
                TransferProgressDelegate comparand;
                do
                {
                    comparand = invocationList;
                    TransferProgressDelegate newInvocationList = (TransferProgressDelegate)Delegate.Remove(comparand, value);
                    invocationList = Interlocked.CompareExchange(ref m_progresUpdate, newInvocationList, comparand);
                }
                while ((invocationList != comparand));
            }
        }
        #endregion

        #region USB Mode
        /// <summary>
        /// Sends one query with no payload and parses two reply kinds. Packets with id 253 fill
        /// protocols; a packet with id 255 yields the product id, the software version and
        /// zero-terminated description strings. The out values stay 0 when no matching reply
        /// arrives.
        /// </summary>
        public static void GetProtocolsDescriptionsVersionProductId(String devicePath, List<String> protocols, List<String> descriptions, out Int32 softwareVersion, out Int32 productID)
        {
            lock (Lock)
            {
                UsbPowerUp(devicePath);

                int localProductID = 0;
                int localSoftwareVersion = 0;

                try
                {
                    Packet packetToSend = new Packet(0x14, 0x00, 0, 254, 0, 0);
                    IEnumerable<Packet> packetList = TransmitPacketUsb(packetToSend);

                    foreach (var currentPacket in packetList)
                    {
                        if ((currentPacket.PacketId == 253) && (currentPacket.DataSize > 0))
                        {
                            // Each protocol entry takes three bytes: a character code and a
                            // little-endian 16-bit number padded to at least three digits. Bytes
                            // 65, 10, 0 give "A010", and 65, 0xD2, 0x04 give "A1234".
                            for (uint ulOffset = 0; ulOffset < currentPacket.DataSize; ulOffset += 3)
                            {
                                String sProtocol = Char.ConvertFromUtf32(currentPacket.Data[ulOffset]);
                                sProtocol += string.Format("{0:0##}", currentPacket.Data[ulOffset + 1] + currentPacket.Data[ulOffset + 2] * 256);
                                protocols.Add(sProtocol);
                            }
                        }
                        if ((currentPacket.PacketId == 255) && (currentPacket.DataSize >= 2))
                        {
                            // Little-endian 16-bit value: Data[0] = 0x34 and Data[1] = 0x12 give
                            // 0x1234.
                            localProductID = (UInt16)(currentPacket.Data[1] * 256 + currentPacket.Data[0]);
                            if (currentPacket.DataSize >= 4)
                            {
                                localSoftwareVersion = (UInt16)(currentPacket.Data[3] * 256 + currentPacket.Data[2]);
                                if (currentPacket.DataSize >= 5)
                                {
                                    // From offset 4 to the end of the data, the bytes are a run of
                                    // strings each ended by a zero. Every string is added to
                                    // descriptions in order.
                                    uint firmwareDescriptionIndex = 4;
                                    while (firmwareDescriptionIndex < currentPacket.DataSize)
                                    {
                                        uint position = firmwareDescriptionIndex + 1;
                                        // Scan starts one byte past the string start and stops at
                                        // the next zero or at the end of the data. The first byte
                                        // of each string is therefore taken as is.
                                        while (position < currentPacket.DataSize)
                                        {
                                            if (currentPacket.Data[position] == 0)
                                                break;
                                            position++;
                                        }
                                            
                                        var subDescription = String.Empty;
                                        for (uint j = firmwareDescriptionIndex; j < position; j++)
                                            subDescription += Char.ConvertFromUtf32(currentPacket.Data[j]);

                                        descriptions.Add(subDescription);

                                        // Skips the terminator so the next string starts right
                                        // after it. Past the end, the outer while stops.
                                        firmwareDescriptionIndex = position + 1;
                                    }
                                }
                            }
                        }
                    }

                    softwareVersion = localSoftwareVersion;
                    productID = localProductID;
                }
                finally
                {
                    UsbPowerDown();
                }
            }
        }

        /// <summary>
        /// Gets the unit id from the dorleren mode device.
        /// </summary>
        /// <param name="devicePath">Path to the dorleren mode device.</param>
        /// <returns>The Dorleren Mode Device Unit Id.</returns>
        public static UInt32 GetUnitIdFromDevice(String devicePath)
        {
            UInt32 unitId = 0;

            lock (Lock)
            {
                UsbPowerUp(devicePath);

                try
                {
                    // Packet id 10 with a two-byte payload whose first byte selects the request;
                    // the reply sought has id 38.
                    Packet packetToSend = new Packet(0x14, 0x00, 0, 10, 0, 2);
                    packetToSend.Data[0] = 14;
                    packetToSend.Data[1] = 0;

                    IEnumerable<Packet> packetList = TransmitPacketUsb(packetToSend);

                    foreach (var currentPacket in packetList)
                    {
                        if (currentPacket.PacketId == 38)
                        {
                            if (currentPacket.DataSize >= 4)
                            {
                                // Builds a 32-bit little-endian value from Data[3] down to
                                // Data[0]. For example, bytes 0x78, 0x56, 0x34, 0x12 give
                                // 0x12345678.
                                unitId = currentPacket.Data[3];
                                for (Int32 i = 2; i >= 0; i--)
                                    unitId = (unitId) * 256 + (currentPacket.Data[i]);
                            }
                            // Stops at the first id 38 packet even if it is shorter than four
                            // bytes, in which case 0 is returned.
                            break;
                        }
                    }
                }
                finally
                {
                    UsbPowerDown();
                }
            }

            return unitId;
        }

        /// <summary>
        /// Gets the regions information of the map installed in the dorleren mode device.
        /// </summary>
        /// <param name="devicePath">Path to the dorleren mode device.</param>
        /// <returns>A list of RegionInformation objects containing information about the regions of the map installed in the dorleren mode device.</returns>
        public static IEnumerable<DorlerenModeDeviceRegion> GetRegionsInfo(String devicePath)
        {
            // Returns an empty list when no id 247 reply arrives or when that reply holds fewer
            // than 30 bytes.
            var regionsList = new List<DorlerenModeDeviceRegion>();

            lock (Lock)
            {
                UsbPowerUp(devicePath);

                try
                {
                    Packet packet = new Packet(0x14, 0x00, 0, 10, 0, 2);
                    packet.Data[0] = 151;
                    packet.Data[1] = 0;
                    IEnumerable<Packet> packetList = TransmitPacketUsb(packet);
                    foreach (var currentPacket in packetList)
                    {
                        if (currentPacket.PacketId == 247)
                        {
                            if (currentPacket.DataSize < 30)
                                break;
                            // Records are variable length, so the index is advanced at the end of
                            // the body by each record's size.
                            for (UInt32 i = 0; i < currentPacket.DataSize; )
                            {
                                // Record layout: region byte at 0, a byte at 1, a little-endian
                                // version at 2 and 3, four bytes at 4 to 7, a 12-character part
                                // number at 8, and a 12-character expected part number at 21. A
                                // zero-terminated name starts at 34.
                                UInt32 region = currentPacket.Data[i];
                                UInt32 flags1 = currentPacket.Data[i + 1];
                                Int32 version = currentPacket.Data[i + 2] + currentPacket.Data[i + 3] * 256;
                                UInt32 flags2 = currentPacket.Data[i + 4];
                                UInt32 flags3 = currentPacket.Data[i + 5];
                                UInt32 flags4 = currentPacket.Data[i + 6];
                                UInt32 flags5 = currentPacket.Data[i + 7];
                                String sPart = String.Empty;
                                for (UInt32 j = (i + 8); j < (i + 8 + 12); j++)
                                {
                                    sPart += Char.ConvertFromUtf32(currentPacket.Data[j]);
                                }

                                String expectedPart = String.Empty;
                                // Offset 8 + 13 skips the 12 part-number characters plus one
                                // separator byte before the expected part number.
                                for (UInt32 j = (i + 8 + 13); j < (i + 8 + 13 + 12); j++)
                                {
                                    expectedPart += Char.ConvertFromUtf32(currentPacket.Data[j]);
                                }
                                String name = String.Empty;
                                // No upper bound: the name ends only at a zero byte, so each
                                // record must carry its terminator within Data.
                                for (UInt32 j = (i + 8 + 13 + 13); ; j++)
                                {
                                    if (Char.ConvertFromUtf32(currentPacket.Data[j]).Equals("\0"))
                                    {
                                        break;
                                    }
                                    name += Char.ConvertFromUtf32(currentPacket.Data[j]);
                                }
                                UInt32 rawNameLength = (UInt32)name.Length;
                                // For example, a raw name "North " of length 6 gives a next record
                                // at i + 34 + 6 + 1 = i + 41, while the stored name is "North".
                                name = name.Trim();
                                // Advances by the untrimmed name length, so the next record starts
                                // right after the terminator.
                                i += (UInt32)(8 + 13 + 13 + rawNameLength + 1);

                                // Add Consolidated Info to List
                                regionsList.Add(new DorlerenModeDeviceRegion ((int)region, version, sPart, expectedPart, name));

                            }
                            // Only the first id 247 packet is parsed; any later ones are ignored.
                            break;
                        }

                    }
                }
                finally
                {
                    UsbPowerDown();
                }
            }

            return regionsList;
        }

        /// <summary>
        /// Gets the size of the region.
        /// </summary>
        /// <param name="devicePath">Path to the dorleren mode device.</param>
        /// <param name="region">The region.</param>
        /// <returns>The region size</returns>
        public static Int64 GetRegionSize(String devicePath, Byte region)
        {
            // Stays 0 when no id 981 reply arrives, when that reply holds fewer than 9 bytes, or
            // when its echoed region differs from the one asked for.
            Int64 regionSize = 0;

            lock (Lock)
            {
                UsbPowerUp(devicePath);

                try
                {
                    Packet packetToSend = new Packet(0x14, 0x00, 0, 980, 0, 1);
                    packetToSend.Data[0] = region;

                    IEnumerable<Packet> packetList = TransmitPacketUsb(packetToSend);

                    foreach (var currentPacket in packetList)
                    {
                        if (currentPacket.PacketId == 981)
                        {
                            if (currentPacket.DataSize < 9)
                                break;
                            // Bytes 0 to 7 form a 64-bit little-endian size built from the top
                            // byte down. For example, bytes 0x00, 0x10, 0x00, 0x00, 0, 0, 0, 0
                            // give 0x1000 = 4096.
                            regionSize = currentPacket.Data[7];
                            for (int i = 6; i >= 0; i--)
                                regionSize = (regionSize) * 256 + (currentPacket.Data[i]);

                            // Byte 8 echoes the region number. A reply for another region is
                            // treated as no answer.
                            if (region != currentPacket.Data[8])
                            {
                                regionSize = 0;
                            }

                            break;
                        }
                    }
                }
                finally
                {
                    UsbPowerDown();
                }
            }

            return regionSize;
        }

        /// <summary>
        /// Gets the unlock codes from device.
        /// </summary>
        /// <param name="devicePath">The path to the dorleren mode device.</param>
        /// <returns>A list of unlock codes.</returns>
        public static List<string> GetUnlockCodesFromDevice(String devicePath)
        {
            // Collects distinct 25-character codes from id 560 reply packets; a code seen twice is
            // kept once. Scanning ends at an id 12 packet or at the end of the replies.
            var unlockCodes = new List<string>();
            lock (Lock)
            {
                UsbPowerUp(devicePath);

                try
                {
                    Packet packetToSend = new Packet(0x14, 0x00, 0, 10, 0, 2);
                    packetToSend.Data[0] = 112;
                    packetToSend.Data[1] = 0;
                    IEnumerable<Packet> packetList = TransmitPacketUsb(packetToSend);

                    foreach (var currentPacket in packetList)
                    {
                        if (currentPacket.PacketId == 27)
                        {
                            if (currentPacket.DataSize >= 2)
                            {
                                Int32 volumeMask = currentPacket.Data[1];  // Volume mask
                                Int32 reserved1 = currentPacket.Data[0];
                            }
                        }
                        else if (currentPacket.PacketId == 560)
                        {
                            if (currentPacket.DataSize >= 25)
                            {
                                string unlockCode = string.Empty;
                                for (var currentElement = 0; currentElement < 25; currentElement++)
                                {
                                    unlockCode += Char.ConvertFromUtf32(currentPacket.Data[currentElement]);
                                }
                                if (!unlockCodes.Contains(unlockCode))
                                {
                                    unlockCodes.Add(unlockCode);
                                }
                            }
                        }
                        else if (currentPacket.PacketId == 12) // Done
                        {
                            break;
                        }

                    }
                }
                finally
                {
                    UsbPowerDown();
                }
            }
            return unlockCodes;
        }

        /// <summary>
        /// Transfers the unlock to the device
        /// </summary>
        /// <param name="devicePath">The path to the dorleren mode device.</param>
        /// <param name="unlockCode">The unlock code to be transfered.</param>
        public static void TransferUnlock(String devicePath, String unlockCode)
        {
            lock (Lock)
            {
                UsbPowerUp(devicePath);

                try
                {
                    // Packet id 560 carrying the code's characters followed by a zero byte, so
                    // DataSize is the code length plus one. Convert.ToByte throws for characters
                    // above 255, and the finally block still powers the device down.
                    Packet packetToSend = new Packet(0x14, 0x00, 0, 560, 0, (UInt32)(unlockCode.Length + 1));

                    Int32 currentElement = 0;

                    for (; currentElement < unlockCode.Length; currentElement++)
                        packetToSend.Data[currentElement] = Convert.ToByte(unlockCode[currentElement]);

                    packetToSend.Data[currentElement] = 0;

                    SendPacket(packetToSend);

                    // Waits one second after sending, before the finally block powers the device
                    // down.
                    Thread.Sleep(1000);

                }
                finally
                {
                    UsbPowerDown();
                }
            }
        }

        /// <summary>
        /// Transfers the Dorleren mode device maps to the device.
        /// </summary>
        /// <param name="devicePath">The device path.</param>
        /// <param name="binaryReader">The IMG file access.</param>
        public static void TransferSoftware(String devicePath, BinaryReader binaryReader)
        {
            lock (Lock)
            {
                UsbPowerUp(devicePath);

                try
                {
                    // Each entry starts with a 32-bit size and a type character. Non-'R' entries
                    // are skipped by that size. For 'R' entries the size is not used; the reader
                    // advances by the header fields plus the fileSize bytes TransferRegion reads.
                    // A truncated stream makes BinaryReader throw, and the device is still powered
                    // down.
                    while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
                    {
                        UInt32 entrySize = binaryReader.ReadUInt32();
                        Char entryType = binaryReader.ReadChar();
                        if (entryType != 'R')
                        {
                            // The skip assumes the size counts the bytes after the type character.
                            binaryReader.BaseStream.Position += entrySize;
                        }
                        else
                        {
                            UInt16 region = binaryReader.ReadUInt16();
                            Int32 sleepTime = binaryReader.ReadInt32();
                            UInt32 fileSize = binaryReader.ReadUInt32();
                            TransferRegion(devicePath, binaryReader, region, fileSize);

                            if (sleepTime != 0)
                            {
                                // Optional per-region pause, in milliseconds, read from the entry
                                // before the next entry is read.
                                Thread.Sleep(sleepTime);
                            }
                        }
                    }
                }
                finally
                {
                    UsbPowerDown();
                }
            }
        }

        /// <summary>
        /// Transfers the map to the device.
        /// </summary>
        /// <param name="devicePath">The path to the device.</param>
        /// <param name="binaryReader">The IMG file reader.</param>
        /// <param name="region">The region.</param>
        /// <param name="size">The size of the IMG file.</param>
        public static void TransferMap(String devicePath, BinaryReader binaryReader, UInt16 region, UInt32 size)
        {
            lock (Lock)
            {
                UsbPowerUp(devicePath);

                try
                {
                    // Sends size bytes from the reader's current position as one region.
                    TransferRegion(devicePath, binaryReader, region, size);
                }
                finally
                {
                    UsbPowerDown();
                }
            }
        }
        #endregion

        protected static void OnProgressReport(TransferProgressEventArgs args)
        {
            // Copies the field to a local first, so an unsubscribe racing with this call cannot
            // leave a null between the check and the invoke.
            TransferProgressDelegate handler = m_progresUpdate;
            if(!Equals(handler, null))
                handler(args);
        }

        /// <summary>
        /// Assumes the caller holds Lock and has powered the device up. It power-cycles the link
        /// itself and leaves the device powered for the caller's finally block to shut down.
        /// remaining keeps the original byte count for progress reports while fileSize counts down.
        /// </summary>
        private static void TransferRegion(String devicePath, BinaryReader binaryReader, UInt16 region, UInt32 fileSize)
        {
            UInt32 sequenceNr = 0;

            UInt32 remaining = fileSize;

            UsbPowerDown();

            UsbPowerUp(devicePath);

            // Packet type 0, id 16, with no data. It is sent after a fresh power-up and before the
            // maximum packet size is queried.
            Packet raw = new Packet(0, 0, 0, 16, 0, 0);
            SendPacket(raw);

            Thread.Sleep(1000);

            uint maxPacketSize = UsbGetMaxPacketSize();

            Packet packetToSend = new Packet(0x14, 0x00, 0, 75, 0, 2);
            // Region numbers above 255 make Convert.ToByte throw here, before any data is sent.
            packetToSend.Data[0] = Convert.ToByte(region);
            packetToSend.Data[1] = 0;
            SendPacket(packetToSend);

            Thread.Sleep(3000);



            // Region 12 gets a second power cycle, a resend of the same packet and a fresh maximum
            // size. It also sends no progress events.
            if (region == 12)
            {
                UsbPowerDown();

                UsbPowerUp(devicePath);

                SendPacket(raw);

                Thread.Sleep(1000);

                maxPacketSize = UsbGetMaxPacketSize();
            }

            // Each data packet holds a 4-byte offset followed by up to maxPacketSize bytes. Data
            // has 4084 bytes, so the device's maximum must not exceed 4080.
            Packet dataPacket = new Packet(0x14, 0x00, 0, 36, 0,
                                                              (maxPacketSize + 4));

            do
            {
                // For example, with a maximum of 4000 and 9000 bytes, the chunks are 4000, 4000
                // and 1000 at offsets 0, 4000 and 8000. The last packet has DataSize 1004, and
                // progress reads 4000/9000, 8000/9000, 9000/9000.
                UInt32 bytes = fileSize >= maxPacketSize ? maxPacketSize : fileSize;
                if (bytes < maxPacketSize)
                    dataPacket = new Packet(0x14, 0x00, 0, 36, 0, (bytes + 4));
                // The offset is the chunk's byte position, written in the machine's byte order
                // (little-endian on x86).
                Byte[] buffer = BitConverter.GetBytes((UInt32)(sequenceNr * maxPacketSize));
                Byte[] bytesRead = binaryReader.ReadBytes((int)bytes);
                UInt32 u;
                for (u = 0; u < 4; u++)
                {
                    dataPacket.Data[u] = buffer[u];
                }
                for (UInt32 j = 0; j < bytes; j++)
                {
                    dataPacket.Data[j + 4] = bytesRead[j];
                }
                // A shorter last chunk uses a packet whose DataSize matches its length.
                SendPacket(dataPacket);

                fileSize -= bytes;
                sequenceNr++;

                if (region != 12)
                {
                    //Spawn the Progress
                    OnProgressReport(new TransferProgressEventArgs(remaining - fileSize, remaining));
                }
            } while (fileSize > 0);

            // Id 45 with the region byte closes the transfer after the last chunk.
            Packet endPacket = new Packet(0x14, 0x00, 0, 45, 0, 2);
            endPacket.Data[0] = Convert.ToByte(region);
            endPacket.Data[1] = 0;
            SendPacket(endPacket);

        }

    }
}
