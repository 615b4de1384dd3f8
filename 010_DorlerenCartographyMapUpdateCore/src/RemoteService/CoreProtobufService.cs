/*
 * Turns the application's device, update, account and event-reporting operations into
 * protobuf-over-HTTP POST calls to one remote API, and maps the replies back into Core objects. A
 * public method builds a locale-bearing Client and unit descriptors from a CoreDevice, then hands
 * a request DTO to a private Request* helper. That helper forms the endpoint from
 * CoreOverride.OmtBaseUrl and sends it through one of the two static ProtoRequest overloads, which
 * serialize, post, retry and wrap WebException in CoreWebException. Replies are copied field by
 * field into Core types, and null strings usually become empty ones. Map updates take two round
 * trips: a listing of updates, then download details for each non-purchase update, which fill in
 * install locations, hosts, content and files. Event reports are sent in a single attempt with a
 * longer timeout, and their network failures are logged and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Globalization;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Customer;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.GCS;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.SoftwareUpdate;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit;
using Duration = Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.CoreDuration;

namespace Dorleren.Cartography.MapUpdate.CoreService.RemoteService {
	/// <summary>
	/// Container class that provides methods for sending messages using
	/// the x-protobuf pattern over a WebRequest
	/// </summary>
	internal class CoreProtobufService {
		#region Constants

		/// <summary>
		/// Equals 4 × 1024 × 1024 bytes. It is read only when an analytic-event request fails to
		/// send: a payload of 4,194,305 bytes or more is then reported as sent instead of raising
		/// an error.
		/// </summary>
		private const int MaxProtoRequestSize = 4194304; // 4 megabytes

		#endregion

		#region Static Fields

		private static bool? s_allowPartialMapResults;

		#endregion

		#region CoreGcsService Methods

		/// <summary>
		/// Joins the returned byte segments, in the order the server sent them, into one array, so
		/// segments of 10 and 20 bytes give a 30-byte result. A missing reply or an empty segment
		/// list logs a warning and returns null.
		/// </summary>
		public byte[] GetEphemerisData(CoreDevice device)
		{
			using (var scope = new GLogScope())
			{
				scope.Log(device.UnitId, "device");
				GAssert.ArgumentIsNotNull(() => device, "device");

				// The locale comes from the current culture's name, while most other calls use the
				// configured client language through MakeClient().
				var client = MakeClient(GCulture.GetCurrentCulture().Name);
				var basicUnit = MakeBasicUnit(device);

				var response = RequestGetEphemerisData(client, basicUnit, device);
				if (response != null && response.Data != null && response.Data.Any())
				{
					using (var ms = new MemoryStream())
					{
						// Each segment is written whole at the stream's current position, so the
						// output order matches the list order.
						response.Data.ForEach(x => ms.Write(x, 0, x.Length));
						return ms.ToArray();
					}
				}

				GLog.Warning("No ephemeris data returned.");

				return null;
			}
		}

		/// <summary>
		/// Posts with the generic ProtoRequest defaults of three attempts and a 30-second timeout.
		/// A 204 reply reaches the caller as a null response, which GetEphemerisData treats as no
		/// data.
		/// </summary>
		private EphemerisResponse RequestGetEphemerisData(Client client, BasicUnitInfo basicUnit, CoreDevice device)
		{
			var request = new EphemerisRequest();
			request.ClientInfo = client;
			request.BasicUnitInfo = basicUnit;
			request.NumberOfSegmentsToRequest = 28;
			request.Provider = "";

			var address = GetCommandAddress("EphemerisService/GetEphemerisData");
			return ProtoRequest<EphemerisResponse>(address, request);
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Sends a request whose reply body is ignored, and returns true only when the attempt gets
		/// HTTP 200. The request is serialized inside the lambda, so every attempt the retry helper
		/// makes posts a fresh copy. The timeout is in milliseconds and applies to each attempt.
		/// </summary>
		public static bool ProtoRequest(string address, object request, int maxAttempts = 3, int timeout = 30000) {
			Func<int, bool> action = attempt => {
				GLog.Info("Performing Protobuf request: {0}", address);
				byte[] data;
				using (var reqStream = new MemoryStream()) {
					// The request is serialized into a byte array first so that ContentLength is
					// known before the request stream is opened.
					ProtoBuf.Serializer.NonGeneric.Serialize(reqStream, request);
					data = reqStream.ToArray();
					reqStream.Close();
				}

				var webRequest = WebUtilities.CreateRequest(address);
				webRequest.Method = "POST";
				webRequest.ContentLength = data.Length;
				webRequest.ContentType = "application/x-protobuf";
				webRequest.Timeout = timeout;

				bool didSucceed = false;
				try {
					using (var reqStream = webRequest.GetRequestStream()) {
						reqStream.Write(data, 0, data.Length);
						reqStream.Flush();
						reqStream.Close();
					}

					using (var response = (HttpWebResponse) webRequest.GetResponse()) {
						// GetResponse throws WebException for error statuses, so reaching this
						// point means a success code. Any success status other than 200, such as
						// 204, still yields false.
						didSucceed = (response != null && response.StatusCode == HttpStatusCode.OK);
						response.Close();
					}
				}
				catch (WebException) {
					// Only an analytic-event payload larger than MaxProtoRequestSize is forgiven:
					// it is logged and counted as succeeded. Every other WebException is rethrown
					// to the retry helper.
					if (data.Length > MaxProtoRequestSize && request is ExpressAnalyticEventRequest) {
						GLog.Info("Unable to send proto request, object too large.");
						GLog.Info("Request size: {0}", data.Length);
						didSucceed = true;
					}
					else {
						throw;
					}
				}
				finally {
					try {
						// Abort releases the connection whether the attempt succeeded or failed. A
						// WebException raised by Abort itself is ignored.
						webRequest.Abort();
					}
					catch (WebException) {
						// Don't swallow errors here
					}
				}

				return didSucceed;
			};

			try {
				// The attempt count, the address and RetryAbortCondition are passed to
				// AttemptWithRetryDelay. A WebException that escapes it is wrapped in
				// CoreWebException, so callers catch only that type.
				return action.AttemptWithRetryDelay(maxAttempts, address, RetryAbortCondition);
			}
			catch (WebException ex) {
				throw new CoreWebException(ex);
			}
		}

		/// <summary>
		/// Wraps access to proto buff services for customer centric data that only has a response.
		/// </summary>
		/// <param name="address">predefined endpoint.</param>
		/// <param name="request">data that will be accessed by affiliate service.</param>
		/// <param name="maxAttempts">defaults to 3</param>
		/// <returns>the remote service's response</returns>
		public static T ProtoRequest<T>(string address, object request, int maxAttempts = 3) {
			// Unlike the bool overload, this one deserializes the reply body into T. It uses a
			// fixed 30-second timeout and the application/octet-stream content type.
			Func<int, T> action = attempt =>
			{
				GLog.Info("Performing Protobuf request: {0}", address);
				byte[] data;
				using (var reqStream = new MemoryStream())
				{
					ProtoBuf.Serializer.NonGeneric.Serialize(reqStream, request);
					data = reqStream.ToArray();
					reqStream.Close();
				}

				var webRequest = WebUtilities.CreateRequest(address);
				webRequest.Method = "POST";
				webRequest.ContentLength = data.Length;
				webRequest.ContentType = "application/octet-stream";
				webRequest.Timeout = 30000;

				T response = default(T);
				try
				{
					using (var reqStream = webRequest.GetRequestStream())
					{
						reqStream.Write(data, 0, data.Length);
						reqStream.Flush();
						reqStream.Close();
					}

					using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
					{
						// A 204 No Content reply skips deserialization and leaves default(T).
						// Several Request* helpers turn that into a CoreWebException.
						if (httpResponse != null && httpResponse.StatusCode != HttpStatusCode.NoContent)
						{
							using (Stream responseStream = httpResponse.GetResponseStream())
							{
								response = ProtoBuf.Serializer.Deserialize<T>(responseStream);
								responseStream.Flush();
								responseStream.Close();
							}
						}
						httpResponse.Close();
					}
				}
				catch (WebException ex)
				{
					// Status 555 carries a protobuf CustomServerError body. Its message, exception
					// message and exception type are copied onto a CoreWebException. That
					// exception is not a WebException, so the outer catch does not wrap it a
					// second time, and RetryAbortCondition treats a CoreWebException with status
					// 555 as not worth retrying.
					HttpWebResponse httpResponse = (HttpWebResponse) ex.Response;
					if (httpResponse != null && httpResponse.StatusCode == (HttpStatusCode) 555)
					{
						GLog.Warning("Custom server error 555 encountered.");
						using (Stream responseStream = httpResponse.GetResponseStream())
						{
							var customError = ProtoBuf.Serializer.Deserialize<CustomServerError>(responseStream);
							responseStream.Flush();
							responseStream.Close();

							throw new CoreWebException(ex)
							{
								CustomServerMessage = customError.CustomServerErrorMessage,
								ServerExceptionMessage = customError.ExceptionMessage,
								ServerExceptionType = customError.ExceptionType
							};
						}
					}

					// Every other web error, including one with no HTTP response such as a
					// timeout, goes to the retry helper unchanged.
					throw;
				}
				finally
				{
					try
					{
						webRequest.Abort();
					}
					catch (WebException)
					{
						// Don't swallow errors here
					}
				}

				return response;
			};

			try
			{
				return action.AttemptWithRetryDelay(maxAttempts, address, RetryAbortCondition);
			}
			catch (WebException ex)
			{
				throw new CoreWebException(ex);
			}
		}

		/// <summary>
		/// Chooses by the exception's exact runtime type name, so a subclass of WebException or
		/// CoreWebException falls to the default branch and returns false. For example, a
		/// WebException carrying a 500 or 501 response returns true, while one carrying a 404
		/// response or no response at all returns false.
		/// </summary>
		private static bool RetryAbortCondition(Exception ex) {
			switch (ex.GetType().Name) {
				case "CoreWebException":
					// 555 is a custom status code indicating the server knows about the exception. It would be redundant to retry.
					return ((CoreWebException) ex).HttpStatusCode == 555;

				case "WebException":
					var webEx = (WebException) ex;
					// 500 or 501 are status codes that may never recover, and retrying would just be a waste.
					var response = webEx.Response as HttpWebResponse;
					return (response != null && (response.StatusCode == HttpStatusCode.InternalServerError ||
					                             response.StatusCode == HttpStatusCode.NotImplemented));

				default:
					return false;
			}
		}

		#endregion

		#region Methods

		internal CoreProtobufService() {
		}

		/// <summary>
		/// Returns null when there is no reply, when the version number is empty, or when the file
		/// URL is missing or blank. Otherwise it returns an update built by
		/// CreateApplicationUpdate.
		/// </summary>
		public CoreApplicationUpdate GetApplicationUpdate(string currentVersion, string appName)
		{
			using (var scope = new GLogScope())
			{
				scope.Log(currentVersion, "currentVersion");

				CoreApplicationUpdate coreResult = null;

				var client = MakeClient();
				var response = RequestApplicationUpdate(client, appName, currentVersion);

				// Null, empty or indicating there's no update is all the same -- no update data present
				if (response == null || String.IsNullOrEmpty(response.VersionNumber) || response.FileUrl == null ||
				    String.IsNullOrWhiteSpace(response.FileUrl.Url))
				{
					return null;
				}

				coreResult = CreateApplicationUpdate(appName, response);
				return coreResult;
			}
		}

		/// <summary>
		/// Sends the device's XML description rather than unit descriptors. A null reply or a null
		/// option list gives an empty list, and each server option becomes exactly one
		/// CoreSoftwareUpdate in server order.
		/// </summary>
		public List<CoreSoftwareUpdate> GetSoftwareUpdates(CoreDevice device)
		{
			using (var scope = new GLogScope())
			{
				scope.Log(device.UnitId, "UnitId");

				var updates = new List<CoreSoftwareUpdate>();

				var client = MakeClient();
				var deviceXml = device.DorlerenDeviceXmlText;
				var response = RequestAllSoftwareUpdates(deviceXml, client);
				if (response == null)
				{
					return updates;
				}

				var serverUpdates = response.SoftwareUpdateOptions ?? new List<SoftwareUpdateOption>();
				serverUpdates.ForEach(x => updates.Add(CreateSoftwareUpdate(device, x)));

				return updates;
			}
		}

		/// <summary>
		/// Lists the device's updates, saves any auto-check settings on the device, and turns each
		/// update into a CoreMapUpdate. PurchaseNow updates are kept with basic info only. Every
		/// other type needs a second call for download details, and that call needs the full unit
		/// descriptor built up front.
		/// </summary>
		public List<CoreMapUpdate> GetMapUpdates(CoreDevice device, bool isUserInitiated)
		{
			using (var scope = new GLogScope())
			{
				scope.Log(device.UnitId, "UnitId");
				scope.Log(isUserInitiated, "isUserInitiated");

				var coreResults = new List<CoreMapUpdate>();

				var basicUnit = MakeBasicUnit(device);
				var fullUnit = MakeFullUnit(device);

				var client = MakeClient();
				var response = RequestPreloadedMapUpdates(basicUnit, client, isUserInitiated);
				// RequestPreloadedMapUpdates throws on a null reply, so response is non-null here.
				// A missing DisableChecksUntil is passed as DateTime.MinValue, and the day count
				// becomes a TimeSpan, so 7 gives seven days.
				var autoSettings = response.AutoCheckSettings;
				if (autoSettings != null) {
					device.SetMapUpdateAutoCheckSettings(
						autoSettings.IsAutoCheckEnabled,
						autoSettings.DisableChecksUntil ?? DateTime.MinValue,
						TimeSpan.FromDays(autoSettings.MinimumDaysBetweenChecks));
				}

				Exception firstResultError = null;
				// A null update list is treated as empty, which returns an empty result without
				// raising an error.
				var updates = response.MapUpdates ?? new List<MapUpdateInfo>();
				foreach (var protoUpdate in updates) {
					//Build a single CoreMapUpdate with the default Map Product data
					var coreResult = new CoreMapUpdate();
					FillMapUpdateBasicInfo(coreResult, device, protoUpdate);

					//If this is a nonstandard update type, keep the CoreMapUpdate
					switch (protoUpdate.UpdateType) {
						case MapUpdateType.PurchaseNow:
							coreResults.Add(coreResult);
							break;

						default:
							DownloadDetailsResponse detailsResponse;
							try {
								detailsResponse = RequestDownloadDetails(fullUnit, client, protoUpdate.PartNumber);
								FillMapUpdateDetails(coreResult, device, detailsResponse);
							}
							catch (Exception ex) {
							    GLog.Error("Failed to get download details for update: {0}-{1}-{2}", protoUpdate.ProductGroup, protoUpdate.MajorVersion, protoUpdate.MinorVersion);
								// When partial results are allowed, a failed update is logged and
								// skipped, and the most recent failure is remembered. Otherwise
								// the first failure aborts the whole call.
								if (CoreOverride.AllowPartialMapResults)
								{
									firstResultError = ex;
									continue;
								}
								throw;
							}
							coreResults.Add(coreResult);
							break;
					}
				}

				// Partial mode still fails when nothing succeeded: if every update failed, the
				// remembered error is wrapped in CoreException. A server list with no updates
				// returns an empty list.
				if (!coreResults.Any() && firstResultError != null) {
					throw new CoreException(firstResultError);
				}


				return coreResults;
			}
		}

		/// <summary>
		/// Fetches download details for an update that is already listed and fills them into the
		/// same object, using the device found by the update's UnitId. The assertion rejects
		/// purchasable updates, which have no details to fetch.
		/// </summary>
		public void RetrieveMapUpdateDetails(CoreMapUpdate mapUpdate)
		{
			using (var scope = new GLogScope())
			{
				GAssert.IsFalse(() => mapUpdate.MapUpdateType == CoreMapUpdateType.Purchasable,
					"Do not try to get details of purchasable maps.");

				var device = CoreDeviceManager.Instance.GetDevice(mapUpdate.UnitId);
				var fullUnit = MakeFullUnit(device);
				var client = MakeClient();
				var response = RequestDownloadDetails(fullUnit, client, mapUpdate.PartNumber);
				FillMapUpdateDetails(mapUpdate, device, response);
			}
		}

		/// <summary>
		/// Asks the server to activate an update for the chosen part number plus every additional
		/// content part under it, and returns the unlocks it sends back. A part number is required
		/// unless the update installs only to the computer.
		/// </summary>
		public List<CoreUnlockDto> ActivateMapUpdate(CoreDevice device, CoreMapUpdate update, string partNumber = null) {
			using (var scope = new GLogScope())
			{
				//If this is an update that requires an install location, ensure there is content selected
				if (update.SupportedInstallLocations != CoreInstallLocations.Computer && String.IsNullOrEmpty(partNumber)) {
					throw new ArgumentException("part number can not be empty for non-computer-only updates");
				}

				scope.Log(update.Key, "UpdateKey");
				scope.Log(partNumber, "PartNumber");

				var fullUnit = MakeFullUnit(device);
				var client = MakeClient();
				// Rebuilds the server's update descriptor from the Core update. MapUpdateType is
				// cast by numeric value, so the Core and server enums must keep matching values.
				var updateInfo = new MapUpdateInfo() {
					DisplayName = update.DisplayName,
					EulaUrl = update.EulaUrl,
					IsReinstall = update.IsReinstall,
					MajorVersion = update.Version.MajorPart,
					MinorVersion = update.Version.MinorPart,
					PartNumber = update.PartNumber,
					ProductGroup = update.GroupCode,
					ProductKey = update.ProductKey,
					UpdateType = (MapUpdateType)update.MapUpdateType,
				};

				var partNumbers = new List<string>();
				CoreContentDto content = null;
				// With no part number, the request carries an empty list and no file unlocks are
				// read back.
				if (!string.IsNullOrEmpty(partNumber)) {
					partNumbers.Add(partNumber);
					//Get the content associated with this part number, and add the additional content to the request
					content = update.AvailableContent.FirstOrDefault(x => x.PartNumber.EqualsIgnoreCase(partNumber));
					if (content != null) {
						content.AdditionalContent.ForEach(x => partNumbers.Add(x.PartNumber));
					}
				}

				var response = RequestActivateMapUpdate(fullUnit, client, updateInfo, partNumbers);
				var unlocks = new List<CoreUnlockDto>();
				// The primary unlock is keyed to partNumber, or to an empty string when none was
				// given. Its Gma bytes are cloned so the result does not share the response's
				// array.
				if (response.PrimaryUnlock != null || response.PrimaryGma != null) {
					var unlock = new CoreUnlockDto { 
						PartNumber = partNumber ?? String.Empty, 
						UnlockCode = response.PrimaryUnlock,
						Gma = (byte[])response.PrimaryGma?.Clone()
					};
					unlocks.Add(unlock);
				}

				if (content != null) {
					var unlockInfos = response.FileUnlocks ?? new List<FileUnlockInfo>();
					foreach (var unlockInfo in unlockInfos) {
						// This match is exact, unlike the case-insensitive lookup above. A file
						// unlock whose part number is not an additional content item of the
						// selected content is skipped, and so is one with neither an unlock code
						// nor Gma bytes.
						var subContent = content.AdditionalContent.FirstOrDefault(x => x.PartNumber == unlockInfo.PartNumber);
						if (subContent == null) continue;
						
						if (unlockInfo.Unlock != null || unlockInfo.Gma != null) {
							var unlock = new CoreUnlockDto {
								PartNumber = unlockInfo.PartNumber ?? String.Empty,
								UnlockCode = unlockInfo.Unlock ?? String.Empty,
								Gma = (byte[])unlockInfo.Gma?.Clone()
							};
							unlocks.Add(unlock);
						}
					}
				}

				return unlocks;
			}
		}

		/// <summary>
		/// Fetches display info, downloads the device graphic into a DeviceImages folder under
		/// program data, and returns a new CoreDevice built from device with the extended details
		/// set. Returns null when the server sends no reply.
		/// </summary>
		public CoreDevice GetExtendedDeviceDetails(CoreDevice device) {
			using (var scope = new GLogScope()) {
				scope.Log(device.UnitId, "UnitId");

				var basicUnit = MakeBasicUnit(device);
				var client = MakeClient();
				var response = RequestUnitDisplayInfo(basicUnit, client);
				if (response == null) {
					GLog.Warning("RequestUnitDisplayInfo returned no result.");
					return null;
				}

				var url = response.GraphicUrl ?? String.Empty;
				var extension = Path.GetExtension(url);
				// The graphic is named after the unit id plus the extension of the URL, so a URL
				// ending in ".png" for unit 42 gives "42.png".
				var fileName = $"{device.UnitId}{extension}";
				var graphicFolder = GPath.MakeProgramDataPath("DeviceImages");
				string graphicFile = GPath.SafeCombine(graphicFolder, fileName);
				// The folder is created before any download is tried, even when there is no URL.
				GDirectory.EnsureExists(PathType.Directory, graphicFolder);
				if (!String.IsNullOrEmpty(url)) {
					scope.Log("Downloading unit graphic from url: {0}", url);
					try {
						GWeb.DownloadFile(url, graphicFile, 20000);
					}
					catch (Exception ex) {
						GLog.Warning("Download of unit graphic failed:");
						GLog.Warning(ex);
						graphicFile = String.Empty;
					}
				}
				else {
					scope.Log("No graphic url provided for download.");
					graphicFile = String.Empty;
				}

				var expansionType = response.ExpansionType;
				var marketSegment = response.DeviceType;
				var storageLocation = response.MapStorageLocation;
				var serialNumber = response.SerialNumber ?? String.Empty;
				var supportPageUrl = response.SupportPageUrl ?? String.Empty;
				var model = response.DeviceModel ?? String.Empty;
				var coreResult = new CoreDevice(device);
				// Expansion type, market segment and storage location are cast by numeric value
				// from the server enums, so those values must stay aligned.
				coreResult.SetExtendedDetails(serialNumber, graphicFile, (CoreExpansionSlotType)expansionType, (CoreMarketSegment)marketSegment, (CoreMapStorageLocation)storageLocation, supportPageUrl, model);
				return coreResult;
			}
		}

		/// <summary>
		/// Queries display info knowing only a unit id, so it works without a CoreDevice. The other
		/// unit fields are set to fixed values. Returns null when there is no reply, and an empty
		/// string when the reply has no serial number.
		/// </summary>
		public string GetDeviceSerialNumber(long unitId)
		{
			using (var scope = new GLogScope())
			{
				scope.Log(unitId, "unitId");

				var basicUnit = new BasicUnitInfo {UnitId = unitId, SerialNumber = "0", FirstFix = 0, SupportsUnicode = false};
				var client = MakeClient();
				var response = RequestUnitDisplayInfo(basicUnit, client);
				if (response == null) {
					GLog.Warning("RequestUnitDisplayInfo returned no result.");
					return null;
				}

				return response.SerialNumber ?? String.Empty;
			}
		}

		/// <summary>
		/// Returns a new CoreDevice built from device that carries the manual list, or null when
		/// the server sends no manuals. Null names and URLs become empty strings.
		/// </summary>
		public CoreDevice GetDeviceManuals(CoreDevice device)
		{
			using (var scope = new GLogScope()) {
				scope.Log(device.UnitId, "UnitId");

				var basicUnit = MakeBasicUnit(device);
				var client = MakeClient();
				var response = RequestUnitManuals(basicUnit, client);
				if (response == null || response.Manuals == null || !response.Manuals.Any()) {
					GLog.Warning("RequestUnitManuals returned no result.");
					return null;
				}

				var manuals = new List<CoreDeviceManualDto>();
				foreach (var manual in response.Manuals) {
					var displayManual = new CoreDeviceManualDto();
					displayManual.Name = manual.Name ?? String.Empty;
					displayManual.Url = manual.Url ?? String.Empty;
					manuals.Add(displayManual);
				}

				var coreResult = new CoreDevice(device);
				coreResult.SetManuals(manuals);
				return coreResult;
			}
		}

		public bool IsContactRegisteredForDevice(CoreDevice device)
		{
			using (var scope = new GLogScope()) {
				scope.Log(device.UnitId, "UnitId");

				var basicUnit = MakeBasicUnit(device);
				var client = MakeClient();
				var response = RequestIsContactRegisteredForUnit(basicUnit, client);
				// The helper throws CoreWebException on a null reply, so IsRegistered is always
				// read from a real response.
				scope.Log("RequestIsContactRegisteredForUnit result: {0}", response.IsRegistered);

				return response.IsRegistered;
			}
		}

		/// <summary>
		/// The bool helper returns false when the server answers with a success status other than
		/// 200, and this method turns that into a CoreWebException. Transport failures arrive as
		/// CoreWebException from ProtoRequest.
		/// </summary>
		public void RegisterContactForUnit(CoreDevice device, string emailAddress, bool didOptIn)
		{
			using (var scope = new GLogScope()) {
				scope.Log(device.UnitId, "UnitId");
				scope.Log(emailAddress, "emailAddress");
				scope.Log(didOptIn, "didOptIn");

				var basicUnit = MakeBasicUnit(device);
				var client = MakeClient();
				if (!RequestRegisterContactForUnit(basicUnit, client, emailAddress, didOptIn)) {
					throw new CoreWebException("Response for RegisterContactForUnit was empty.");
				}
			}
		}

		/// <summary>
		/// Sends the ticket and service URL with a client in the given language, and maps the reply
		/// to a CoreCustomerDto. The ticket is logged only as "&lt;empty&gt;" or
		/// "&lt;redacted&gt;", so its value never reaches the log.
		/// </summary>
		public CoreCustomerDto AuthenticateLogIn(string language, string serviceTicket, string serviceUrl)
		{
			using (var scope = new GLogScope()) {
				scope.Log(language, "language");
				scope.Log(String.IsNullOrEmpty(serviceTicket) ? "<empty>" : "<redacted>", "serviceTicket");
				scope.Log(serviceUrl, "serviceUrl");

				var client = MakeClient(language);
				var authenticateLogInResponse = RequestAuthenticateLogIn(client, serviceTicket, serviceUrl);
				return this.CreateCustomer(authenticateLogInResponse);
			}
		}

		/// <summary>
		/// Removes everything up to and including "://" from the configured base, then rebuilds the
		/// address as scheme, base, "/Rce/ProtobufApi/" and command. The scheme is https by default
		/// and http when useSsl is false.
		/// </summary>
		protected string GetCommandAddress(string command, bool useSsl = true) {
			string separator = useSsl ? "https" : "http";

			// Strip http:// from the omtBaseUrl
			string omtBaseUrl = CoreOverride.OmtBaseUrl;
			if (omtBaseUrl.Contains("://")) {
				omtBaseUrl = omtBaseUrl.Substring(omtBaseUrl.IndexOf("://") + 3);
			}

			return String.Format("{0}://{1}/Rce/ProtobufApi/{2}", separator, omtBaseUrl, command);
		}

		private ApplicationUpdateResponse RequestApplicationUpdate(Client clientInfo, string appName, string currentVersion) {
			var request = new ApplicationUpdateRequest();
			request.ClientInfo = clientInfo;
			request.ApplicationName = appName;
			request.CurrentVersion = currentVersion;

			bool useSsl = true;
			var address = GetCommandAddress("ApplicationService/GetApplicationUpdate", useSsl);
			return ProtoRequest<ApplicationUpdateResponse>(address, request);
		}

		private AllUnitSoftwareUpdatesResponse RequestAllSoftwareUpdates(string deviceXml, Client client) {
			var request = new AllUnitSoftwareUpdatesRequest();
			request.DorlerenDeviceXml = deviceXml;
			request.ClientInfo = client;

			var address = GetCommandAddress("SoftwareUpdateService/GetAllUnitSoftwareUpdates");
			return ProtoRequest<AllUnitSoftwareUpdatesResponse>(address, request);
		}

		private PreloadedMapUpdatesResponse RequestPreloadedMapUpdates(BasicUnitInfo basicUnit, Client client, bool isUserInitiated) {
			var request = new PreloadedMapUpdatesRequest();
			request.BasicUnitInfo = basicUnit;
			request.ClientInfo = client;
			request.IsUserInteractive = isUserInitiated;

			var address = GetCommandAddress("MapUpdateService/GetPreloadedMapUpdates");
			var response = ProtoRequest<PreloadedMapUpdatesResponse>(address, request);
			// Helpers that check for null like this one turn a 204 reply into a CoreWebException,
			// so their callers can dereference the response. The update-info, software,
			// display-info and manuals helpers return the null instead.
			if (response == null) {
				throw new CoreWebException("RequestPreloadedMapUpdates returned null.");
			}

			return response;
		}

		private DownloadDetailsResponse RequestDownloadDetails(FullUnitInfo fullUnit, Client client, string partNumber) {
			var request = new DownloadDetailsRequest();
			request.FullUnitInfo = fullUnit;
			request.ClientInfo = client;
			request.PartNumber = partNumber;

			var address = GetCommandAddress("MapUpdateService/GetDownloadDetails");
			var response = ProtoRequest<DownloadDetailsResponse>(address, request);
			if (response == null) {
				throw new CoreWebException("RequestDownloadDetails returned null.");
			}

			return response;
		}

		private ActivateMapUpdateResponse RequestActivateMapUpdate(FullUnitInfo fullUnit, Client client, MapUpdateInfo update, List<string> partNumbersToInstall) {
			var request = new ActivateMapUpdateRequest();
			request.FullUnitInfo = fullUnit;
			request.ClientInfo = client;
			request.UpdateInfo = update;
			// The part number list is copied, so later changes to the caller's list do not alter
			// the request.
			request.PartNumbersToInstall = new List<string>(partNumbersToInstall);

			var address = GetCommandAddress("MapUpdateService/ActivateMapUpdate");
			var response = ProtoRequest<ActivateMapUpdateResponse>(address, request);
			if (response == null) {
				throw new CoreWebException("RequestActivateMapUpdate returned null.");
			}

			return response;
		}

		private UnitDisplayInfoResponse RequestUnitDisplayInfo(BasicUnitInfo basicUnit, Client client) {
			var request = new BasicUnitServiceRequest();
			request.BasicUnitInfo = basicUnit;
			request.ClientInfo = client;

			var address = GetCommandAddress("UnitService/GetUnitDisplayInfo");
			return ProtoRequest<UnitDisplayInfoResponse>(address, request);
		}

		private UnitManualsResponse RequestUnitManuals(BasicUnitInfo basicUnit, Client client) {
			var request = new BasicUnitServiceRequest();
			request.BasicUnitInfo = basicUnit;
			request.ClientInfo = client;

			var address = GetCommandAddress("UnitService/GetUnitManuals");
			return ProtoRequest<UnitManualsResponse>(address, request);
		}

		private ContactRegisteredForUnitResponse RequestIsContactRegisteredForUnit(BasicUnitInfo basicUnit, Client client) {
			var request = new BasicUnitServiceRequest();
			request.BasicUnitInfo = basicUnit;
			request.ClientInfo = client;

			var address = GetCommandAddress("UnitService/IsContactRegisteredForUnit");
			var response = ProtoRequest<ContactRegisteredForUnitResponse>(address, request);
			if (response == null) {
				throw new CoreWebException("RequestIsContactRegisteredForUnit returned null.");
			}

			return response;
		}

		private bool RequestRegisterContactForUnit(BasicUnitInfo basicUnit, Client client, string emailAddress, bool didOptIn) {
			var request = new ContactForUnitRequest();
			request.BasicUnitInfo = basicUnit;
			request.ClientInfo = client;
			request.EmailAddress = emailAddress;
			request.DidOptIn = didOptIn;

			var address = GetCommandAddress("UnitService/RegisterContactForUnit");
			// Uses the bool overload, so only the status code of the reply matters.
			return ProtoRequest(address, request, timeout: 30000);
		}

		private AuthenticateLogInResponse RequestAuthenticateLogIn(Client client, string serviceTicket, string serviceUrl)
		{
			var request = new AuthenticateLogInRequest();
			request.ClientInfo = client;
			request.ServiceTicket = serviceTicket;
			request.ServiceUrl = serviceUrl;

			var address = GetCommandAddress("CustomerService/AuthenticateLogIn");
			var response = ProtoRequest<AuthenticateLogInResponse>(address, request);
			if (response == null)
			{
				throw new CoreWebException("RequestAuthenticateLogIn returned null.");
			}

			return response;
		}

		/// <summary>
		/// RequiresToken is forced to true after MakeFileFromUrl, overriding the value that method
		/// derives from IsRelative.
		/// </summary>
		private CoreApplicationUpdate CreateApplicationUpdate(string appName, ApplicationUpdateResponse response) {
			var coreResult = new CoreApplicationUpdate();
			coreResult.ApplicationName = appName ?? String.Empty;
			coreResult.NewVersionNumber = response.VersionNumber ?? String.Empty;
			coreResult.IsRequiredUpdate = response.IsRequiredUpdate;
			coreResult.CanInstallSilently = response.CanInstallSilently;
			coreResult.InstallationFile = MakeFileFromUrl(response.FileUrl, CoreFileType.Deliverable);
			coreResult.InstallationFile.RequiresToken = true;

			return coreResult;
		}

		/// <summary>
		/// Copies one server option, replacing null strings with empty ones and copying Changes
		/// into a new list. Severity maps High to Critical, Medium to Recommended and Low to
		/// Optional, and any other value becomes Unspecified.
		/// </summary>
		private CoreSoftwareUpdate CreateSoftwareUpdate(CoreDevice device, SoftwareUpdateOption optionDto) {
			var coreResult = new CoreSoftwareUpdate();
			coreResult.UnitId = device.UnitId;
			coreResult.DisplayName = optionDto.DisplayName ?? String.Empty;
			coreResult.EulaUrl = optionDto.EulaUrl ?? String.Empty;
			coreResult.Changes = (optionDto.Changes ?? new List<string>()).ToList();
			coreResult.FilePathOnDevice = optionDto.FilePathOnUnit ?? String.Empty;
			coreResult.IsPrimaryFirmware = optionDto.IsPrimaryFirmware;
			coreResult.IsRecommended = optionDto.IsRecommended;
			coreResult.IsRestartRequired = optionDto.IsRestartRequired;
			coreResult.PartNumber = optionDto.PartNumber ?? String.Empty;
			coreResult.Version = optionDto.SoftwareVersion ?? String.Empty;
			coreResult.SoftwareFile = MakeFileFromUrl(optionDto.Url, CoreFileType.Deliverable);
			coreResult.Locale = optionDto.Locale;
			coreResult.IsReinstall = optionDto.IsReinstall;

			switch (optionDto.ChangeSeverity) {
				case ChangeSeverity.High:
					coreResult.ChangeSeverity = CoreSoftwareSeverity.Critical;
					break;
				case ChangeSeverity.Low:
					coreResult.ChangeSeverity = CoreSoftwareSeverity.Optional;
					break;
				case ChangeSeverity.Medium:
					coreResult.ChangeSeverity = CoreSoftwareSeverity.Recommended;
					break;
				default:
					coreResult.ChangeSeverity = CoreSoftwareSeverity.Unspecified;
					break;
			}

			return coreResult;
		}

		/// <summary>
		/// Fills only what the update listing provides. Install locations, files, hosts and content
		/// are added later by FillMapUpdateDetails.
		/// </summary>
		private void FillMapUpdateBasicInfo(CoreMapUpdate update, CoreDevice device, MapUpdateInfo updateInfo) {
			update.UnitId = device.UnitId;
			update.DisplayName = updateInfo.DisplayName ?? String.Empty;
			update.GroupCode = updateInfo.ProductGroup ?? String.Empty;
			// Only the major and minor versions exist in the listing, so the version has two
			// parts.
			update.Version = new GVersion(updateInfo.MajorVersion, updateInfo.MinorVersion);
			update.EulaUrl = updateInfo.EulaUrl ?? String.Empty;
			update.MapUpdateType = (CoreMapUpdateType)updateInfo.UpdateType;
			update.PartNumber = updateInfo.PartNumber ?? String.Empty;
			update.ProductKey = updateInfo.ProductKey ?? String.Empty;
			update.IsReinstall = updateInfo.IsReinstall;
			update.CanAutoStart = updateInfo.CanAutoStartDownload;
			// This holds a single entry, which is empty when the server sent no notes.
			update.ReleaseNotes = new List<string> { updateInfo.ReleaseNotes ?? String.Empty };

		}

		/// <summary>
		/// Works out where the update can install: any available content adds Unit, a non-blank
		/// computer install URL adds Computer, and having neither throws. It also loads the
		/// computer file manifest, splits removal entries, builds the download hosts, and for unit
		/// installs picks the recommended content and builds the content list. Flags are OR-ed into
		/// the existing value, so calling it twice on one update keeps the flags from the first
		/// call.
		/// </summary>
		private void FillMapUpdateDetails(CoreMapUpdate update, CoreDevice device, DownloadDetailsResponse details) {

			//If there's available content, the update can be downloaded via Express 
			if (details.AvailableContents != null && details.AvailableContents.Any()) {
				update.SupportedInstallLocations |= CoreInstallLocations.Unit;
			}
			
			//Save the url to the update manifest. This url is used when downloading additional content.
			update.ComputerManifestUrl = details.ComputerInstallUrl ?? String.Empty;

			//Download file manifests for all installable content, compute the expected download amount
			if (!String.IsNullOrWhiteSpace(details.ComputerInstallUrl)) {
				update.SupportedInstallLocations |= CoreInstallLocations.Computer;
				// Loads the manifest over the network. TotalDownloadKB is the sum of every file's
				// ExpectedKB, so files of 100 and 250 KB give 350.
				var computerInstallFiles = CoreFile.LoadFilesFromManifestUrl(update.ComputerManifestUrl);
				var computerDetails = new CoreComputerInstallDto {
					TotalDownloadKB = computerInstallFiles.Sum(x => x.ExpectedKB),
				};
				var gmapFile = computerInstallFiles.FirstOrDefault(x => x.LocalRelativePath.Contains(".gmap"));
				if (gmapFile == null) {
					GLog.Error("Could not find gmap file in the list of downloaded files.");
				}
				else {
					// BundleName is the first path segment containing ".gmap" once backslashes
					// become slashes, so "maps\Foo.gmap\a.img" yields "Foo.gmap". A missing gmap
					// file leaves BundleName unset, but the file list and total are still saved.
					computerDetails.BundleName = gmapFile.LocalRelativePath.Replace('\\', '/').Split('/').First(z => z.Contains(".gmap"));
				}
				update.ComputerInstallFiles = computerInstallFiles;
				update.ComputerInstallDetails = computerDetails;
			}

			if (update.SupportedInstallLocations == CoreInstallLocations.None) {
				throw new Exception("Server has no map content for this update. Old device?");
			}

			//Get the lists of map file names and part numbers to remove. Not all updates specify this.
			update.FilesToRemove = new List<CoreFileToRemoveDto>(
				(details.FilesToRemove ?? new List<FileToRemove>())
					.Where(x => x.IsFileName)
					.Select(x => new CoreFileToRemoveDto(x.Identifier, x.IsFileName, x.SizeInBytes)));
			// Removal entries are split by IsFileName: file names went to FilesToRemove above, and
			// part numbers come here. A null list yields two empty lists.
			update.PartNumbersToRemove = new List<CoreFileToRemoveDto>(
				(details.FilesToRemove ?? new List<FileToRemove>())
					.Where(x => !x.IsFileName)
					.Select(x => new CoreFileToRemoveDto(x.Identifier, x.IsFileName, x.SizeInBytes)));

			// Create the file hosts
			var primaryHost = new CoreHost { Type = CoreHostType.Foreground, Address = details.DownloadHosts.ForegroundPrimaryHost ?? String.Empty };
			// The host order is the foreground primary, then the background primary, then the
			// failovers in server order. Null addresses become empty strings.
			var backgroundHost = new CoreHost { Type = CoreHostType.Background, Address = details.DownloadHosts.BackgroundPrimaryHost ?? String.Empty };
			var fileHosts = new List<CoreHost> { primaryHost, backgroundHost };
			foreach (var failoverHost in details.DownloadHosts.FailoverHosts) {
				var host = new CoreHost { Type = CoreHostType.Failover, Address = failoverHost ?? String.Empty };
				fileHosts.Add(host);
			}
			update.FileHosts = fileHosts;

			//Find the recommended content and all valid representations.
			//If this update is a reinstall, but the content is unrecommended, set the update to install fresh.
			if (update.SupportedInstallLocations.HasFlag(CoreInstallLocations.Unit)) {
				// Recommended candidates are gathered from the top-level contents first, then from
				// each content's recommended smaller options. The first candidate is chosen, or
				// the first top-level content when none is recommended. For example, a
				// non-recommended top-level A whose smaller option A1 is recommended picks A1.
				var allOptions = details.AvailableContents.Where(x => x.IsRecommended).ToList();
				foreach (var content in details.AvailableContents) {
					allOptions.AddRange((content.SmallerContentOptions ?? new List<DeliverableContent>()).Where(x => x.IsRecommended));
				}
				var options = allOptions.FirstOrDefault() ?? details.AvailableContents.FirstOrDefault();
				// The reinstall flag survives only when the server marked the update as a
				// reinstall and the device already has the chosen content's part number. Otherwise
				// the update installs fresh.
				if (update.IsReinstall && device.InstalledPartNumbers.Contains(options.PartNumber)) {
					update.IsReinstall = true;
				}
				else {
					update.IsReinstall = false;
				}

				//Add all the additional content and subcontents as recommended 
				options.AdditionalContent.ForEach(x => x.IsRecommended = true);

				// The additional-content flags set just above are on the server DTOs. They reach
				// the Core objects only because this conversion runs after them and CreateContent
				// copies IsRecommended.
				update.AvailableContent = new List<CoreContentDto>();
				foreach (var content in details.AvailableContents) {
					// Each top-level content is followed directly by its smaller options in one
					// flat list. Those options carry the parent's part number as
					// ParentRegionPartNumber.
					var coreContent = CreateContent(content, update.IsReinstall, fileHosts);
					update.AvailableContent.Add(coreContent);

					var subcontents = content.SmallerContentOptions ?? new List<DeliverableContent>();
					foreach (var subcontent in subcontents) {
						var coreSubcontent = CreateContent(subcontent, update.IsReinstall, fileHosts, coreContent.PartNumber);
						update.AvailableContent.Add(coreSubcontent);
					}
				}
				// Clears IsReinstallOnly on every entry in the flat list. Additional content
				// nested inside those entries keeps the value the server sent.
				update.AvailableContent.ForEach(x => x.IsReinstallOnly = false);

				// Devices with this installed part number get one extra content item with a fixed
				// download file. The same item instance is appended to the additional content of
				// every available content.
				if (device.InstalledPartNumbers.Contains("006-D1054-00")) {
					GLog.Info("Nuvi 500 detected. Adding topo map update files.");
					var urlDto = new UrlDto {
						IsRelative = false,
						Url = "http://downloads.example/rmu/dem/gmapprom1.img"
					};
					var topoFile = MakeFileFromUrl(urlDto, CoreFileType.Deliverable);
					//Expected file size: 899,984
					topoFile.ExpectedMd5 = "d8f983df9c90f7b52700b02ca22ebd60";
					topoFile.ExpectedKB = 899984;
					topoFile.RequiresToken = true;
					var topo = new CoreContentDto();
					topo.PartNumber = "???";
					topo.PartNumberToReplace = "006-D2047-00";
					topo.ContentType = "PreProgrammedMaps";
					topo.ContentFiles.Add(topoFile);
					update.AvailableContent.ForEach(x => {
						x.AdditionalContent.Add(topo);
					});
				}
			} else {
				// Computer-only updates record Computer as the install location in MapOptions, and
				// no content list is built.
				update.MapOptions.InstallLocations = CoreInstallLocations.Computer;
			}
		}

		/// <summary>
		/// Converts one server content and, recursively, its additional content; the additional
		/// items get no parent region part number. fileHosts must be supplied whenever any URL is
		/// relative, because MakeFileFromUrl asserts on it.
		/// </summary>
		private CoreContentDto CreateContent(DeliverableContent protoContent, bool isReinstall, List<CoreHost> fileHosts = null, string parentRegionPartNumber = "")
		{
			var coreResult = new CoreContentDto();
			coreResult.ContentType = protoContent.ContentType ?? string.Empty;
			coreResult.DisplayName = protoContent.DisplayName ?? string.Empty;
			coreResult.IsPackage = protoContent.IsPackage;
			coreResult.IsRecommended = protoContent.IsRecommended;
			coreResult.IsUpdateReinstall = isReinstall;
			coreResult.IsReinstallOnly = protoContent.IsReinstallOnly;
			coreResult.PartNumber = protoContent.PartNumber ?? string.Empty;
			coreResult.PartNumberToReplace = protoContent.PartNumberToReplace ?? string.Empty;
			coreResult.ParentRegionPartNumber = parentRegionPartNumber;
			coreResult.Locale = protoContent.Locale;
			if (protoContent.ContentToReplace != null)
			{
				coreResult.FileToRemove = new CoreFileToRemoveDto(
					protoContent.ContentToReplace.Identifier,
					protoContent.ContentToReplace.IsFileName,
					protoContent.ContentToReplace.SizeInBytes);
			}

			var urls = protoContent.Urls ?? new List<UrlDto>();
			//if the content has a manifest url, it takes precedence over the bundle urls
			if (urls.Any(x => x.Type == UrlTypeEnum.ManifestUrl))
			{
				// When any manifest URL exists, bundle URLs are dropped, so the content is fetched
				// through the manifest only.
				urls.RemoveWhere(x => x.Type == UrlTypeEnum.Bundle);
			}
			foreach (var url in urls)
			{
				if (url.Type == UrlTypeEnum.ManifestUrl)
				{
					coreResult.ManifestUrl = url.Url ?? String.Empty;
					var file = MakeFileFromUrl(url, CoreFileType.Deliverable, fileHosts);
					// The manifest file is given no expected MD5, so there is no checksum to
					// compare it against.
					file.ExpectedMd5 = null;
					coreResult.ContentFiles.Add(file);
					continue;
				}

				CoreFileType type;
				List<CoreFile> contentList;
				switch (url.Type)
				{
					case UrlTypeEnum.Bundle:
						type = CoreFileType.Deliverable;
						contentList = coreResult.ContentFiles;
						break;
					case UrlTypeEnum.PreUnlock:
						type = CoreFileType.Package;
						contentList = coreResult.ContentFiles;
						break;

					case UrlTypeEnum.ImagePreview:
						type = CoreFileType.PreviewImage;
						contentList = coreResult.PreviewFiles;
						break;

					case UrlTypeEnum.JsonPreview:
						type = CoreFileType.JsonPreview;
						contentList = coreResult.PreviewFiles;
						break;

					// URL types not listed here go into a throwaway list, so they are dropped from
					// the content.
					default:
						type = CoreFileType.Unspecified;
						contentList = new List<CoreFile>();
						break;
				}
				contentList.Add(MakeFileFromUrl(url, type, fileHosts));
			}
			// AdditionalContent on the server DTO is read without a null check.
			coreResult.AdditionalContent.AddRange(protoContent.AdditionalContent.Select(x => CreateContent(x, isReinstall, fileHosts)));
			return coreResult;
		}

		private CoreCustomerDto CreateCustomer(AuthenticateLogInResponse response)
		{
			return new CoreCustomerDto
			{
				Id = response.CustomerId,
				DisplayName = response.DisplayName ?? String.Empty,
				Email = response.Email ?? String.Empty
			};
		}

		/// <summary>
		/// Builds the client descriptor sent with most requests. A null locale falls back to the
		/// configured client language.
		/// </summary>
		protected Client MakeClient(string localeCode = null) {
			if (localeCode == null) {
				localeCode = Program.Instance.ClientLanguage;
			}

			if (!localeCode.Contains("-") && !localeCode.Contains("_")) {
				var allCultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
				// A code with no separator is read as a three-letter Windows language name such as
				// "ENU". It is replaced by the name of the first culture with that name whose own
				// name contains a hyphen. The match is case-sensitive, and an unmatched code is
				// kept unchanged.
				var contraction = allCultures.Where(x => x.ThreeLetterWindowsLanguageName.Equals(localeCode))
				                             .Where(x => x.Name.Contains("-"))
				                             .FirstOrDefault();
				if (contraction != null) {
					localeCode = contraction.Name;
				}
			}

			// We need to change to underscore in order to pass locale code to Nuhvi
			localeCode = localeCode.Replace("-", "_");

			// Hyphens were replaced with underscores just above, so "en-US" is sent as "en_US".
			return new Client() {
				ClientType = "express", // Hard-coded on beta and prod. Doesn't appear to be used.
				LocaleCode = localeCode,
				OperatingSystemType = "Windows", // Hard-coded on beta and prod Doesn't appear to be used.
				OperatingSystemVersion = GEnvironment.GetOSVersion(),
			};
		}

		/// <summary>
		/// Carries only the identity fields of the device. MakeFullUnit adds software and content
		/// information.
		/// </summary>
		private BasicUnitInfo MakeBasicUnit(CoreDevice device) {
			return new BasicUnitInfo {
				UnitId = device.UnitId,
				SerialNumber = device.SerialNumber,
				FirstFix = device.FirstFixTime,
				SupportsUnicode = device.SupportsUnicode
			};
		}

		private FullUnitInfo MakeFullUnit(CoreDevice device) {
			var result = new FullUnitInfo {
				UnitId = device.UnitId,
				SerialNumber = device.SerialNumber,
				FirstFix = device.FirstFixTime,
				SoftwarePartNumber = device.SoftwarePartNumber,
				SoftwareVersion = device.SoftwareVersion,
			};
			// Installed part numbers are copied into a new list. Supported content types are the
			// names of the device's data types.
			result.CurrentPartNumbers = new List<string>(device.InstalledPartNumbers);
			result.SupportedContentTypes = device.DataTypes
				.Select(x => x.Name)
				.ToList();

			return result;
		}

		/// <summary>
		/// Builds a downloadable file description from a URL DTO. The local path is only the URL's
		/// file name, so for "/dir/x.img" the file is saved as "x.img".
		/// </summary>
		protected CoreFile MakeFileFromUrl(UrlDto urlDto, CoreFileType type = CoreFileType.Deliverable, List<CoreHost> fileHosts = null) {
			var coreResult = new CoreFile(type);
			
			//Url DTO can sometimes be null -- avoid NRE
			if (urlDto == null)
			{
				// A null URL gives a file with empty paths, zero size and an empty MD5, and no
				// host is set.
				coreResult.LocalRelativePath = String.Empty;
				coreResult.RemoteRelativePath = String.Empty;
				coreResult.ExpectedKB = 0;
				coreResult.ExpectedMd5 = String.Empty;
			}
			else
			{
				var fullUrl = urlDto.Url.Trim();

				// Do not include first slash '/'. Otherwise will download to root.
				coreResult.LocalRelativePath = Path.GetFileName(fullUrl);

				// Relative URLs get a copy of each supplied host, keep the URL as the remote path,
				// and require a token. Absolute URLs take their hosts from the URL itself and keep
				// only its relative path.
				if (urlDto.IsRelative) {
					GAssert.IsNotNull(() => fileHosts, "Must provide file hosts for relative urls.");
					coreResult.AvailableHosts = fileHosts.CopyEach();
					coreResult.RemoteRelativePath = fullUrl;
				}
				else {
					coreResult.AvailableHosts = CoreUrl.GetHosts(fullUrl);
					coreResult.RemoteRelativePath = GUrl.GetRelativePath(fullUrl);
				}
				coreResult.RequiresToken = urlDto.IsRelative;

				// First throws when the host list is empty.
				coreResult.CurrentHost = coreResult.AvailableHosts.First();
				// The byte size is rounded up to whole KB: 1,025 bytes gives 2, 1,024 gives 1, and
				// a null size gives 0.
				coreResult.ExpectedKB = (long) Math.Ceiling((urlDto.Size ?? 0) / 1024.0D);
				coreResult.ExpectedMd5 = urlDto.Md5;
			}

			return coreResult;
		}

		/// <summary>
		/// Sends the error report and its zipped data. A CoreWebException with status 555 is
		/// rethrown, and any other CoreWebException is logged and returns false. Exceptions of
		/// other types propagate.
		/// </summary>
		public bool TransmitErrorEventReport(CoreErrorEvent errorEvent, byte[] zipData)
		{
			using (var scope = new GLogScope())
			{
				var clientInfo = MakeEventClientInfo(
					errorEvent.ApplicationComponent,
					errorEvent.ApplicationVersion,
					Program.Instance.ClientLanguage);

				try
				{
					return RequestReportErrorEvent(clientInfo, errorEvent, zipData);
				}
				catch (CoreWebException ex)
				{
					// 555 indicates we're receiving an error from the server, so we need to throw it back as-is to be thrown to the UI.
					if (ex.HttpStatusCode == 555)
					{
						throw;
					}

					GLog.Warning("Unable to report error event.");
					GLog.Warning(ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Same pattern as TransmitErrorEventReport, except that every CoreWebException, including
		/// status 555, is logged and becomes false.
		/// </summary>
		public bool TransmitHandledExceptionEventReport(CoreErrorEvent errorEvent, byte[] zipData)
		{
			using (var scope = new GLogScope())
			{
				var clientInfo = MakeEventClientInfo(
					errorEvent.ApplicationComponent,
					errorEvent.ApplicationVersion,
					Program.Instance.ClientLanguage);

				try
				{
					return RequestReportHandledExceptionEvent(clientInfo, errorEvent, zipData);
				}
				catch (CoreWebException ex)
				{
					GLog.Warning("Unable to report handled exception event.");
					GLog.Warning(ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Reports the outcome of a device sync. A null error is sent as a success, and any other
		/// exception is sent with its whole inner-exception chain as a failure.
		/// </summary>
		public bool TransmitSyncEventReport(CoreDevice device, System.Exception error)
		{
			using (var scope = new GLogScope())
			{
				var clientInfo = MakeEventClientInfo(
					CoreEventReporter.ApplicationComponent, 
					GEnvironment.GetApplicationVersion(), 
					Program.Instance.ClientLanguage);

				var unitInfo = MakeUnitInfo(device);
				var errorInfo = MakeErrorInfo(error);

				try
				{
					return RequestReportSyncEvent(clientInfo, unitInfo, errorInfo);
				}
				catch (CoreWebException ex)
				{
					GLog.Warning("Unable to report sync event.");
					GLog.Warning(ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Sends a single analytic event built by RequestReportAnalyticEvents. A CoreWebException
		/// is logged and returns false.
		/// </summary>
		public bool TransmitAnalyticEventReports(CoreAnalyticEvent analyticEvents)
		{
			using (var scope = new GLogScope())
			{
				var clientInfo = MakeEventClientInfo(
					CoreEventReporter.ApplicationComponent,
					GEnvironment.GetApplicationVersion(),
					Program.Instance.ClientLanguage);

				try
				{
					return RequestReportAnalyticEvents(clientInfo, analyticEvents);
				}
				catch (CoreWebException ex)
				{
					GLog.Warning("Unable to report analytic events.");
					GLog.Warning(ex);
					return false;
				}
			}
		}

		private bool RequestReportErrorEvent(EventClientInfo client, CoreErrorEvent errorEvent, byte[] zipData)
		{
			var request = new ExpressErrorEventRequest();
			request.EventClientInfo = client;
			request.TimeStamp = errorEvent.Timestamp;
			request.Message = errorEvent.Message;
			request.ErrorData = zipData;
			request.ReferenceCode = errorEvent.ReferenceCode;

			var address = GetCommandAddress("ApplicationService/ReportErrorEvent");
			// Reports use a single attempt and a 120,000 ms timeout, four times the 30,000 ms
			// default.
			return ProtoRequest(address, request, maxAttempts: 1, timeout: 120000);
		}

		private bool RequestReportHandledExceptionEvent(EventClientInfo client, CoreErrorEvent errorEvent, byte[] zipData)
		{
			var request = new ClientHandledExceptionRequest();
			request.EventClientInfo = client;
			request.TimeStamp = errorEvent.Timestamp;
			request.Message = errorEvent.Message;
			request.HandledExceptionData = zipData;

			var address = GetCommandAddress("ApplicationService/ReportHandledExceptionEvent");
			return ProtoRequest(address, request, maxAttempts: 1, timeout: 120000);
		}

		private bool RequestReportSyncEvent(EventClientInfo client, AnalyticUnitInfo unitInfo, ErrorInfo errorInfo)
		{
			var request = new ExpressSyncEventRequest();
			request.ClientInfo = client;
			request.Error = errorInfo;
			// The result is derived from the error: no error info means Succeeded, and any error
			// info means Failed.
			request.Result = errorInfo == null ? ExpressActionResult.Succeeded : ExpressActionResult.Failed;
			request.UnitInfo = unitInfo;

			var address = GetCommandAddress("ApplicationService/ReportSyncEvent");
			return ProtoRequest(address, request, maxAttempts: 1, timeout: 120000);
		}

		/// <summary>
		/// Each request carries one event, placed in the list that matches its type. An unknown
		/// type is logged, and the request is still sent with only the client info.
		/// </summary>
		private bool RequestReportAnalyticEvents(EventClientInfo client, CoreAnalyticEvent analyticEvent) {
			var request = new ExpressAnalyticEventRequest();
			request.ClientInfo = client;

			if (analyticEvent is CoreLaunchEvent) {
				this.AddAnalyticLaunchEvent(request, (CoreLaunchEvent) analyticEvent);
			}
			else if (analyticEvent is CoreExitEvent) {
				this.AddAnalyticExitEvent(request, (CoreExitEvent) analyticEvent);
			}
			else if (analyticEvent is CoreDeviceChangedEvent) {
				this.AddAnalyticDeviceChangedEvent(request, (CoreDeviceChangedEvent) analyticEvent);
			}
			else if (analyticEvent is CoreUpdateStageEndedEvent) {
				this.AddAnalyticUpdateStageEndedEvent(request, (CoreUpdateStageEndedEvent) analyticEvent);
			}
			else {
				GLog.Warning("Unknown event type: {0}", analyticEvent.GetType().Name);
			}

			var address = GetCommandAddress("ApplicationService/ReportAnalyticEvent");
			return ProtoRequest(address, request, maxAttempts: 1, timeout: 120000);
		}

		private void AddAnalyticLaunchEvent(ExpressAnalyticEventRequest request, CoreLaunchEvent coreEvent) {
			// Lists on a new request start null, so each Add* method creates its list on first
			// use.
			if (request.LaunchEvents == null) {
				request.LaunchEvents = new List<ExpressLaunchEvent>();
			}

			var serverEvent = new ExpressLaunchEvent();
			serverEvent.ComponentName = coreEvent.ApplicationComponent;
			serverEvent.ComponentVersion = coreEvent.ApplicationVersion;
			serverEvent.Timestamp = coreEvent.Timestamp;
			serverEvent.LaunchMethod = (ExpressLaunchMethod)coreEvent.LaunchMethod;
			request.LaunchEvents.Add(serverEvent);
		}

		private void AddAnalyticExitEvent(ExpressAnalyticEventRequest request, CoreExitEvent coreEvent) {
			if (request.ExitEvents == null) {
				request.ExitEvents = new List<ExpressExitEvent>();
			}

			var serverEvent = new ExpressExitEvent();
			serverEvent.ComponentName = coreEvent.ApplicationComponent;
			serverEvent.ComponentVersion = coreEvent.ApplicationVersion;
			// MakeDuration returns null for a null duration, so a missing duration stays absent.
			serverEvent.Duration = MakeDuration(coreEvent.Duration);
			serverEvent.ExitReason = (ExpressExitReason)coreEvent.ExitReason;
			serverEvent.PageHistory = new List<ExpressPageView>();
			// Each page view is copied in order with its own duration.
			foreach (var coreView in coreEvent.PageHistory) {
				var serverView = new ExpressPageView();
				serverView.Duration = MakeDuration(coreView.Duration);
				serverView.PageName = coreView.PageName;
				serverView.PageState = coreView.PageState;
				serverEvent.PageHistory.Add(serverView);
			}
			request.ExitEvents.Add(serverEvent);
		}

		private void AddAnalyticDeviceChangedEvent(ExpressAnalyticEventRequest request, CoreDeviceChangedEvent coreEvent) {
			if (request.UnitChangedEvents == null) {
				request.UnitChangedEvents = new List<ExpressUnitChangedEvent>();
			}

			var serverEvent = new ExpressUnitChangedEvent();
			serverEvent.Timestamp = coreEvent.Timestamp;
			serverEvent.ChangeType = (ExpressUnitChangeType)coreEvent.ChangeType;
			serverEvent.UnitInfo = MakeUnitInfo(coreEvent.DeviceInfo);
			request.UnitChangedEvents.Add(serverEvent);
		}

		/// <summary>
		/// Builds one stage-ended record: common fields first, then an info block chosen by update
		/// type, unit info for device updates, and stage-specific details.
		/// </summary>
		private void AddAnalyticUpdateStageEndedEvent(ExpressAnalyticEventRequest request, CoreUpdateStageEndedEvent coreEvent) {
			if (request.UpdateStageEndedEvents == null) {
				request.UpdateStageEndedEvents = new List<ExpressUpdateStageEndedEvent>();
			}

			var serverEvent = new ExpressUpdateStageEndedEvent();
			serverEvent.ComponentName = coreEvent.ApplicationComponent;
			serverEvent.ComponentVersion = coreEvent.ApplicationVersion;
			serverEvent.UpdateKey = coreEvent.UpdateKey;
			serverEvent.Duration = MakeDuration(coreEvent.Duration);
			serverEvent.Result = (ExpressActionResult)coreEvent.Result;
			serverEvent.Error = MakeErrorInfo(coreEvent.Error);

			// The update type selects which info block is copied. The matching info object on
			// coreEvent must be present for that type, because it is read without a check.
			switch (coreEvent.UpdateType) {
				case CoreUpdateType.Application:
					serverEvent.UpdateType = ExpressUpdateType.Application;
					serverEvent.AppUpdateInfo = new ExpressApplicationUpdateInfo();
					serverEvent.AppUpdateInfo.Component = coreEvent.AppUpdateInfo.UpdatedComponent;
					serverEvent.AppUpdateInfo.OldVersion = coreEvent.AppUpdateInfo.OldVersion;
					serverEvent.AppUpdateInfo.NewVersion = coreEvent.AppUpdateInfo.NewVersion;
					break;

				case CoreUpdateType.Software:
					serverEvent.UpdateType = ExpressUpdateType.Software;
					serverEvent.SoftwareUpdateInfo = new ExpressSoftwareUpdateInfo();
					serverEvent.SoftwareUpdateInfo.PartNumber = coreEvent.SoftwareUpdateInfo.PartNumber;
					serverEvent.SoftwareUpdateInfo.DisplayName = coreEvent.SoftwareUpdateInfo.DisplayName;
					serverEvent.SoftwareUpdateInfo.OldVersion = coreEvent.SoftwareUpdateInfo.OldVersion;
					serverEvent.SoftwareUpdateInfo.NewVersion = coreEvent.SoftwareUpdateInfo.NewVersion;
					break;

				case CoreUpdateType.Map:
					serverEvent.UpdateType = ExpressUpdateType.Map;
					serverEvent.MapUpdateInfo = new ExpressMapUpdateInfo();
					serverEvent.MapUpdateInfo.PartNumber = coreEvent.MapUpdateInfo.PartNumber;
					serverEvent.MapUpdateInfo.GroupCode = coreEvent.MapUpdateInfo.GroupCode;
					serverEvent.MapUpdateInfo.MajorVersion = coreEvent.MapUpdateInfo.Version.MajorPart;
					serverEvent.MapUpdateInfo.MinorVersion = coreEvent.MapUpdateInfo.Version.MinorPart;
					serverEvent.MapUpdateInfo.MapUpdateType = (MapUpdateType)coreEvent.MapUpdateInfo.MapUpdateType;
					serverEvent.MapUpdateInfo.IsReinstall = coreEvent.MapUpdateInfo.IsReinstall;
					serverEvent.MapUpdateInfo.RecommendedContentPartNumber = coreEvent.MapUpdateInfo.RecommendedContentPartNumber;
					serverEvent.MapUpdateInfo.RecommendedContentDisplayName = coreEvent.MapUpdateInfo.RecommendedContentDisplayName;
					serverEvent.MapUpdateInfo.SelectedContentPartNumber = coreEvent.MapUpdateInfo.SelectedContentPartNumber;
					serverEvent.MapUpdateInfo.SelectedContentDisplayName = coreEvent.MapUpdateInfo.SelectedContentDisplayName;
					break;

				case CoreUpdateType.Garage:
					serverEvent.UpdateType = ExpressUpdateType.Garage;
					serverEvent.GarageUpdateInfo = new ExpressGarageUpdateInfo();
					serverEvent.GarageUpdateInfo.Id = coreEvent.GarageUpdateInfo.Id;
					serverEvent.GarageUpdateInfo.ContentType = coreEvent.GarageUpdateInfo.ContentType.ToString();
					serverEvent.GarageUpdateInfo.DisplayName = coreEvent.GarageUpdateInfo.DisplayName;
					serverEvent.GarageUpdateInfo.IsFeatured = coreEvent.GarageUpdateInfo.IsFeatured;
					break;

				default:
					serverEvent.UpdateType = ExpressUpdateType.Unspecified;
					break;
			}

			// Unit info is attached for software, map and garage updates, but not for application
			// updates.
			if (coreEvent.UpdateType == CoreUpdateType.Software ||
				coreEvent.UpdateType == CoreUpdateType.Map ||
				coreEvent.UpdateType == CoreUpdateType.Garage) {
				serverEvent.UnitInfo = MakeUnitInfo(coreEvent.DeviceInfo);
			}

			// A stage not listed here leaves Stage and every stage info block unset.
			switch (coreEvent.Stage) {
				case CoreAnalyticUpdateStage.Download:
					serverEvent.Stage = ExpressUpdateStage.Download;
					serverEvent.DownloadInfo = new ExpressDownloadInfo();
					serverEvent.DownloadInfo.Duration = MakeDuration(coreEvent.DownloadInfo.Duration);
					serverEvent.DownloadInfo.Result = (ExpressActionResult)coreEvent.DownloadInfo.Result;
					serverEvent.DownloadInfo.WasInitiatedAsBackground = coreEvent.DownloadInfo.WasInitiatedAsBackground;
					serverEvent.DownloadInfo.TransferredKb = coreEvent.DownloadInfo.TransferredKB;
					serverEvent.DownloadInfo.ExpectedKb = coreEvent.DownloadInfo.ExpectedKB;
					serverEvent.DownloadInfo.Error = MakeErrorInfo(coreEvent.DownloadInfo.Error);
					serverEvent.DownloadInfo.Files = new List<ExpressDownloadFileInfo>();

					// Files and their hosts are copied in order, and each level carries its own
					// duration, result, size and error.
					foreach (var coreFile in coreEvent.DownloadInfo.Files) {
						var serverFile = new ExpressDownloadFileInfo();
						serverFile.RelativeUrl = coreFile.RelativeUrl;
						serverFile.Duration = MakeDuration(coreFile.Duration);
						serverFile.Result = (ExpressActionResult)coreFile.Result;
						serverFile.DidAlreadyExist = coreFile.DidAlreadyExist;
						serverFile.TransferredKb = coreFile.TransferredKB;
						serverFile.ExpectedKb = coreFile.ExpectedKB;
						serverFile.Error = MakeErrorInfo(coreFile.Error);
						serverFile.Hosts = new List<ExpressDownloadHostInfo>();

						foreach (var coreHost in coreFile.Hosts) {
							var serverHost = new ExpressDownloadHostInfo();
							serverHost.HostUrl = coreHost.HostAddress;
							serverHost.Duration = MakeDuration(coreHost.Duration);
							serverHost.Result = (ExpressActionResult)coreHost.Result;
							serverHost.TransferredKb = coreHost.TransferredKB;
							serverHost.Error = MakeErrorInfo(coreHost.Error);
							serverHost.IsBackground = coreHost.IsBackground;
							serverFile.Hosts.Add(serverHost);
						}

						serverEvent.DownloadInfo.Files.Add(serverFile);
					}
					break;

				case CoreAnalyticUpdateStage.Build:
					serverEvent.Stage = ExpressUpdateStage.Build;
					serverEvent.BuildInfo = new ExpressBuildInfo();
					serverEvent.BuildInfo.Duration = MakeDuration(coreEvent.BuildInfo.Duration);
					serverEvent.BuildInfo.Result = (ExpressActionResult)coreEvent.BuildInfo.Result;
					serverEvent.BuildInfo.Error = MakeErrorInfo(coreEvent.BuildInfo.Error);
					break;

				case CoreAnalyticUpdateStage.Install:
					serverEvent.Stage = ExpressUpdateStage.Install;
					serverEvent.InstallInfo = new ExpressInstallInfo();
					serverEvent.InstallInfo.Duration = MakeDuration(coreEvent.InstallInfo.Duration);
					serverEvent.InstallInfo.Result = (ExpressActionResult)coreEvent.InstallInfo.Result;
					serverEvent.InstallInfo.Error = MakeErrorInfo(coreEvent.InstallInfo.Error);

					// The flags are expanded into a list in a fixed order, so AdditionalBackups
					// combined with LowStoragePercentage gives two entries in that order.
					var serverInterrogators = new List<ExpressInterrogatorOption>();
					var coreInterrogators = coreEvent.InstallInfo.InterrogatorOptionsShown;
					AddInterrogatorOptionIfHasFlag(serverInterrogators, coreInterrogators, CoreInterrogatorOptions.AdditionalBackups);
					AddInterrogatorOptionIfHasFlag(serverInterrogators, coreInterrogators, CoreInterrogatorOptions.MinimumSpaceRequired);
					AddInterrogatorOptionIfHasFlag(serverInterrogators, coreInterrogators, CoreInterrogatorOptions.LowStoragePercentage);
					serverEvent.InstallInfo.InterrogatorOptionsShown = serverInterrogators;
					// The selected option is converted as a single value, so a combination of
					// flags becomes None.
					serverEvent.InstallInfo.InterrogatorOptionSelected = ConvertInterrogatorOption(coreEvent.InstallInfo.InterrogatorOptionSelected);

					var serverLocations = new List<ExpressInstallLocation>();
					var coreLocations = coreEvent.InstallInfo.SupportedInstallLocations;
					AddInstallLocationIfHasFlag(serverLocations, coreLocations, CoreInstallLocations.Unit);
					AddInstallLocationIfHasFlag(serverLocations, coreLocations, CoreInstallLocations.Computer);
					serverEvent.InstallInfo.SupportedInstallLocations = serverLocations;

					var selectedLocations = new List<ExpressInstallLocation>();
					var selectedLocation = coreEvent.InstallInfo.SelectedInstallLocations;
					AddInstallLocationIfHasFlag(selectedLocations, selectedLocation, CoreInstallLocations.Unit);
					AddInstallLocationIfHasFlag(selectedLocations, selectedLocation, CoreInstallLocations.Computer);
					serverEvent.InstallInfo.SelectedInstallLocations = selectedLocations;

					// IsSdInstall is sent only when the unit was among the selected locations.
					if (selectedLocation.HasFlag(CoreInstallLocations.Unit)) {
						serverEvent.InstallInfo.IsSdInstall = coreEvent.InstallInfo.IsSdInstall;
					}
					// All sizes are copied in KB, and part number lists are copied into new lists.
					serverEvent.InstallInfo.PreInstallFreeKb = coreEvent.InstallInfo.PreInstallFreeKB;
					serverEvent.InstallInfo.PostInstallFreeKb = coreEvent.InstallInfo.PostInstallFreeKB;
					serverEvent.InstallInfo.TransferredKb = coreEvent.InstallInfo.TransferredKB;
					serverEvent.InstallInfo.RemovedFilesKb = coreEvent.InstallInfo.RemovedFilesKB;
					serverEvent.InstallInfo.AverageSpeedKbps = coreEvent.InstallInfo.AverageSpeedKBps;
					serverEvent.InstallInfo.InstalledPartNumbers = new List<string>(coreEvent.InstallInfo.InstalledPartNumbers);
					serverEvent.InstallInfo.RemovedPartNumbers = new List<string>(coreEvent.InstallInfo.RemovedPartNumbers);
					serverEvent.InstallInfo.UnaffectedPartNumbers = new List<string>(coreEvent.InstallInfo.UnaffectedPartNumbers);
					break;

				case CoreAnalyticUpdateStage.Unspecified:
					serverEvent.Stage = ExpressUpdateStage.Unspecified;
					break;
			}

			request.UpdateStageEndedEvents.Add(serverEvent);
		}

		/// <summary>
		/// Adds the converted option only when the flag is set. Passing a single flag guarantees
		/// ConvertInterrogatorOption gets a value it recognizes.
		/// </summary>
		private void AddInterrogatorOptionIfHasFlag(List<ExpressInterrogatorOption> serverOptions, CoreInterrogatorOptions coreOptions,
			CoreInterrogatorOptions optionToAdd) {
			if (coreOptions.HasFlag(optionToAdd)) {
				serverOptions.Add(ConvertInterrogatorOption(optionToAdd));
			}
		}

		/// <summary>
		/// Same approach for install locations: one flag is checked and converted at a time.
		/// </summary>
		private void AddInstallLocationIfHasFlag(List<ExpressInstallLocation> serverLocations, CoreInstallLocations coreLocations,
			CoreInstallLocations locationToAdd) {
			if (coreLocations.HasFlag(locationToAdd)) {
				serverLocations.Add(ConvertInstallLocation(locationToAdd));
			}
		}

		/// <summary>
		/// Event reports use this richer client descriptor, which carries the component, its
		/// version and the installation GUID. The locale is sent as given, without the conversion
		/// MakeClient applies.
		/// </summary>
		private EventClientInfo MakeEventClientInfo(string component, string version, string localeCode) {
			return new EventClientInfo {
				ApplicationName = "Dorleren Express", ApplicationVersion = version, Component = component, ComputerGuid = Program.Instance.InstallationGuid,
				LocaleCode = localeCode, OperatingSystemType = "Windows", OperatingSystemVersion = GEnvironment.GetOSVersion()
			};
		}

		/// <summary>
		/// Converts an exception and its InnerException chain into nested ErrorInfo objects, so an
		/// exception wrapping one inner exception gives two levels. Null gives null, which keeps
		/// optional errors absent.
		/// </summary>
		private ErrorInfo MakeErrorInfo(System.Exception exception)
		{
			if (exception == null) {
				return null;
			}

			return new ErrorInfo {
				Type = exception.GetType().ToString(),
				Message = exception.Message,
				StackTrace = exception.StackTrace,
				InnerError = MakeErrorInfo(exception.InnerException)
			};
		}

		/// <summary>
		/// The CoreException overload takes its type name from the Type property instead of from
		/// the runtime type.
		/// </summary>
		private ErrorInfo MakeErrorInfo(CoreException coreException) {
			if (coreException == null) {
				return null;
			}

			return new ErrorInfo {
				Type = coreException.Type,
				Message = coreException.Message,
				StackTrace = coreException.StackTrace,
				InnerError = MakeErrorInfo(coreException.InnerException)
			};
		}

		/// <summary>
		/// The Duration alias refers to CoreDuration, so the server type of the same name is
		/// spelled out in full to tell the two apart.
		/// </summary>
		private Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics.Duration MakeDuration(Duration coreDuration) {
			if (coreDuration == null) {
				return null;
			}

			return new Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.Analytics.Duration {
				TimeStarted = coreDuration.TimeStarted,
				TimeEnded = coreDuration.TimeEnded
			};
		}

		/// <summary>
		/// Both overloads send only the unit id and software identity, and return null for a null
		/// input.
		/// </summary>
		private AnalyticUnitInfo MakeUnitInfo(CoreDevice coreDevice) {
			if (coreDevice == null) {
				return null;
			}

			return new AnalyticUnitInfo {
				UnitId = coreDevice.UnitId,
				SoftwarePartNumber = coreDevice.SoftwarePartNumber,
				SoftwareVersion = coreDevice.SoftwareVersion
			};
		}

		private AnalyticUnitInfo MakeUnitInfo(CoreAnalyticDeviceInfo coreDevice) {
			if (coreDevice == null) {
				return null;
			}

			return new AnalyticUnitInfo {
				UnitId = coreDevice.UnitId,
				SoftwarePartNumber = coreDevice.SoftwarePartNumber,
				SoftwareVersion = coreDevice.SoftwareVersion
			};
		}

		/// <summary>
		/// Only exact single values map to an option. A combination of flags, or no flag, gives
		/// None.
		/// </summary>
		private ExpressInterrogatorOption ConvertInterrogatorOption(CoreInterrogatorOptions option) {
			switch (option) {
				case CoreInterrogatorOptions.AdditionalBackups:
					return ExpressInterrogatorOption.AdditionalBackups;

				case CoreInterrogatorOptions.MinimumSpaceRequired:
					return ExpressInterrogatorOption.MinimumSpaceRequired;

				case CoreInterrogatorOptions.LowStoragePercentage:
					return ExpressInterrogatorOption.LowStoragePercentage;

				default:
					return ExpressInterrogatorOption.None;
			}
		}

		/// <summary>
		/// Only a single Computer or Unit value maps to a location. Computer and Unit together give
		/// None.
		/// </summary>
		private ExpressInstallLocation ConvertInstallLocation(CoreInstallLocations location) {
			switch (location) {
				case CoreInstallLocations.Computer:
					return ExpressInstallLocation.ComputerOnly;

				case CoreInstallLocations.Unit:
					return ExpressInstallLocation.ExpressDevice;

				default:
					return ExpressInstallLocation.None;
			}
		}

		/// <summary>
		/// A null device list is treated as empty, so the request is still sent without units. The
		/// locale comes from the current culture.
		/// </summary>
		public List<CoreNotificationDto> GetNotifications(List<CoreDevice> devices) {
			using (var scope = new GLogScope()) {
				if (devices == null) {
					devices = new List<CoreDevice>();
				}
				scope.Log(devices.StringJoin(x => x.UnitId), "devices");

				var result = new List<CoreNotificationDto>();
				var client = MakeClient(GCulture.GetCurrentCulture().Name);

				var notificationResponse = RequestGetNotifications(client, devices);
				// A null reply or a null message list returns an empty list.
				if (notificationResponse != null && notificationResponse.Messages != null) {
					foreach (var message in notificationResponse.Messages) {
						result.Add(CreateNotification(message));
					}
				}

				scope.Log("Retrieved {0} device notifications", result.Count);
				return result;
			}
		}

		private NotificationsResponse RequestGetNotifications(Client client, List<CoreDevice> devices) {
			var request = new NotificationsRequest();
			request.ClientInfo = client;
			// One BasicUnitInfo is sent for each device, in list order.
			request.Units = (
				from x in devices
				select MakeBasicUnit(x)
				).ToList();

			var address = GetCommandAddress("ApplicationService/GetNotifications");
			return ProtoRequest<NotificationsResponse>(address, request);
		}

		/// <summary>
		/// UnitId is kept only for Device-type messages, and a missing id becomes 0. All other
		/// message types get 0.
		/// </summary>
		private CoreNotificationDto CreateNotification(NotificationMessage message)
		{
			var result = new CoreNotificationDto {
				Type = message.Type,
				Level = (CoreNotificationLevel)message.Level,
				Title = message.Title ?? String.Empty,
				Message = message.Message ?? String.Empty,
				UnitId = message.Type != NotificationMessageType.Device ? 0 :  (message.UnitId ?? 0),
				LinkText = message.LinkText ?? String.Empty,
				LinkURL = message.LinkUrl ?? String.Empty
			};

			return result;
		}
		#endregion
	}
}
