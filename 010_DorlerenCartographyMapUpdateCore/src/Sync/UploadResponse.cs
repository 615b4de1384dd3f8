using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    /// <summary>
    /// response from activity list upload
    /// </summary>
    public class UploadResponse
    {
        /// <summary>
        /// http response code
        /// </summary>
        public HttpStatusCode ResponseCode { get; set; }

        /// <summary>
        /// delay time in milliseconds
        /// </summary>
        public long DelayTime { get; set; }

        /// <summary>
        /// a URL that can be queried to monitor the status of the upload.
        /// </summary>
        public string StatusUrl { get; set; }

        /// <summary>
        /// detailed import result from data upload,
        /// provides information about which uploads were successful, which failed, etc.
        /// </summary>
        [JsonProperty("detailedImportResult")]
        public UploadDetailedImportResult DetailedImportResult { get; set; }
    }

    /// <summary>
    /// The detailed upload result from the server.
    /// </summary>
    public class UploadDetailedImportResult
    {
        /// <summary>
        /// Upload ID of the active upload.
        /// </summary>
        [JsonProperty("uploadId")]
        public long? UploadId { get; set; }

        /// <summary>
        /// user profile id (owner of this upload).
        /// </summary>
        [JsonProperty("owner")]
        public long? Owner { get; set; }

        /// <summary>
        /// server-computed overall processing time
        /// </summary>
        [JsonProperty("processingTime")]
        public long? ProcessingTime { get; set; }

        /// <summary>
        /// source of this upload, captured for development purposes
        /// </summary>
        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// File name processed.
        /// </summary>
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Outcomes that completed successfully.
        /// </summary>
        [JsonProperty("successes")]
        public List<UploadOutcome> Successes { get; set; }

        /// <summary>
        /// Outcomes with errors.
        /// </summary>
        [JsonProperty("failures")]
        public List<UploadOutcome> Failures { get; set; }
    }

    /// <summary>
    /// Server response to a process upload event.
    /// </summary>
    public class UploadOutcome
    {
        /// <summary>
        /// system assigned unique identifier.
        /// </summary>
        [JsonProperty("internalId")]
        public long? InternalId { get; set; }

        /// <summary>
        /// client assigned external identifier
        /// </summary>
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Messages returned by processing.
        /// </summary>
        [JsonProperty("messages")]
        public List<UploadMessage> Messages { get; set; }
    }

    /// <summary>
    /// Server message object.
    /// </summary>
    public class UploadMessage
    {
        /// <summary>
        /// Message content.
        /// </summary>
        [JsonProperty("content")]
        public string Content { get; set; }

        /// <summary>
        /// Message code.
        /// </summary>
        [JsonProperty("code")]
        public long Code { get; set; }
    }
}
