/*
 * Plain JSON shapes for the unit upload settings reply: a list of data types, each with upload
 * locations and expected source files. GetUnitUploadSettingsDelegate uses the top class as its
 * response type and may overwrite every location's Url before returning it.
 */
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting.Requests
{
	public class GetUnitUploadSettingsResponse
	{
		/// <summary>
		/// Each JsonProperty spells out the wire name, so renaming a C# property does not change
		/// the JSON field it binds to.
		/// </summary>
		[JsonProperty( "AuthenticationServiceUrl" )]
		public string AuthenticationServiceUrl { get; set; }

		[JsonProperty( "DataTypes" )]
		public List<UploadSettingsDataType> DataTypes { get; set; }

		public GetUnitUploadSettingsResponse()
		{
		}
	}

	public class UploadSettingsDataType
	{
		[JsonProperty( "DataTypeName" )]
		public string DataTypeName { get; set; }

		[JsonProperty( "UploadLocations" )]
		public List<UploadSettingsUploadLocation> UploadLocations { get; set; }

		[JsonProperty( "ExpectedSources" )]
		public List<UploadSettingsExpectedSource> ExpectedSources { get; set; }

		[JsonProperty( "ShouldDelete" )]
		public bool ShouldDelete { get; set; }

		public UploadSettingsDataType()
		{
		}
	}

	public class UploadSettingsUploadLocation
	{
		[JsonProperty( "Url" )]
		public string Url { get; set; }

		[JsonProperty( "RequiresAuthentication" )]
		public bool RequiresAuthentication { get; set; }

		[JsonProperty( "RequiresUserConsent" )]
		public bool RequiresUserConsent { get; set; }

		public UploadSettingsUploadLocation()
		{
		}
	}

	public class UploadSettingsExpectedSource
	{
		[JsonProperty( "BaseName" )]
		public string BaseName { get; set; }

		[JsonProperty( "FileExtension" )]
		public string FileExtension { get; set; }

		[JsonProperty( "Path" )]
		public string Path { get; set; }

		/// <summary>
		/// Builds a device data type entry named "ExpectedSource" that flows out of the unit. It
		/// passes Path before BaseName and FileExtension, and an empty string for the remaining
		/// text argument.
		/// </summary>
		public CoreDeviceDataTypeDto ConvertToDataTypeDto()
		{
			return new CoreDeviceDataTypeDto( "ExpectedSource", Path, BaseName, FileExtension, string.Empty, TransferDirectionType.OutputFromUnit );
		}
	}
}
