// Stand-in for Dynastream.Fit.Mesg of the Dynastream FIT SDK (not served by any registry): one
// decoded data message and its raw field values, read by FIT base type. A field that is absent,
// too short for its base type, or holds its base type's invalid value reads as null.
using System.Collections.Generic;

namespace Dynastream.Fit
{
    internal class Field
    {
        internal readonly byte Num;
        internal readonly byte BaseType;
        internal readonly byte[] Data;
        internal readonly bool IsBigEndian;

        internal Field(byte num, byte baseType, byte[] data, bool isBigEndian)
        {
            Num = num;
            BaseType = baseType;
            Data = data;
            IsBigEndian = isBigEndian;
        }
    }

    public class Mesg
    {
        private const int StringBaseType = 7;
        private const int Float32BaseType = 8;
        private const int Float64BaseType = 9;

        // Size, invalid value and signedness of each FIT base type, by base type number (the low 5
        // bits): enum, sint8, uint8, sint16, uint16, sint32, uint32, string, float32, float64,
        // uint8z, uint16z, uint32z, byte, sint64, uint64, uint64z.
        private static readonly int[] s_sizes = { 1, 1, 1, 2, 2, 4, 4, 1, 4, 8, 1, 2, 4, 1, 8, 8, 8 };
        private static readonly ulong[] s_invalid =
        {
            0xFF, 0x7F, 0xFF, 0x7FFF, 0xFFFF, 0x7FFFFFFF, 0xFFFFFFFF, 0x00, 0xFFFFFFFF, ulong.MaxValue,
            0x00, 0x0000, 0x00000000, 0xFF, long.MaxValue, ulong.MaxValue, 0
        };
        private static readonly bool[] s_signed =
        {
            false, true, false, true, false, true, false, false, false, false,
            false, false, false, false, true, false, false
        };

        internal readonly ushort Num;
        private readonly List<Field> m_fields;

        internal Mesg(ushort num, List<Field> fields)
        {
            Num = num;
            m_fields = fields;
        }

        internal Mesg(Mesg mesg) : this(mesg.Num, mesg.m_fields)
        {
        }

        internal byte? GetByteValue(byte fieldNum)
        {
            long? value = GetIntegerValue(fieldNum);
            return value.HasValue ? (byte)value.Value : (byte?)null;
        }

        internal ushort? GetUShortValue(byte fieldNum)
        {
            long? value = GetIntegerValue(fieldNum);
            return value.HasValue ? (ushort)value.Value : (ushort?)null;
        }

        internal uint? GetUIntValue(byte fieldNum)
        {
            long? value = GetIntegerValue(fieldNum);
            return value.HasValue ? (uint)value.Value : (uint?)null;
        }

        /// <summary>
        /// The first element of an integer field (string and float fields read as null).
        /// </summary>
        private long? GetIntegerValue(byte fieldNum)
        {
            Field field = m_fields.Find(x => x.Num == fieldNum);
            int baseType = field == null ? -1 : field.BaseType & 0x1F;
            if (baseType < 0 || baseType >= s_sizes.Length || baseType == StringBaseType ||
                baseType == Float32BaseType || baseType == Float64BaseType || field.Data.Length < s_sizes[baseType])
            {
                return null;
            }

            int size = s_sizes[baseType];
            ulong raw = 0;
            for (int i = 0; i < size; i++)
            {
                byte b = field.Data[field.IsBigEndian ? i : size - 1 - i];
                raw = (raw << 8) | b;
            }

            if (raw == s_invalid[baseType])
            {
                return null;
            }

            if (s_signed[baseType] && size < 8 && (raw & (1UL << (size * 8 - 1))) != 0)
            {
                raw |= ulong.MaxValue << (size * 8);
            }

            return (long)raw;
        }

        /// <summary>
        /// The bytes of a string field up to its terminator (empty for an empty string), or null
        /// when the message has no such field.
        /// </summary>
        internal byte[] GetStringBytes(byte fieldNum)
        {
            Field field = m_fields.Find(x => x.Num == fieldNum);
            if (field == null)
            {
                return null;
            }

            int length = System.Array.IndexOf(field.Data, (byte)0);
            if (length < 0)
            {
                length = field.Data.Length;
            }

            var bytes = new byte[length];
            System.Array.Copy(field.Data, bytes, length);
            return bytes;
        }
    }
}
