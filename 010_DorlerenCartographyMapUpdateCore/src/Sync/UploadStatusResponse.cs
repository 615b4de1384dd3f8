/*
 * Carries an upload's status. Only Status and DetailedImportResult carry JSON names; the other
 * three properties are matched by their own names.
 */
using System.Net;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
	public class UploadStatusResponse
	{
		public HttpStatusCode ResponseCode { get; set; }

		public long DelayTime { get; set; }

		public string StatusUrl { get; set; } // The status URL to use

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("detailedImportResult")]
		public UploadDetailedImportResult DetailedImportResult { get; set; }
	}
}
