/*
 * Builds an IDeviceReader for an ANT device from its device.fit data. The stream either comes from
 * a search of the mount point through the device IO object or is passed in directly, and
 * DeviceFitParser parses it once. Right after parsing, the constructor renders a DorlerenDevice v2
 * XML document from the parsed data types, update files and heart-rate flag, and stores it as a
 * string for GetDeviceXml. The other queries return constructor-captured identity fields, values
 * read through the parser, or fixed empty or zero results. The reader holds the stream until
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Device.Detection.DotNet
{
    public class AntDeviceReader : IDeviceReader, IDisposable
    {
        /// <summary>
        /// Unit ID returned by GetUnitID and written to the XML Id element. It is taken from the
        /// identifier or passed directly to the stream constructor.
        /// </summary>
        private readonly UInt32 m_id;

        private readonly string m_model;
        private readonly UInt16 m_deviceType;
        private readonly UInt16 m_manufacturerID;

        private readonly DeviceMountPoint m_mountPoint;
        
        private readonly DeviceFitParser m_deviceFitParser;

        /// <summary>
        /// Serialized device XML, built once during construction and returned unchanged by
        /// GetDeviceXml.
        /// </summary>
        private String m_gdxmlString;

        /// <summary>
        /// Cache for GetDataTypes; stays null until the first call builds it.
        /// </summary>
        private ILookup<string, DeviceDataType> m_dataTypes;

        /// <summary>
        /// device.fit stream owned by this reader, including one handed to the stream constructor;
        /// Dispose releases it.
        /// </summary>
        private Stream m_stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="AntDeviceReader"/> class. 
        /// </summary>
        /// <param name="identifier">DeviceIdentifier of the ANT device</param>
        /// <param name="mountPoint">mount point at which the ANT device has been mounted</param>
        /// <param name="deviceIO">device io object</param>
        public AntDeviceReader(IDeviceIdentifier identifier, DeviceMountPoint mountPoint, IDeviceIO deviceIO)
        {
            GAssert.ArgumentIsNotNull(() => mountPoint, "mountPoint");
            GAssert.ArgumentIsNotNull(() => deviceIO, "deviceIO");

            m_id              = (UInt32)identifier.UnitID;
            m_manufacturerID  = identifier.ManufacturerID;
            m_deviceType      = identifier.DeviceType;
            // A null, empty or whitespace-only model from the identifier falls back to a fixed
            // placeholder description.
            m_model           = !string.IsNullOrWhiteSpace(identifier.Model) ? identifier.Model : "Unknown ANT Device";

            // Must be assigned before InitStream, which searches this mount point for the
            // device.fit file.
            m_mountPoint = mountPoint;
            InitStream(deviceIO);

            // The order is fixed: the parser needs the stream opened by InitStream, and
            // InitDorlerenDeviceXml reads everything through the parser.
            m_deviceFitParser = new DeviceFitParser(m_stream);
            InitDorlerenDeviceXml();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AntDeviceReader"/> class. 
        /// Public visibility for unit tests
        /// </summary>
        /// <param name="id">id of the ant device</param>
        /// <param name="friendlyName">friendly name</param>
        /// <param name="stream">stream containing the device.fit file</param>
        public AntDeviceReader(UInt32 id, string friendlyName, Stream stream)
        {
            GAssert.ArgumentIsNotNull(() => stream, "stream");

            m_stream = stream;

            m_deviceFitParser = new DeviceFitParser(m_stream);

            m_id              = id;
            // Unlike the mount-point constructor, manufacturer and device type come from the
            // parsed device.fit rather than from an identifier.
            m_manufacturerID  = m_deviceFitParser.ManufacturerID;
            m_deviceType      = m_deviceFitParser.DeviceType;
            m_model           = !string.IsNullOrWhiteSpace(friendlyName) ? friendlyName : "Unknown ANT Device";

            // m_id and m_model are already set here, because the XML builder reads them through
            // GetUnitID and GetModel.
            InitDorlerenDeviceXml();
        }

        /// <summary>
        /// Disposes the device.fit stream
        /// </summary>
        public void Dispose()
        {
            if (m_stream != null)
            {
                m_stream.Dispose();
            }
        }

        private void InitStream(IDeviceIO deviceIO)
        {
            string deviceDataTypeExtension = Constants.FitDataTypes[FitDataType.Device].FitName;
            // Finds files matching the FIT name of the device data type. If several match, only
            // the first one is opened.
            List<string> deviceFitLocations = deviceIO.EnumerateInternal(m_mountPoint, deviceDataTypeExtension, false, null).ToList();
            if (!deviceFitLocations.Any())
            {
                string msg = string.Format("Failed to read device {0}. Could not find a device.fit file.", m_id);
                GLog.Warning(msg);
                throw new IOException(msg);
            }

            m_stream = deviceIO.ReadFileInternal(m_mountPoint, deviceFitLocations.First(), null);
            // A null or zero-length stream counts as a missing file and throws IOException, so
            // construction fails instead of parsing nothing.
            if (m_stream == null || m_stream.Length == 0)
            {
                string msg = string.Format("Failed to read device {0}. Device.fit file is empty", m_id);
                GLog.Warning(msg);
                throw new IOException(msg);
            }
        }

        private void InitDorlerenDeviceXml()
        {
            XNamespace ns    = XNamespace.Get("http://www.dorleren.com/xmlschemas/DorlerenDevice/v2");
            XNamespace xmlns = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
            // The schemaLocation value pairs the namespace with its schema file, separated by a
            // space, as xsi:schemaLocation expects.
            XNamespace xml   = XNamespace.Get("http://www.dorleren.com/xmlschemas/DorlerenDevice/v2 http://www.dorleren.com/xmlschemas/DorlerenDevicev2.xsd");

            // Root element that declares the xsi prefix and carries the schemaLocation attribute.
            var device = new XElement(ns + "Device", new XAttribute(XNamespace.Xmlns + "xsi", xmlns), new XAttribute(xmlns + "schemaLocation", xml));

            var model = new XElement(ns + "Model");
            model.Add(new XElement(ns + "PartNumber", GetFirmwarePartNumber()));
            model.Add(new XElement(ns + "SoftwareVersion", GetFirmwareVersion()));
            model.Add(new XElement(ns + "Description", GetModel()));
            device.Add(model);

            // Invariant culture keeps the numeric ID free of locale-specific formatting.
            device.Add(new XElement(ns + "Id", GetUnitID().ToString(CultureInfo.InvariantCulture)));

            var massStorageMode = new XElement(ns + "MassStorageMode");

            // Each group from the parser becomes one DataType element, named by the group key.
            foreach (IGrouping<string, DeviceDataType> group in m_deviceFitParser.DataTypes)
            {
                var dataTypeNode = new XElement(ns + "DataType");
                dataTypeNode.Add(new XElement(ns + "Name", group.Key));

                // Overwritten for every entry in the group, so only the last entry's extension
                // counts. If that last entry has none, no Extensions element is written, even when
                // earlier entries had one.
                DeviceDataType.ExtensionDataType extension = null;
                foreach (DeviceDataType device_fit_dt in group)
                {
                    var file = new XElement(ns + "File");
                    if(!String.IsNullOrWhiteSpace(device_fit_dt.FileExtension))
                    {
                        // The identifier is upper-cased while the Location copy below keeps the
                        // original case; for example "fit" gives Identifier "FIT" and
                        // FileExtension "fit".
                        file.Add(new XElement(ns + "Specification",
                                              new XElement(ns + "Identifier", device_fit_dt.FileExtension.ToUpper())));
                    }

                    var location = new XElement(ns + "Location");
                    if (!String.IsNullOrWhiteSpace(device_fit_dt.FilePath))
                    {
                        location.Add(new XElement(ns + "Path", device_fit_dt.FilePath));
                    }
                    if (!String.IsNullOrWhiteSpace(device_fit_dt.FileBase))
                    {
                        location.Add(new XElement(ns + "BaseName", device_fit_dt.FileBase));
                    }
                    if (!String.IsNullOrWhiteSpace(device_fit_dt.FileExtension))
                    {
                        location.Add(new XElement(ns + "FileExtension", device_fit_dt.FileExtension));
                    }
                    // Location is attached only when at least one of path, base name or extension
                    // was present.
                    if(location.HasElements)
                    {
                        file.Add(location);
                    }
                    
                    // Transfer direction values other than these three add no TransferDirection
                    // element.
                    switch (device_fit_dt.TransferDirection)
                    {
                        case TransferDirectionType.InputToUnit:
                            file.Add(new XElement(ns + "TransferDirection", "InputToUnit"));
                            break;
                        case TransferDirectionType.InputOutput:
                            file.Add(new XElement(ns + "TransferDirection", "InputOutput"));
                            break;
                        case TransferDirectionType.OutputFromUnit:
                            file.Add(new XElement(ns + "TransferDirection", "OutputFromUnit"));
                            break;
                    }

                    extension = device_fit_dt.Extension;

                    // A File element is attached only if it has content; an entry with no
                    // extension, location or known direction leaves no File.
                    if(file.HasElements)
                    {
                        dataTypeNode.Add(file);
                    }
                }

                if(extension != null)
                {
                    XNamespace ns2 = XNamespace.Get("http://www.dorleren.com/xmlschemas/FitnessDeviceLimits/v1");
                    var extensionElement = new XElement(ns + "Extensions");

                    // The extension's Name becomes the limits element name, and each item key
                    // becomes a child element in the limits namespace. Keys must therefore be
                    // valid XML names, or XElement throws.
                    var limitsElement = new XElement(ns2 + extension.Name);
                    foreach (var kvp in extension.Items)
                    {
                        limitsElement.Add(new XElement(ns2 + kvp.Key, kvp.Value));
                    }

                    extensionElement.Add(limitsElement);
                    dataTypeNode.Add(extensionElement);
                }

                massStorageMode.Add(dataTypeNode);
            }
            
            // Write all updateFiles
            foreach (DeviceUpdateFile uf in m_deviceFitParser.UpdateFiles)
            {
                // Each parsed update file is written as a PartNumber plus a Version with separate
                // Major and Minor numbers.
                var updateNode     = new XElement(ns + "UpdateFile");

                updateNode.Add(new XElement(ns + "PartNumber", uf.PartNumber));

                var updateNodeVersion = new XElement(ns + "Version");
                updateNodeVersion.Add(new XElement(ns + "Major", uf.MajorVersion));
                updateNodeVersion.Add(new XElement(ns + "Minor", uf.MinorVersion));

                updateNode.Add(updateNodeVersion);
                
                massStorageMode.Add(updateNode);
            }

            // MassStorageMode is left out entirely when there are neither data types nor update
            // files.
            if (massStorageMode.HasElements)
            {
                device.Add(massStorageMode);                
            }

            // A heart-rate monitor is signalled only by a VivoExt HR element with value "T";
            // without one, no device-level Extensions element is written.
            if (m_deviceFitParser.HasHeartRateMonitor)
            {
                XElement extensionNode = new XElement(ns + "Extensions");
                XNamespace vivoNs      = XNamespace.Get("http://www.dorleren.com/xmlschemas/VivoExt/v1");

                XElement vivoExtension = new XElement(vivoNs + "VivoExt");
                vivoExtension.Add(new XElement(vivoNs + "HR", "T"));
                
                extensionNode.Add(vivoExtension);
                device.Add(extensionNode);
            }

            var doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), device);
            
            // A plain StringWriter reports UTF-16, and XDocument.Save would then write
            // encoding="utf-16" in the declaration. This writer makes the declaration say utf-8,
            // matching the XDeclaration.
            var stringWriter = new Utf8StringWriter();
            doc.Save(stringWriter);
            m_gdxmlString = stringWriter.ToString();
        }

        #region IDataSourceReader Members

        /// <summary>
        /// Gets the unit ID.
        /// </summary>
        public Int64 GetUnitID()
        {
            return m_id;
        }

        // get type of device
        public UInt16 GetDeviceType()
        {
            return m_deviceType;
        }

        // get the device manufacturer id
        public UInt16 GetManufacturerID()
        {
            return m_manufacturerID;
        }

        /// <summary>
        /// Gets the model name.
        /// </summary>
        public string GetModel()
        {
            return m_model;
        }

        /// <summary>
        /// Gets the firmware part number.
        /// </summary>
        public string GetFirmwarePartNumber()
        {
            return m_deviceFitParser.SoftwarePartNumber;
        }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        public string GetFirmwareVersion()
        {
            return m_deviceFitParser.SoftwareVersion;
        }

        /// <summary>
        /// Gets the UTC timestamp of the device's first time fix
        /// </summary>
        /// <returns>always returns the epoch timestamp, the first fix is unknown</returns>
        public Int64 GetFirstFix()
        {
            return 0;
        }

        // Dorleren.xml om DorlerenDevice will be different from a real device, but that should not be a problem...
        public string GetDeviceXml()
        {
            return m_gdxmlString;
        }

        // voices are not support for ANT devices
        public ReadOnlyCollection<string> GetActiveVoices()
        {
            return new List<string>().AsReadOnly();
        }

        /// <summary>
        /// do not support unlock codes yet
        /// </summary>
        public ReadOnlyCollection<string> GetUnlockCodes()
        {
            return new List<string>().AsReadOnly();
        }

        /// <summary>
        /// Returns what data types are supported by the device described by this object. <see cref="IDeviceReader.GetDataTypes"/>
        /// </summary>
        public ILookup<string, DeviceDataType> GetDataTypes()
        {
            // Later calls return the same cached lookup instead of rebuilding it from the parser.
            if (m_dataTypes != null)
            {
                return m_dataTypes;
            }

            var retVal = new List<DeviceDataType>();

            foreach (var group in m_deviceFitParser.DataTypes)
            {
                // Each entry is copied with its name passed for both of the first two constructor
                // arguments and empty strings for the next three. Transfer direction, spec ID,
                // schema and extension are kept.
                retVal.AddRange(group.Select(x => new DeviceDataType(x.Name, x.Name, string.Empty, string.Empty, string.Empty,x.TransferDirection, x.SpecID, x.SpecSchema, x.Extension)));
            }

            // Entries that share a name are grouped under one key of the lookup.
            m_dataTypes = retVal.ToLookup(x => x.Name);

            return m_dataTypes;
        }

        public IEnumerable<DeviceUpdateFile> GetDeviceUpdateFiles()
        {
            // Returns the parser's collection directly, the same one serialized into the
            // UpdateFile elements.
            return m_deviceFitParser.UpdateFiles;
        }

        public string GetActiveLanguage()
        {
            // no language
            return String.Empty;
        }

        /// <summary>
        /// No IqApps on the devices supported by this reader
        /// </summary>
        public int GetMaxIqApps()
        {
            return 0;
        }

        /// <summary>
        /// No IqApps on the devices supported by this reader
        /// </summary>
        public long GetMaxIqAppsBytes()
        {
            return 0;
        }

        public bool RequiresExplicitFileDelete()
        {
            return m_deviceFitParser.RequiresExplicitFileDelete;
        }

        public bool IsSetupIncomplete()
        {
            return m_deviceFitParser.IsSetupIncomplete;
        }

        /// <summary><see cref="IDeviceReader.GetOEMVolumes"/></summary>
        public ReadOnlyCollection<OEMVolume> GetOEMVolumes()
        {
            return new List<OEMVolume>().AsReadOnly();
        }

        public ReadOnlyCollection<string> GetSupportedDeviceLanguages()
        {
            return new List<string>().AsReadOnly();
        }

        public DeviceMountPoint.StorageType GetStorageType()
        {
            // Always AntFS, whichever constructor built the reader.
            return DeviceMountPoint.StorageType.AntFS;
        }
        
        public IqCollection GetConnectIqCollection()
        {
            return IqCollection.Empty;
        }

        #endregion

        /// <summary>
        /// StringWriter whose reported Encoding is UTF-8; it is used only so the serialized XML
        /// declaration names utf-8.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
