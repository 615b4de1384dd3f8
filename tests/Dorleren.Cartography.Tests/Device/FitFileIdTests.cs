using System.Collections.Generic;
using System.IO;
using Dorleren.Cartography.MapUpdate.CoreService.Sync;
using Xunit;

namespace Dorleren.Cartography.Tests.Device
{
    public class FitFileIdTests
    {
        private static readonly ushort[] CrcTable =
        {
            0x0000, 0xCC01, 0xD801, 0x1400, 0xF001, 0x3C00, 0x2800, 0xE401,
            0xA001, 0x6C00, 0x7800, 0xB401, 0x5000, 0x9C01, 0x8801, 0x4400,
        };

        private static ushort Crc(IEnumerable<byte> bytes)
        {
            ushort crc = 0;
            foreach (var b in bytes)
            {
                crc = (ushort)(((crc >> 4) & 0x0FFF) ^ CrcTable[crc & 0xF] ^ CrcTable[b & 0xF]);
                crc = (ushort)(((crc >> 4) & 0x0FFF) ^ CrcTable[crc & 0xF] ^ CrcTable[(b >> 4) & 0xF]);
            }
            return crc;
        }

        /// <summary>
        /// A FIT file with one file_id message: type 4 (activity), manufacturer 1, product 1234,
        /// serial 3900000001, created at FIT time 1000000000.
        /// </summary>
        private static byte[] ActivityFile()
        {
            var records = new List<byte> { 0x40, 0, 0, 0, 0, 5, 0, 1, 0x00, 1, 2, 0x84, 2, 2, 0x84, 3, 4, 0x8C, 4, 4, 0x86, 0x00, 4 };
            using (var data = new MemoryStream())
            using (var writer = new BinaryWriter(data))
            {
                writer.Write((ushort)1);
                writer.Write((ushort)1234);
                writer.Write(3900000001u);
                writer.Write(1000000000u);
                records.AddRange(data.ToArray());
            }

            var file = new List<byte> { 14, 0x10, 0x2D, 0x08 };
            file.AddRange(System.BitConverter.GetBytes(records.Count));
            file.AddRange(System.Text.Encoding.ASCII.GetBytes(".FIT"));
            file.AddRange(System.BitConverter.GetBytes(Crc(file)));
            file.AddRange(records);
            file.AddRange(System.BitConverter.GetBytes(Crc(file)));
            return file.ToArray();
        }

        [Fact]
        public void FitFileYieldsItsFileId()
        {
            var path = Path.Combine(TestEnvironment.NewFolder("fit"), "activity.fit");
            File.WriteAllBytes(path, ActivityFile());

            var parser = new FitFileIdParser(path);

            Assert.Equal("1000000000", parser.StartTime);
            Assert.Equal(4, (int)parser.FileType);
        }

        [Fact]
        public void CorruptFitFileYieldsNoFileId()
        {
            var bytes = ActivityFile();
            bytes[bytes.Length - 5] ^= 0xFF;
            var path = Path.Combine(TestEnvironment.NewFolder("fit"), "corrupt.fit");
            File.WriteAllBytes(path, bytes);

            var parser = new FitFileIdParser(path);

            Assert.Null(parser.StartTime);
            Assert.Null(parser.FileType);
        }
    }
}
