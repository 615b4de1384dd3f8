/*
 * Fetches the garage content list from the remote service and turns each returned item into a
 * CoreGarageUpdate. GetGarageContent sends a request tagged with the current culture's name
 * through the inherited ProtoRequest, then maps every item through CreateGarageUpdate. All callers
 * share the one instance reached through Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Update;
using Dorleren.Cartography.MapUpdate.GLib.Globalization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate;

namespace Dorleren.Cartography.MapUpdate.CoreService.RemoteService
{
	/// <summary>
	/// The service's single way to the remote servers: the protobuf calls of CoreProtobufService
	/// (notifications included) plus the garage content list.
	/// </summary>
	internal sealed class CoreRemoteService : CoreProtobufService
	{
		private static readonly CoreRemoteService s_instance = new CoreRemoteService();

		public static CoreRemoteService Instance {
			get { return s_instance; }
		}

		/// <summary>
		/// Private, so Instance is the only way to get the service.
		/// </summary>
		private CoreRemoteService() {
		}

		public List<CoreGarageUpdate> GetGarageContent() {
			using (var scope = new GLogScope()) {
				var request = new GarageContentRequest { ClientInfo = MakeClient(GCulture.GetCurrentCulture().Name) };
				var response = ProtoRequest<GarageContentResponse>(GetCommandAddress("MapUpdateService/GetGarageContent"), request);

				var result = new List<CoreGarageUpdate>();
				// A null response or a null item list gives an empty list rather than an error.
				if (response != null && response.Items != null) {
					result.AddRange(response.Items.Select(CreateGarageUpdate));
				}

				scope.Log("Retrieved {0} garage items", result.Count);
				return result;
			}
		}

		private CoreGarageUpdate CreateGarageUpdate(GarageContentItem item) {
			// An unknown content type is kept as None.
			CoreGarageContentType contentType;
			// The parse ignores case, so "map" and "Map" give the same content type.
			Enum.TryParse(item.ContentType, true, out contentType);

			// Null strings and lists in the item become empty ones, so these members are never
			// null for callers.
			var update = new CoreGarageUpdate(contentType) {
				Id = item.Id,
				DisplayName = item.DisplayName ?? String.Empty,
				LongDescription = item.LongDescription ?? String.Empty,
				ContentFile = MakeFileFromUrl(item.ContentUrl, CoreFileType.Deliverable),
				PreviewFiles = (item.PreviewUrls ?? new List<UrlDto>()).Select(x => MakeFileFromUrl(x, CoreFileType.PreviewImage)).ToList(),
				IsFeatured = item.IsFeatured,
				UpdatedDate = item.UpdatedDate,
				RelatedKeys = item.RelatedKeys ?? new List<string>()
			};
			// CoreGarageUpdate.Description is the download description; this is the item's own.
			((CoreGarageUpdateDto)update).Description = item.Description ?? String.Empty;
			return update;
		}
	}
}
