using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    /// <summary>
    /// response from plugin upload settings
    /// </summary>
    public class GetUnitUploadSettingsResponse
    {
        /// <summary>
        /// Authentication URL to be passed to the user prior to uploads if they need to authenticate.
        /// </summary>
        [JsonProperty("AuthenticationServiceUrl")]
        public string AuthenticationServiceUrl { get; set; }

        /// <summary>
        /// List of data types supported by a device or plugin.
        /// </summary>
        [JsonProperty("DataTypes")]
        public List<UploadSettingsDataType> DataTypes { get; set; }
    }

    /// <summary>
    /// A data type transmission scenario.
    /// </summary>
    public class UploadSettingsDataType
    {
        /// <summary>
        /// Name of the data type, for communication purposes to the user.
        /// </summary>
        [JsonProperty("DataTypeName")]
        public string DataTypeName { get; set; }

        /// <summary>
        /// Set of URLs that data type uploaded to on the server.
        /// </summary>
        [JsonProperty("UploadLocations")]
        public List<UploadSettingsUploadLocation> UploadLocations { get; set; }

        /// <summary>
        /// Expected locations of data, configured on the device and phone.
        /// </summary>
        [JsonProperty("ExpectedSources")]
        public List<UploadSettingsExpectedSource> ExpectedSources { get; set; }
    }

    /// <summary>
    /// Upload settings location.
    /// </summary>
    public class UploadSettingsUploadLocation
    {
        /// <summary>
        /// URL to upload.
        /// </summary>
        [JsonProperty("Url")]
        public string Url { get; set; }

        /// <summary>
        /// Whether or not authentication of any kind is required.
        /// </summary>
        [JsonProperty("RequiresAuthentication")]
        public bool RequiresAuthentication { get; set; }

        /// <summary>
        /// Whether or not user consent is required for this upload.
        /// </summary>
        [JsonProperty("RequiresUserConsent")]
        public bool RequiresUserConsent { get; set; }
    }

    /// <summary>
    /// An expected upload source.
    /// </summary>
    public class UploadSettingsExpectedSource
    {
        /// <summary>
        /// Base name to find, e.g. gpsavn
        /// </summary>
        [JsonProperty("BaseName")]
        public string BaseName { get; set; }

        /// <summary>
        /// File extension. 
        /// </summary>
        [JsonProperty("FileExtension")]
        public string FileExtension { get; set; }

        /// <summary>
        /// Path to the file, relative to the device root.
        /// </summary>
        [JsonProperty("Path")]
        public string Path { get; set; }

        /// <summary>
        /// Converts this upload setting to a data type expected source DTO.
        /// </summary>
        public CoreDeviceDataTypeDto ConvertToDataTypeDto()
        {
            // The label "ExpectedSource", the empty fifth argument and DeviceToServerOnly are
            // fixed. Every converted source is therefore upload-only, whatever the server sent.
            // Null Path, BaseName or FileExtension values pass through unchanged.
            return new CoreDeviceDataTypeDto("ExpectedSource", Path, BaseName, FileExtension, string.Empty, TransferDirectionType.Output);
        }
    }
}
