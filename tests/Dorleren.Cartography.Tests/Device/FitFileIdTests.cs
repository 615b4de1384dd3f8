/*
 * Checks that FitFileIdParser reads the start time and file type from a FIT file built by the web
 * services test helper, and that a file with one byte flipped yields neither value.
 */
using System.IO;
using Dorleren.Cartography.MapUpdate.CoreService.Sync;
using Dorleren.Cartography.Tests.WebServices;
using Xunit;

namespace Dorleren.Cartography.Tests.Device
{
    public class FitFileIdTests
    {
        [Fact]
        public void FitFileYieldsItsFileId()
        {
            var path = Path.Combine(TestEnvironment.NewFolder("fit"), "activity.fit");
            File.WriteAllBytes(path, WebServicesTests.FitFile(3900000001u, 1000000000u));

            var parser = new FitFileIdParser(path);

            // The start time given to FitFile comes back as its decimal string, and FileType is
            // compared as an int.
            Assert.Equal("1000000000", parser.StartTime);
            Assert.Equal(4, (int)parser.FileType);
        }

        [Fact]
        public void CorruptFitFileYieldsNoFileId()
        {
            var bytes = WebServicesTests.FitFile(3900000001u, 1000000000u);
            // XOR with 0xFF flips every bit of the fifth byte from the end; the parser must then
            // give null for both values rather than throw.
            bytes[bytes.Length - 5] ^= 0xFF;
            var path = Path.Combine(TestEnvironment.NewFolder("fit"), "corrupt.fit");
            File.WriteAllBytes(path, bytes);

            var parser = new FitFileIdParser(path);

            Assert.Null(parser.StartTime);
            Assert.Null(parser.FileType);
        }
    }
}
