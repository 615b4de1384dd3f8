/*
 * Carries one device update file over WCF and in the GLib XML and log forms. As a DeviceUpdateFile
 * it inherits all its members, and its constructors only forward values to the base class.
 * Serialize writes six elements, and Deserialize reads the same six names back into the inherited
 * properties. Log writes every one of them except Description.
 */
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// An update file on a device (its software or a map) as carried by CoreDeviceDto. It is a
    /// DeviceUpdateFile, so clients can use the DTO's list wherever a device's update files are
    /// expected.
    /// </summary>
    [DataContract]
    public class CoreDeviceUpdateFileDto : DeviceUpdateFile, IGSerializable, IGLoggable
    {
        /// <summary>
        /// Used by XML deserialization.
        /// </summary>
        public CoreDeviceUpdateFileDto()
            : base(string.Empty, string.Empty, string.Empty, 0, 0)
        {
        }

        /// <summary>
        /// Copies all six values of another DeviceUpdateFile, Description included, which the
        /// five-argument constructors do not pass to the base class. A null other throws
        /// NullReferenceException.
        /// </summary>
        public CoreDeviceUpdateFileDto(DeviceUpdateFile other)
            : base(other.PartNumber, other.FilePath, other.FileName, other.MajorVersion, other.MinorVersion, other.Description)
        {
        }

        /// <summary>
        /// Description is left to whatever the five-argument base constructor sets.
        /// </summary>
        public CoreDeviceUpdateFileDto(string partNumber, string filePath, string fileName, int majorVersion, int minorVersion)
            : base(partNumber, filePath, fileName, majorVersion, minorVersion)
        {
        }

        public XElement Serialize(string elementName)
        {
            return new XElement(elementName)
                .AddElement("PartNumber", PartNumber)
                .AddElement("FilePath", FilePath)
                .AddElement("FileName", FileName)
                .AddElement("MajorVersion", MajorVersion)
                .AddElement("MinorVersion", MinorVersion)
                .AddElement("Description", Description);
        }

        public void Deserialize(XElement xml)
        {
            PartNumber = xml.ParseElementAnyNS<string>("PartNumber");
            FilePath = xml.ParseElementAnyNS<string>("FilePath");
            FileName = xml.ParseElementAnyNS<string>("FileName");
            // The two version numbers are parsed as int, matching the int values Serialize writes
            // for them.
            MajorVersion = xml.ParseElementAnyNS<int>("MajorVersion");
            MinorVersion = xml.ParseElementAnyNS<int>("MinorVersion");
            Description = xml.ParseElementAnyNS<string>("Description");
        }

        public void Log(GLogWriter writer)
        {
            writer.Log(PartNumber, "PartNumber");
            writer.Log(FilePath, "FilePath");
            writer.Log(FileName, "FileName");
            writer.Log(MajorVersion, "MajorVersion");
            writer.Log(MinorVersion, "MinorVersion");
        }
    }
}
