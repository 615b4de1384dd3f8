#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

#endregion

namespace Dorleren.Cartography.MapUpdate.Device.Detection.DotNet
{
    /// <summary>
    ///     Loads device information from an XML file.
    /// </summary>
    public class DeviceXmlParser : IDeviceReader
    {
        private const string AppsXmlFileName = "Apps.xml";

        /// <summary>
        /// This name must match the data type Name in the device XML exactly, because
        /// Lookup.Contains uses the default string comparer.
        /// </summary>
        private const string IqAppsDataType = "IQApps";

        /// <summary>
        /// Element names are qualified by these namespaces. A file that uses a different namespace
        /// URI matches nothing and yields the defaults instead.
        /// </summary>
        private static readonly XNamespace DefaultNS = "http://www.dorleren.com/xmlschemas/DorlerenDevice/v2";
        private static readonly XNamespace DtlxNS = "http://www.dorleren.com/xmlschemas/DorlerenDeviceExtensions/DataTypeLocation/v1";

        private static readonly XNamespace DeviceXns = "http://www.dorleren.com/xmlschemas/DorlerenDeviceExtensions/v2";
        /// <summary>
        /// The older extension namespace, consulted only as a fallback for Ifix.
        /// </summary>
        private static readonly XNamespace DeviceXnsV1 = "http://www.dorleren.com/xmlschemas/DorlerenDeviceExtensions/v1";

        private static readonly XNamespace LangXns = "http://www.dorleren.com/xmlschemas/Language/v1";

        private static readonly XNamespace OEMDeviceXns = "http://www.dorleren.com/xmlschemas/DorlerenOEMDeviceExtensions/v1";

        private static readonly XNamespace SupportedLangXns = "http://www.dorleren.com/xmlschemas/SupportedDeviceLanguages/v1";

        private static readonly XNamespace IqAppsXns = "http://www.dorleren.com/xmlschemas/IqExt/v1";

        private readonly string m_appXmlPath;
        private readonly XElement m_rootElement;
        private readonly DeviceMountPoint.StorageType m_storageType;

        /// <summary>
        ///     Opens the file at the specified path and attempts to deserialize all properties from the device XML file.
        /// </summary>
        /// <param name="path">Path to the device XML file.</param>
        /// <param name="storageType">The storage type of the device.</param>
        public DeviceXmlParser(string path, DeviceMountPoint.StorageType storageType)
        {
            GAssert.ArgumentIsNotNull(() => path, "path");

            // The whole file is loaded and parsed once here. Malformed XML throws from the
            // constructor, and every getter afterwards reads only the in-memory tree.
            m_rootElement = XElement.Load(path);
            m_storageType = storageType;

            // Apps.xml is expected in the same folder as the device XML. GetDirectoryName returns
            // null or empty for a root or bare path, and in that case the apps path stays null.
            var parentFolderPath = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(parentFolderPath))
            {
                m_appXmlPath = Path.Combine(parentFolderPath, AppsXmlFileName);
            }
        }

        /// <summary>
        ///     Reads device enlement from a stream on instantiation.
        /// </summary>
        /// <param name="stream"><see cref="Stream" /> containing the device element from a Dorleren Device XML file.</param>
        /// <param name="storageType">The storage type of the device.</param>
        public DeviceXmlParser(Stream stream, DeviceMountPoint.StorageType storageType)
        {
            GAssert.ArgumentIsNotNull(() => stream, "stream");
            // The stream is read here but not disposed, so the caller keeps ownership of it.
            m_rootElement = XElement.Load(stream);
            m_storageType = storageType;
        }

        /// <summary>
        ///     Instantiate a DeviceXmlParser from an already parsed <see cref="XElement" />.
        /// </summary>
        /// <param name="rootElement">The root XML element for a Dorleren Device XML file.</param>
        public DeviceXmlParser(XElement rootElement)
        {
            GAssert.ArgumentIsNotNull(() => rootElement, "rootElement");

            m_rootElement = rootElement;
        }

        /// <summary>
        /// The parser holds no file handles after construction, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        ///     Returns the unit ID
        /// </summary>
        /// <returns>The unit ID</returns>
        public Int64 GetUnitID()
        {
            // A missing Id gives 0. Non-numeric text throws instead of returning 0. Parsing uses
            // the invariant culture, so the result does not depend on the machine's locale.
            var idElement = m_rootElement.Element(DefaultNS + "Id");
            if (idElement == null)
            {
                return 0;
            }
            return Convert.ToInt64(idElement.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     Returns the device type.
        /// </summary>
        /// <returns>The device type</returns>
        public UInt16 GetDeviceType()
        {
            // Device XML does not include device type.
            return 0;
        }

        /// <summary>
        ///     Returns the manufacturer ID
        /// </summary>
        /// <returns>the manufacturer ID</returns>
        public UInt16 GetManufacturerID()
        {
            // Device XML does not include manufacturer ID.
            return 0;
        }

        /// <summary>
        ///     Returns the device model. This is just the device description field.
        /// </summary>
        /// <returns>The device model string or an empty string if not available</returns>
        public string GetModel()
        {
            // Only the first Model element's Description is used. When it is absent the model is
            // reported as an empty string.
            var modelDescriptionElement =
                m_rootElement.Elements(DefaultNS + "Model").Elements(DefaultNS + "Description").FirstOrDefault();

            return modelDescriptionElement == null ? string.Empty : modelDescriptionElement.Value;
        }

        /// <summary>
        ///     Returns the the firmware product id software version
        /// </summary>
        /// <returns>An empty string if not present.</returns>
        public string GetFirmwarePartNumber()
        {
            var partNumberElement = m_rootElement.Elements(DefaultNS + "Model").Elements(DefaultNS + "PartNumber").FirstOrDefault();
            return partNumberElement == null ? string.Empty : partNumberElement.Value;
        }

        /// <summary>
        ///     Returns the firmware version
        /// </summary>
        /// <returns>The firmware version string or an empty string if not present.</returns>
        public string GetFirmwareVersion()
        {
            var swVersionElement = m_rootElement.Elements(DefaultNS + "Model").Elements(DefaultNS + "SoftwareVersion").FirstOrDefault();
            return swVersionElement == null ? string.Empty : swVersionElement.Value;
        }

        /// <summary>
        ///     Returns the first fix time.
        /// </summary>
        /// <returns>Unix time representing the first fix time.</returns>
        public long GetFirstFix()
        {
            // The v2 extension namespace is tried first, then v1, so devices that publish either
            // schema report a first fix. If neither is present the result is 0. For example,
            // <Ifix>1400000000</Ifix> returns 1400000000.
            var ifix = m_rootElement
                .Elements(DefaultNS + "Extensions")
                .Elements(DeviceXns + "DeviceExtension")
                .Elements(DeviceXns + "Ifix").FirstOrDefault();

            if (ifix == null)
            {
                ifix = m_rootElement
                    .Elements(DefaultNS + "Extensions")
                    .Elements(DeviceXnsV1 + "DeviceExtension")
                    .Elements(DeviceXnsV1 + "Ifix").FirstOrDefault();
            }

            return ifix == null ? 0 : Convert.ToInt64(ifix.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     Returns a list of voices currently installed on the unit.
        /// </summary>
        /// <returns>A list of voices currently installed on the unit or an empty list if no voices are installed.</returns>
        public ReadOnlyCollection<string> GetActiveVoices()
        {
            var extensions = m_rootElement.Elements(DefaultNS + "Extensions").Elements(DeviceXns + "DeviceExtension")
                .Elements(DeviceXns + "ActiveItem");

            // Only the first ActiveItem whose Name is exactly "Voice" (case-sensitive) is used.
            // Any later Voice items are ignored.
            var voiceNode = extensions.FirstOrDefault(el => "Voice".Equals(el.Element(DeviceXns + "Name").Value));

            if (voiceNode == null)
                return new List<string>().AsReadOnly();

            // Each BaseName under that item's Location elements becomes one voice entry, in
            // document order.
            var locations = voiceNode.Elements(DeviceXns + "Location").Elements(DeviceXns + "BaseName");

            var activeVoices = new List<string>();

            foreach (XElement element in locations)
            {
                activeVoices.Add(element.Value);
            }

            return new ReadOnlyCollection<string>(activeVoices);
        }

        public ReadOnlyCollection<string> GetUnlockCodes()
        {
            // Every Unlock element directly under the root contributes its text in document order.
            // Duplicates are kept.
            var elements = m_rootElement.Elements(DefaultNS + "Unlock");
            var codes = new List<string>();

            foreach (XElement eElement in elements)
            {
                codes.Add(eElement.Value);
            }

            return new ReadOnlyCollection<string>(codes);
        }

        /// <summary>
        ///     Returns the list of supported data types and their associated directories.
        /// </summary>
        /// <returns></returns>
        public ILookup<string, DeviceDataType> GetDataTypes()
        {
            var listOfItems = new List<DeviceDataType>();

            // A parser built from the XML alone only knows about mass storage mode. The constant
            // keeps that branch explicit, so data types that exist outside mass storage mode are
            // never reported.
            const bool inMassStorageMode = true; // all we have is a device XML. So exclude non mass storage data types.

            if (inMassStorageMode)
            {
                var dataTypes = m_rootElement.Elements(DefaultNS + "MassStorageMode").Elements(DefaultNS + "DataType");

                foreach (var dataType in dataTypes)
                {
                    var name = GetDataTypeName(dataType);

                    var files = dataType.Elements(DefaultNS + "File");

                    foreach (var file in files)
                    {
                        var path = GetDataTypePath(file);
                        var baseName = GetDataTypeBase(file);
                        var fileExtension = GetDataTypeExtension(file);
                        var dtlxPath = GetDataTypeDtlxPath(file);
                        var specIdentifier = GetDataTypeSpecID(file);
                        var specSchema = GetDataTypeSpecSchema(file);

                        var transferDirection = GetTransferDirection(file);

                        // The path and DTLX path stay null when their elements are missing, while
                        // the other text fields fall back to an empty string. Callers must check
                        // these two fields for null.
                        var deviceDataType = new DeviceDataType(name, path, baseName, fileExtension, dtlxPath, transferDirection, specIdentifier, specSchema, null);

                        listOfItems.Add(deviceDataType);
                    }
                }
            }

            // The lookup is keyed by the data type name. A DataType with several File children
            // therefore yields several entries under one key, and a DataType with no Name element
            // is grouped under the empty string.
            return listOfItems.ToLookup(x => x.Name);
        }

        /// <summary>
        /// Returns the list of files the device will accept to do updates.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DeviceUpdateFile> GetDeviceUpdateFiles()
        {
            var listOfItems = new List<DeviceUpdateFile>();

            // Only update files listed under MassStorageMode are returned, for the same reason as
            // in GetDataTypes.
            const bool inMassStorageMode = true; // all we have is a device XML. So exclude non mass storage data types.

            if (inMassStorageMode)
            {
                var updateFiles = m_rootElement.Elements(DefaultNS + "MassStorageMode").Elements(DefaultNS + "UpdateFile");

                foreach (var updateFile in updateFiles)
                {
                    var partNumber = GetUpdateFilePartNumber(updateFile);
                    var path = GetUpdateFilePath(updateFile);
                    var name = GetUpdateFileName(updateFile);
                    var majorVersion = GetUpdateFileMajorVersion(updateFile);
                    var minorVersion = GetUpdateFileMinorVersion(updateFile);

                    var deviceUpdateFile = new DeviceUpdateFile(partNumber, path, name, majorVersion, minorVersion);

                    listOfItems.Add(deviceUpdateFile);
                }
            }

            return listOfItems;
        }

        /// <summary>
        ///     Returns the language currently setup on the device.
        /// </summary>
        /// <returns>The language or an empty string if not present.</returns>
        public string GetActiveLanguage()
        {
            var languageElement =
                m_rootElement.Elements(DefaultNS + "Extensions").Elements(LangXns + "LanguageExtension").Elements(
                    LangXns + "Language").FirstOrDefault();
            // Only the first Language in the language extension is taken. An empty string means
            // the extension was absent.
            return languageElement == null ? string.Empty : languageElement.Value;
        }

        /// <summary>
        /// Return number of IQ applications that can be installed on this device.
        /// </summary>
        /// <returns>Zero if not present in the device XML.</returns>
        public int GetMaxIqApps()
        {
            var maxattribute = m_rootElement.Elements(DefaultNS + "Extensions").Elements(IqAppsXns + "IQAppExt")
                .Elements(IqAppsXns + "MaxApps").FirstOrDefault();
            // When MaxApps is absent the result is 0. Text that is present but not an integer
            // throws a FormatException.
            return maxattribute == null ? 0 : Convert.ToInt32(maxattribute.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Return number of IQ Applicaiton space in bytes from 1st Generation IQ Apps XML.
        /// </summary>
        /// <returns>The application space in bytes or zero if not present.</returns>
        public long GetMaxIqAppsBytes()
        {
            var maxappspace = m_rootElement.Elements(DefaultNS + "Extensions").Elements(IqAppsXns + "IQAppExt")
                .Elements(IqAppsXns + "AppSpace").FirstOrDefault();
            // When AppSpace is absent the result is 0. The value is a byte count, so it is parsed
            // as Int64 to allow sizes beyond Int32.
            return maxappspace == null ? 0 : Convert.ToInt64(maxappspace.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Determines whether the device management tool must explicitly delete files to make space for an update and for non sequential updates. Legacy devices need this.
        /// </summary>
        /// <returns>True for the older legacy firmware devices. False for devices that can handle sequential updates in sequential order and perform their own file clean-up.</returns>
        public bool RequiresExplicitFileDelete()
        {
            // Device.xml does not contain the requires-iles-deleted previously requested from GetCapabilities
            return false;
        }

        /// <summary>
        /// Determines whether the device is not properly curently configured. For example, Some legacy Tread Mill need a specific profile.txt copied first.
        /// </summary>
        /// <returns>True if not ready for an update.</returns>
        public bool IsSetupIncomplete()
        {
            // Device.xml does not contain the very old legacy firmware setup information.
            return false;
        }

        /// <summary>
        /// Returns the device xml as a string.
        /// </summary>
        public string GetDeviceXml()
        {
            // The whole root element is serialized again, including any changes made to the
            // XElement passed to the constructor.
            return m_rootElement.ToString();
        }

        public ReadOnlyCollection<OEMVolume> GetOEMVolumes()
        {
            var oemVolumes = new List<OEMVolume>();

            var volumes = m_rootElement.Elements(DefaultNS + "Extensions").Elements(OEMDeviceXns + "OEMDeviceExtension").
                Elements(OEMDeviceXns + "Volumes").Elements(OEMDeviceXns + "Volume");
            foreach (XElement volume in volumes)
            {
                // Volume attributes are matched by local name, ignoring both case and namespace,
                // so "Name", "name" and a prefixed "name" all match. The first match wins.
                var nameAttribute = volume.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, "name", StringComparison.InvariantCultureIgnoreCase));
                var name = nameAttribute != null ? nameAttribute.Value : string.Empty;

                var idAttribute = volume.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, "id", StringComparison.InvariantCultureIgnoreCase));
                // Missing numeric attributes become 0. A value that is present but not numeric, or
                // out of range for the target type, makes Convert throw. For example,
                // permissions="40000" overflows Int16.
                var uuid = idAttribute != null ? Convert.ToInt64(idAttribute.Value, CultureInfo.InvariantCulture) : 0;

                var freeSpaceAttribute = volume.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, "free_space", StringComparison.InvariantCultureIgnoreCase));
                var freeSpace = freeSpaceAttribute != null ? Convert.ToInt64(freeSpaceAttribute.Value, CultureInfo.InvariantCulture) : 0;

                var permissionsAttribute = volume.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, "permissions", StringComparison.InvariantCultureIgnoreCase));
                var permissions = permissionsAttribute != null ? Convert.ToInt16(permissionsAttribute.Value, CultureInfo.InvariantCulture) : (short)0;

                oemVolumes.Add(new OEMVolume(name, uuid, freeSpace, permissions));
            }

            return oemVolumes.AsReadOnly();
        }

        public ReadOnlyCollection<string> GetSupportedDeviceLanguages()
        {
            var lang = new List<string>();

            var supportedLangs = m_rootElement.Elements(DefaultNS + "Extensions").Elements(SupportedLangXns + "SupportedDeviceLanguages")
                .Elements(SupportedLangXns + "Language");
            foreach (XElement supportedLang in supportedLangs)
            {
                var id = supportedLang.Value;
                // Blank or whitespace-only language entries are skipped, so the list holds only
                // non-blank identifiers, kept in document order.
                if (!string.IsNullOrWhiteSpace(id))
                {
                    lang.Add(id);
                }
            }

            return lang.AsReadOnly();
        }

        /// <summary>
        /// Returns the storage type that the configured device is currently running in.  
        /// </summary>
        /// <returns>Storage type that the configured device is currently running in</returns>
        public DeviceMountPoint.StorageType GetStorageType()
        {
            return m_storageType;
        }

        /// <summary>
        /// Returns the installed IQ Collection on the device.
        /// </summary>
        /// <returns>An instance of IqCollection</returns>
        public IqCollection GetConnectIqCollection()
        {
            // Installed IQ apps are read from a file on the mounted drive, so any storage type
            // other than MassStorage yields the empty collection without touching the file system.
            // The XElement constructor leaves the storage type at its default value.
            if (m_storageType != DeviceMountPoint.StorageType.MassStorage)
            {
                return IqCollection.Empty;
            }

            var dataTypes = GetDataTypes();
            // Apps.xml is read only when the device lists the IQApps data type and the file sits
            // beside the device XML. Parsers built from a stream or an XElement never set the
            // path, and File.Exists returns false for a null path, so those parsers always return
            // the empty collection here.
            if (!dataTypes.Contains(IqAppsDataType) || !File.Exists(m_appXmlPath))
            {
                return IqCollection.Empty;
            }

            // The file is deserialized as an IqCollection data contract. Content that does not
            // match the contract makes ReadObject throw, and that exception reaches the caller.
            using (var fileStream = new FileStream(m_appXmlPath, FileMode.Open, FileAccess.Read))
            {
                var iqAppsReader =
                    new System.Runtime.Serialization.DataContractSerializer(typeof(IqCollection));
                return (IqCollection)iqAppsReader.ReadObject(fileStream);
            }
        }

        #region Private Static Functions

        private static string GetDataTypeSpecID(XElement file)
        {
            var specElement = file.Elements(DefaultNS + "Specification").Elements(DefaultNS + "Identifier").FirstOrDefault();

            if (specElement == null)
            {
                return string.Empty;
            }

            return specElement.Value;
        }

        private static string GetDataTypeSpecSchema(XElement file)
        {
            var specElement = file.Elements(DefaultNS + "Specification").Elements(DefaultNS + "Documentation").FirstOrDefault();

            if (specElement == null)
            {
                return string.Empty;
            }

            return specElement.Value;
        }

        private static string GetDataTypeName(XElement dataType)
        {
            var nameElement = dataType.Element(DefaultNS + "Name");
            return nameElement == null ? string.Empty : nameElement.Value;
        }

        private static string GetDataTypePath(XElement file)
        {
            var pathElement = file.Elements(DefaultNS + "Location").Elements(DefaultNS + "Path").FirstOrDefault();
            // Returns null rather than an empty string when the path is missing. DeviceDataType
            // receives this null unchanged.
            return pathElement == null ? null : pathElement.Value;
        }

        private static string GetDataTypeBase(XElement file)
        {
            var baseElement = file.Elements(DefaultNS + "Location").Elements(DefaultNS + "BaseName").FirstOrDefault();
            return baseElement == null ? string.Empty : baseElement.Value;
        }
        
        private static string GetDataTypeExtension(XElement file)
        {
            var extensionElement =
                file.Elements(DefaultNS + "Location").Elements(DefaultNS + "FileExtension").FirstOrDefault();
            return extensionElement == null ? string.Empty : extensionElement.Value;
        }

        private static string GetDataTypeDtlxPath(XElement file)
        {
            var extensionElement =
                file.Elements(DefaultNS + "Location").Elements(DefaultNS + "Extensions").Elements(DtlxNS + "DataTypeLocationExtension").
                    Elements(DtlxNS + "ExternalPath").FirstOrDefault();
            // The external path lives in the DataTypeLocation extension namespace nested under
            // Location/Extensions. It is null when absent.
            return extensionElement == null ? null : extensionElement.Value;
        }

        private static TransferDirectionType GetTransferDirection(XElement file)
        {
            var transferDirectionElement = file.Elements(DefaultNS + "TransferDirection").FirstOrDefault();

            if (transferDirectionElement == null)
                return TransferDirectionType.Unknown;

            // Direction names are compared ordinal and case-insensitively. Any unrecognised value,
            // like a missing element, maps to Unknown rather than throwing.
            if (transferDirectionElement.Value.Equals("InputToUnit", StringComparison.OrdinalIgnoreCase))
                return TransferDirectionType.InputToUnit;

            if (transferDirectionElement.Value.Equals("OutputFromUnit", StringComparison.OrdinalIgnoreCase))
                return TransferDirectionType.OutputFromUnit;

            if (transferDirectionElement.Value.Equals("InputOutput", StringComparison.OrdinalIgnoreCase))
                return TransferDirectionType.InputOutput;

            return TransferDirectionType.Unknown;
        }

        private static string GetUpdateFilePartNumber(XElement updateFile)
        {
            var partNumberElement = updateFile.Element(DefaultNS + "PartNumber");
            return partNumberElement == null ? string.Empty : partNumberElement.Value;
        }

        private static string GetUpdateFilePath(XElement updateFile)
        {
            var pathElement = updateFile.Element(DefaultNS + "Path");
            // Returns null when the path is missing, unlike the part number and file name, which
            // fall back to an empty string.
            return pathElement == null ? null : pathElement.Value;
        }

        private static string GetUpdateFileName(XElement updateFile)
        {
            var fileNameElement = updateFile.Element(DefaultNS + "FileName");
            return fileNameElement == null ? string.Empty : fileNameElement.Value;
        }

        private static int GetUpdateFileMajorVersion(XElement updateFile)
        {
            var majorVersionElement = updateFile.Elements(DefaultNS + "Version").Elements(DefaultNS + "Major").FirstOrDefault();
            // A missing Major element gives version 0. Non-numeric text throws.
            return majorVersionElement == null ? 0 : Convert.ToInt32(majorVersionElement.Value, CultureInfo.InvariantCulture);
        }

        private static int GetUpdateFileMinorVersion(XElement updateFile)
        {
            var minorVersionElement = updateFile.Elements(DefaultNS + "Version").Elements(DefaultNS + "Minor").FirstOrDefault();
            // A missing Minor element gives 0, so a file with no Version element at all reports
            // 0.0.
            return minorVersionElement == null ? 0 : Convert.ToInt32(minorVersionElement.Value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
