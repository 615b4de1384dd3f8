using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Newtonsoft.Json;
using System.Net;


namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests
{
	/// <summary>
	/// Fetches the upload settings for m_device's unit as JSON. Both type arguments are the
	/// response type.
	/// </summary>
	public class GetUnitUploadSettingsDelegate : CoreJsonDelegate<GetUnitUploadSettingsResponse, GetUnitUploadSettingsResponse>
	{
		/// <summary>
		/// The address of the target API endpoint.
		/// </summary>
		protected override string Address
		{
			get
			{
				// The unit ID is inserted into the path as given, with no escaping.
				return string.Format( "{0}/UploadConfigurationService/UnitUploadSettings/{1}?clientId=YOUR_CLIENT_ID", CoreOverride.OmtBaseUrl, m_device.UnitID );
			}
		}

		/// <summary>
		/// The HTTP method to use when sending the delegate to the API endpoint.
		/// </summary>
		protected override string HttpMethod
		{
			get
			{
				return "GET";
			}
		}

		/// <summary>
		/// The Content-Type HTTP header to use when sending the delegate to the API endpoint.
		/// </summary>
		protected override string ContentType
		{
			get
			{
				return "application/octet-stream";
			}
		}

		private readonly IDevice m_device;

		public GetUnitUploadSettingsDelegate( IDevice device )
		{
			m_device = device;
		}
		
		protected override GetUnitUploadSettingsResponse TranslateResponse( GetUnitUploadSettingsResponse response, HttpWebResponse webResponse )
		{
			// When an upload URL override is set, every upload location in the response is
			// redirected to it. Null DataTypes or UploadLocations lists would throw here.
			if ( !string.IsNullOrWhiteSpace( CoreOverride.ConnectUploadUrl ) )
			{
				foreach ( UploadSettingsDataType dataType in response.DataTypes )
				{
					foreach ( UploadSettingsUploadLocation uploadLocation in dataType.UploadLocations )
					{
						uploadLocation.Url = CoreOverride.ConnectUploadUrl;
					}
				}
			}

			return response;
		}
	}
}
