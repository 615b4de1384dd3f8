// Stand-in for ANT_Managed_Library.ANTFS.ANTFS_Directory of the ANT managed library (not served
// by any registry). Parses an ANT-FS directory file: a 16-byte header (byte 1 = entry length)
// followed by fixed-length little-endian entries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ANT_Managed_Library.ANTFS
{
    public class ANTFS_Directory
    {
        private const int HeaderLength = 16;
        private const int MinEntryLength = 16;

        private const byte ReadFlag = 0x80;
        private const byte WriteFlag = 0x40;
        private const byte EraseFlag = 0x20;
        private const byte ArchiveFlag = 0x10;
        private const byte AppendFlag = 0x08;
        private const byte CryptoFlag = 0x04;

        /// <summary>
        /// One directory entry: index (0-1), data type (2), identifier = sub type (3) and file
        /// number (4-5), type-specific flags (6), general flags (7), size (8-11) and time stamp in
        /// seconds since 1989-12-31 00:00 (12-15).
        /// </summary>
        public struct Entry
        {
            internal ushort Index;
            public byte FileDataType;
            public byte FileSubType;
            public ushort FileNumber;
            public byte GeneralFlags;
            internal uint FileSize;
            public uint TimeStamp;
        }

        private readonly List<Entry> m_entries = new List<Entry>();

        public ANTFS_Directory(byte[] directoryData)
        {
            if (directoryData == null || directoryData.Length < HeaderLength)
            {
                throw new ANT_Exception("ANT-FS directory is shorter than its header.");
            }

            int entryLength = directoryData[1];
            if (entryLength < MinEntryLength)
            {
                throw new ANT_Exception(string.Format("ANT-FS directory entry length {0} is too short.", entryLength));
            }

            for (int offset = HeaderLength; offset + entryLength <= directoryData.Length; offset += entryLength)
            {
                m_entries.Add(new Entry
                {
                    Index = BitConverter.ToUInt16(directoryData, offset),
                    FileDataType = directoryData[offset + 2],
                    FileSubType = directoryData[offset + 3],
                    FileNumber = BitConverter.ToUInt16(directoryData, offset + 4),
                    GeneralFlags = directoryData[offset + 7],
                    FileSize = BitConverter.ToUInt32(directoryData, offset + 8),
                    TimeStamp = BitConverter.ToUInt32(directoryData, offset + 12)
                });
            }
        }

        public List<ushort> GetAllIndexes()
        {
            return m_entries.Select(x => x.Index).ToList();
        }

        public IEnumerable<ushort> GetIndexes(Func<Entry, bool> filter)
        {
            return m_entries.Where(filter).Select(x => x.Index).ToList();
        }

        /// <summary>
        /// The entry at this index, or an empty entry when there is none.
        /// </summary>
        public Entry GetEntry(ushort index)
        {
            return m_entries.FirstOrDefault(x => x.Index == index);
        }

        public uint GetFileSize(ushort index)
        {
            return GetEntry(index).FileSize;
        }

        /// <summary>
        /// Drops the entry from this copy of the directory; the device is not touched.
        /// </summary>
        public void ForceDeleteEntry(ushort index)
        {
            m_entries.RemoveAll(x => x.Index == index);
        }

        public static string ParseFlags(byte generalFlags)
        {
            var names = new List<string>();
            if ((generalFlags & ReadFlag) != 0) { names.Add("Read"); }
            if ((generalFlags & WriteFlag) != 0) { names.Add("Write"); }
            if ((generalFlags & EraseFlag) != 0) { names.Add("Erase"); }
            if ((generalFlags & ArchiveFlag) != 0) { names.Add("Archive"); }
            if ((generalFlags & AppendFlag) != 0) { names.Add("Append"); }
            if ((generalFlags & CryptoFlag) != 0) { names.Add("Crypto"); }
            return names.Count == 0 ? "None" : string.Join(", ", names);
        }

        public static bool IsFileReadable(Entry entry)
        {
            return (entry.GeneralFlags & ReadFlag) != 0;
        }

        public static bool IsFileArchived(Entry entry)
        {
            return (entry.GeneralFlags & ArchiveFlag) != 0;
        }
    }
}
