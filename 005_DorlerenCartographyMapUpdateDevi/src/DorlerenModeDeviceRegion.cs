/*
 * Holds one map region reported by the device. It turns a raw version count in hundredths into
 * major and minor strings, and maps the all-asterisk placeholder part number to null.
 */
using System;
using System.Globalization;

namespace Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib
{
    /// <summary>
    /// Stores information about the Dorleren mode device Region.
    /// </summary>
    public class DorlerenModeDeviceRegion
    {
        public string Description { get; private set; }
        public string ExpectedPartNumber { get; private set; }
        public string MajorVersion { get; private set; }
        public string MinorVersion { get; private set; }
        public string PartNumber { get; private set; }
        public Int32 Region { get; private set; }

        public DorlerenModeDeviceRegion(Int32 region, Int32 version, String partNumber, String expectedPartNumber, String description)
        {
            // Decimal division keeps the exact fraction. For example, 305 gives "3.05", which
            // splits into "3" and "05". 350 gives "3.5", so the minor part "5" is padded to "50"
            // below. 300 gives "3" with no dot, so the minor part becomes "00".
            var ver = ((decimal)version / 100).ToString(CultureInfo.InvariantCulture).Split('.');

            Region = region;
            MajorVersion = ver[0];
            MinorVersion = (ver.Length == 1) ? "00" : ver[1].PadRight(2, '0');
            PartNumber = (partNumber.Equals("***-*****-**")) ? null : partNumber;
            ExpectedPartNumber = expectedPartNumber;
            Description = description;
        }
    }
}
