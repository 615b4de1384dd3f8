namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// Represents the Dorleren Device Interface XML DataType element.  It makes no assertion as to where the data file that this
    /// DataType represents is stored on the device, only that the device has a DataType that loosely corresponds to this type.
    /// </summary>
    [DataContract]
    public class DeviceDataType : IEquatable<DeviceDataType>
    {
        /// <summary>
        /// Data type names used to recognise the Connect IQ and WiFi types by Name.
        /// </summary>
        public const string WiFiConfiguration = "WiFiConfiguration";
        public const string IqWatchFace = "IQWatchFaces";
        public const string IqWidget = "IQWidgets";
        public const string IqWatchApp = "IQWatchApps";
        public const string IqDataField = "IQDataFields";
        public const string IqAppsConfiguration = "IQAppsConfiguration";

        /// <summary>
        /// Represents data that is outside the scope of the standard dorleren DataType element.  It can include
        /// vendor extension elements and their corresponding value.
        /// </summary>
        [DataContractAttribute]
        public class ExtensionDataType
        {
            /// <summary>
            /// The name of the extension.
            /// </summary>
            [DataMember]
            public string Name { get; private set; }

            /// <summary>
            /// A collection of the vendor extensions
            /// </summary>
            [DataMember]
            public Dictionary<string, string> Items { get; private set; }

            /// <summary>
            /// Items is stored by reference, so later changes by the caller show up here.
            /// </summary>
            public ExtensionDataType(string name, Dictionary<string, string> items)
            {
                this.Name = name;
                this.Items = items;
            }
        }

        /// <summary>
        /// The name of the DataType.
        /// </summary>
        [DataMember]
        private string m_name;

        /// <summary>
        /// The mount relative path.
        /// </summary>
        [DataMember]
        private string m_filePath;

        /// <summary>
        /// The base name of the source file.
        /// </summary>
        [DataMember]
        private string m_fileBase;

        /// <summary>
        /// The extension of the source file.
        /// </summary>
        [DataMember]
        private string m_fileExtension;

        /// <summary>
        /// The mount relative path to the dtlx xml file containing additional DataType
        /// information.
        /// </summary>
        [DataMember]
        private string m_dtlxFilePath;

        /// <summary>
        /// The direction of the data transfer
        /// </summary>
        [DataMember]
        private TransferDirectionType m_transferDirection;

        /// <summary>
        /// Extension data contained in the device xml.
        /// </summary>
        [DataMember]
        private ExtensionDataType m_extension;

        /// <summary>
        /// SpecID of the DataType.
        /// </summary>
        [DataMember]
        private string m_specID;

        /// <summary>
        /// the specification used to validate the data type.
        /// </summary>
        [DataMember]
        private string m_specSchema;

        /// <summary>
        /// The name of the DataType.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_name;
            }

            protected set
            {
                this.m_name = value;
            }
        }

        /// <summary>
        /// The mount-relative path.
        /// </summary>
        public string FilePath
        {
            get
            {
                return this.m_filePath;
            }

            protected set
            {
                // Leading and trailing slashes and backslashes are removed so paths compare the
                // same in Equals; for example "/Dorleren/Apps/" becomes "Dorleren/Apps". Null or
                // whitespace values are stored unchanged.
                this.m_filePath = string.IsNullOrWhiteSpace(value) ? value : value.Trim(new[] { '\\', '/' });
            }
        }

        /// <summary>
        /// The file base.
        /// </summary>
        public string FileBase
        {
            get
            {
                return this.m_fileBase;
            }

            protected set
            {
                this.m_fileBase = value;
            }
        }

        /// <summary>
        /// The file extension.
        /// </summary>
        public string FileExtension
        {
            get
            {
                return this.m_fileExtension;
            }

            protected set
            {
                this.m_fileExtension = value;
            }
        }

        /// <summary>
        /// The mount relative path to the dtlx xml file containing additional DataType information.
        /// </summary>
        public string DtlxFilePath
        {
            get
            {
                return this.m_dtlxFilePath;
            }

            protected set
            {
                this.m_dtlxFilePath = value;
            }
        }

        /// <summary>
        /// Transfer direction of the DataType.
        /// </summary>
        public TransferDirectionType TransferDirection
        {
            get
            {
                return this.m_transferDirection;
            }

            protected set
            {
                this.m_transferDirection = value;
            }
        }

        /// <summary>
        /// Vendor Extension data.
        /// </summary>
        public ExtensionDataType Extension
        {
            get
            {
                return this.m_extension;
            }

            protected set
            {
                this.m_extension = value;
            }
        }

        /// <summary>
        /// UUID of the Device Data Type
        /// </summary>
        public string SpecID
        {
            get
            {
                return this.m_specID;
            }

            protected set
            {
                this.m_specID = value;
            }
        }

        /// <summary>
        /// The specification schema used to validate the DataType
        /// </summary>
        public string SpecSchema
        {
            get
            {
                return this.m_specSchema;
            }

            protected set
            {
                this.m_specSchema = value;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the Device Type</param>
        /// <param name="filePath">Mount relative source file path</param>
        /// <param name="fileBase">Source file name base</param>
        /// <param name="fileExtension">Source file extension</param>
        /// <param name="dtlxFilePath">Mount relative path to dtlx xml file containing additional DataType information</param>
        /// <param name="transferDirection">Data transfer direction associated with this Device Type</param>
        /// <param name="specId">Spec ID</param>
        /// <param name="specSchema">Spec schema used to validate the data type.</param>
        /// <param name="extension">Vendor Extension data</param>
        public DeviceDataType(string name, string filePath, string fileBase, string fileExtension, string dtlxFilePath, TransferDirectionType transferDirection, string specId, string specSchema, ExtensionDataType extension = null)
        {
            // Setters run in the constructor, so FilePath is normalised here as well.
            this.Name = name;
            this.FilePath = filePath;
            this.FileBase = fileBase;
            this.FileExtension = fileExtension;
            this.DtlxFilePath = dtlxFilePath;
            this.TransferDirection = transferDirection;
            this.SpecID = specId;
            this.SpecSchema = specSchema;
            this.Extension = extension;
        }

        /// <summary>
        /// Checks for device data type equality using name, file path, and file extension.
        /// </summary>
        /// <param name="other">Object to compare.</param>
        /// <returns>Whether the other object is equal to this instance.</returns>
        public bool Equals(DeviceDataType other)
        {
            // Only Name, FilePath and FileExtension count; a null Name on this instance throws
            // NullReferenceException, while null FilePath or FileExtension values compare as equal. Comparison is ordinal and
            // case-sensitive.
            return other != null && this.Name.Equals(other.Name) && string.Equals(this.FilePath, other.FilePath) && string.Equals(this.FileExtension, other.FileExtension);
        }

        /// <summary>
        /// Hash code override that supports Object Linking in collections and dictionaries. 
        /// </summary>
        /// <returns>The object hash code</returns>
        public override int GetHashCode()
        {
            // Combines the same three fields as Equals, so equal instances hash alike; nulls add
            // 0. Overflow wraps in the default unchecked context.
            var retCode = 1;
            retCode = (31 * retCode) + (this.Name != null ? this.Name.GetHashCode() : 0);
            retCode = (31 * retCode) + (this.FilePath != null ? this.FilePath.GetHashCode() : 0);
            retCode = (31 * retCode) + (this.FileExtension != null ? this.FileExtension.GetHashCode() : 0);

            return retCode;
        }

        /// <summary>
        /// Checks for Equals compatibility.
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>Whether the object is equal to this instance</returns>
        public override bool Equals(object obj)
        {
            // A null or non-DeviceDataType argument gives false.
            return this.Equals(obj as DeviceDataType);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("DeviceDataType {");
            stringBuilder.AppendLine("    Name: " + this.Name);
            // Empty optional fields are left out; Name is always printed, even when null.
            if (!string.IsNullOrWhiteSpace(this.FilePath))
            {
                stringBuilder.AppendLine("    FilePath: " + this.FilePath);
            }

            if (!string.IsNullOrWhiteSpace(this.FileBase))
            {
                stringBuilder.AppendLine("    FileBase: " + this.FileBase);
            }

            if (!string.IsNullOrWhiteSpace(this.FileExtension))
            {
                stringBuilder.AppendLine("    FileExtension: " + this.FileExtension);
            }

            if (!string.IsNullOrWhiteSpace(this.DtlxFilePath))
            {
                stringBuilder.AppendLine("    DtlxFilePath: " + this.DtlxFilePath);
            }

            if (!string.IsNullOrWhiteSpace(this.SpecID))
            {
                stringBuilder.AppendLine("    SpecID: " + this.SpecID);
            }

            if (!string.IsNullOrWhiteSpace(this.SpecSchema))
            {
                stringBuilder.AppendLine("    SpecSchema: " + this.SpecSchema);
            }

            stringBuilder.AppendLine("}");
            return stringBuilder.ToString();
        }
    }
}
