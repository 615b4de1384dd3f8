using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// A device's data type as carried by CoreDeviceDto. It is a DeviceDataType, so clients can use
    /// the DTO's list wherever a device's data types are expected. Vendor extensions are not
    /// written to XML.
    /// </summary>
    [DataContract]
    public class CoreDeviceDataTypeDto : DeviceDataType, IGSerializable, IGLoggable
    {
        /// <summary>
        /// Used by XML deserialization.
        /// </summary>
        public CoreDeviceDataTypeDto()
            : base(string.Empty, null, string.Empty, string.Empty, null, TransferDirectionType.Unknown, string.Empty, string.Empty)
        {
        }

        public CoreDeviceDataTypeDto(DeviceDataType other)
            : base(other.Name, other.FilePath, other.FileBase, other.FileExtension, other.DtlxFilePath, other.TransferDirection, other.SpecID, other.SpecSchema, other.Extension)
        {
        }

        public CoreDeviceDataTypeDto(string name, string filePath, string fileBase, string fileExtension, string dtlxFilePath, TransferDirectionType transferDirection)
            : base(name, filePath, fileBase, fileExtension, dtlxFilePath, transferDirection, string.Empty, string.Empty)
        {
        }

        public XElement Serialize(string elementName)
        {
            return new XElement(elementName)
                .AddElement("Name", Name)
                .AddElement("FilePath", FilePath)
                .AddElement("FileBase", FileBase)
                .AddElement("FileExtension", FileExtension)
                .AddElement("DtlxFilePath", DtlxFilePath)
                .AddElement("TransferDirection", TransferDirection)
                .AddElement("SpecID", SpecID)
                .AddElement("SpecSchema", SpecSchema);
        }

        /// <summary>
        /// The two paths stay null when their elements are empty, as the device XML parser leaves
        /// them.
        /// </summary>
        public void Deserialize(XElement xml)
        {
            Name = xml.ParseElementAnyNS<string>("Name");
            FilePath = xml.ParseElementAnyNS<string>("FilePath");
            FileBase = xml.ParseElementAnyNS("FileBase", string.Empty);
            FileExtension = xml.ParseElementAnyNS("FileExtension", string.Empty);
            DtlxFilePath = xml.ParseElementAnyNS<string>("DtlxFilePath");
            TransferDirection = xml.ParseElementAnyNS<TransferDirectionType>("TransferDirection");
            SpecID = xml.ParseElementAnyNS("SpecID", string.Empty);
            SpecSchema = xml.ParseElementAnyNS("SpecSchema", string.Empty);
        }

        public void Log(GLogWriter writer)
        {
            writer.Log(Name, "Name");
            writer.Log(FilePath, "FilePath");
            writer.Log(FileBase, "FileBase");
            writer.Log(FileExtension, "FileExtension");
            writer.Log(DtlxFilePath, "DtlxFilePath");
            writer.Log(TransferDirection, "TransferDirection");
        }
    }
}
