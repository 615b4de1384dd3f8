// Stand-in for Dynastream.Fit.Decode of the Dynastream FIT SDK (not served by any registry),
// written from its callers and the FIT file format: file header (12 or 14 bytes, ".FIT"
// signature, data size), definition and data records (either byte order, 16 local message types,
// developer fields, compressed-timestamp headers) and the closing CRC. Each call starts from the
// beginning of the stream; chained FIT files are read one after the other.
using System;
using System.Collections.Generic;
using System.IO;

namespace Dynastream.Fit
{
    public delegate void MesgEventHandler(object sender, MesgEventArgs e);

    public delegate void MesgDefinitionEventHandler(object sender, MesgDefinitionEventArgs e);

    public class MesgEventArgs : EventArgs
    {
        public Mesg mesg;

        public MesgEventArgs(Mesg mesg)
        {
            this.mesg = mesg;
        }
    }

    public class MesgDefinitionEventArgs : EventArgs
    {
        public MesgDefinition mesgDef;

        public MesgDefinitionEventArgs(MesgDefinition mesgDef)
        {
            this.mesgDef = mesgDef;
        }
    }

    public class FitException : Exception
    {
        public FitException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The layout of one local message type, as given by a definition record.
    /// </summary>
    public class MesgDefinition
    {
        internal struct FieldDefinition
        {
            internal byte Num;
            internal byte Size;
            internal byte BaseType;
        }

        internal byte LocalMesgNum;
        internal ushort GlobalMesgNum;
        internal bool IsBigEndian;
        internal List<FieldDefinition> Fields = new List<FieldDefinition>();
        internal int DeveloperDataSize;
    }

    public class Decode
    {
        private const int LegacyHeaderSize = 12;
        private const int HeaderSize = 14;
        private const int CrcSize = 2;

        private const byte CompressedHeaderMask = 0x80;
        private const byte DefinitionMask = 0x40;
        private const byte DeveloperDataMask = 0x20;
        private const byte LocalMesgNumMask = 0x0F;

        private class FileHeader
        {
            internal byte[] Bytes;
            internal uint DataSize;
        }

        public event MesgEventHandler MesgEvent;
        public event MesgDefinitionEventHandler MesgDefinitionEvent;

        /// <summary>
        /// True when the stream starts with a FIT file header.
        /// </summary>
        public bool IsFIT(Stream stream)
        {
            stream.Position = 0;
            return ReadHeader(stream) != null;
        }

        /// <summary>
        /// True when every FIT file in the stream has a valid header, its full data and a matching
        /// CRC (and, for a 14-byte header with a non-zero header CRC, a matching header CRC).
        /// </summary>
        public bool CheckIntegrity(Stream stream)
        {
            stream.Position = 0;
            var buffer = new byte[4096];
            do
            {
                FileHeader header = ReadHeader(stream);
                if (header == null)
                {
                    return false;
                }

                if (header.Bytes.Length == HeaderSize)
                {
                    ushort headerCrc = BitConverter.ToUInt16(header.Bytes, LegacyHeaderSize);
                    if (headerCrc != 0 && Crc.Update(0, header.Bytes, LegacyHeaderSize) != headerCrc)
                    {
                        return false;
                    }
                }

                // The CRC of everything up to and including the stored CRC is 0.
                ushort crc = Crc.Update(0, header.Bytes, header.Bytes.Length);
                long remaining = (long)header.DataSize + CrcSize;
                while (remaining > 0)
                {
                    int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
                    if (read <= 0)
                    {
                        return false;
                    }

                    crc = Crc.Update(crc, buffer, read);
                    remaining -= read;
                }

                if (crc != 0)
                {
                    return false;
                }
            }
            while (stream.Position < stream.Length);

            return true;
        }

        /// <summary>
        /// Decodes every record, raising MesgDefinitionEvent for each definition and MesgEvent for
        /// each data message. Throws FitException on a malformed file.
        /// </summary>
        public void Read(Stream stream)
        {
            stream.Position = 0;
            do
            {
                FileHeader header = ReadHeader(stream);
                if (header == null)
                {
                    throw new FitException("The stream has no FIT file header.");
                }

                long end = stream.Position + header.DataSize;
                var definitions = new MesgDefinition[LocalMesgNumMask + 1];
                while (stream.Position < end)
                {
                    byte recordHeader = ReadBytes(stream, 1)[0];
                    if ((recordHeader & CompressedHeaderMask) != 0)
                    {
                        // Compressed timestamp header: bits 5-6 give the local message type, bits
                        // 0-4 a time offset that no message read here needs.
                        ReadData(stream, definitions[(recordHeader >> 5) & 0x03]);
                    }
                    else if ((recordHeader & DefinitionMask) != 0)
                    {
                        MesgDefinition definition = ReadDefinition(stream, recordHeader);
                        definitions[definition.LocalMesgNum] = definition;
                        MesgDefinitionEvent?.Invoke(this, new MesgDefinitionEventArgs(definition));
                    }
                    else
                    {
                        ReadData(stream, definitions[recordHeader & LocalMesgNumMask]);
                    }
                }

                if (stream.Position != end)
                {
                    throw new FitException("A FIT record runs past the file's data size.");
                }

                ReadBytes(stream, CrcSize);
            }
            while (stream.Position < stream.Length);
        }

        private static FileHeader ReadHeader(Stream stream)
        {
            var bytes = new byte[LegacyHeaderSize];
            if (stream.Read(bytes, 0, bytes.Length) != bytes.Length ||
                (bytes[0] != LegacyHeaderSize && bytes[0] != HeaderSize) ||
                bytes[8] != '.' || bytes[9] != 'F' || bytes[10] != 'I' || bytes[11] != 'T')
            {
                return null;
            }

            if (bytes[0] == HeaderSize)
            {
                Array.Resize(ref bytes, HeaderSize);
                if (stream.Read(bytes, LegacyHeaderSize, CrcSize) != CrcSize)
                {
                    return null;
                }
            }

            return new FileHeader { Bytes = bytes, DataSize = BitConverter.ToUInt32(bytes, 4) };
        }

        private static MesgDefinition ReadDefinition(Stream stream, byte recordHeader)
        {
            // Reserved byte, architecture (0 little, 1 big endian), global message number, field
            // count, then 3 bytes per field: number, size, base type.
            byte[] fixedPart = ReadBytes(stream, 5);
            if (fixedPart[1] > 1)
            {
                throw new FitException(string.Format("Unknown FIT architecture {0}.", fixedPart[1]));
            }

            var definition = new MesgDefinition
            {
                LocalMesgNum = (byte)(recordHeader & LocalMesgNumMask),
                IsBigEndian = fixedPart[1] == 1
            };
            definition.GlobalMesgNum = definition.IsBigEndian
                ? (ushort)((fixedPart[2] << 8) | fixedPart[3])
                : (ushort)((fixedPart[3] << 8) | fixedPart[2]);

            byte[] fields = ReadBytes(stream, fixedPart[4] * 3);
            for (int i = 0; i < fields.Length; i += 3)
            {
                definition.Fields.Add(new MesgDefinition.FieldDefinition { Num = fields[i], Size = fields[i + 1], BaseType = fields[i + 2] });
            }

            // Developer fields: count, then number, size, developer data index for each; their
            // values are skipped.
            if ((recordHeader & DeveloperDataMask) != 0)
            {
                byte[] developerFields = ReadBytes(stream, ReadBytes(stream, 1)[0] * 3);
                for (int i = 0; i < developerFields.Length; i += 3)
                {
                    definition.DeveloperDataSize += developerFields[i + 1];
                }
            }

            return definition;
        }

        private void ReadData(Stream stream, MesgDefinition definition)
        {
            if (definition == null)
            {
                throw new FitException("A FIT data message has no definition for its local message type.");
            }

            var fields = new List<Field>(definition.Fields.Count);
            foreach (MesgDefinition.FieldDefinition fieldDefinition in definition.Fields)
            {
                fields.Add(new Field(fieldDefinition.Num, fieldDefinition.BaseType,
                    ReadBytes(stream, fieldDefinition.Size), definition.IsBigEndian));
            }

            ReadBytes(stream, definition.DeveloperDataSize);
            MesgEvent?.Invoke(this, new MesgEventArgs(new Mesg(definition.GlobalMesgNum, fields)));
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var bytes = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(bytes, done, count - done);
                if (read <= 0)
                {
                    throw new FitException("The FIT file ends in the middle of a record.");
                }

                done += read;
            }

            return bytes;
        }
    }

    /// <summary>
    /// The FIT CRC-16 (polynomial 0x8005, reflected, initial value 0).
    /// </summary>
    internal static class Crc
    {
        internal static ushort Update(ushort crc, byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }
    }
}
