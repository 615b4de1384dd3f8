/*
 * Holds a social profile read from JSON. Each property maps to the camel-case key in its
 * JsonProperty attribute, and the profile image comes as three URLs, one per size. Fields missing
 * from the JSON stay null, or 0 for ProfileId.
 */
using System;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
	public class SocialProfileResponse
	{
		[JsonProperty("profileId")]
		public Int64 ProfileId { get; set; }

		[JsonProperty("displayName")]
		public string DisplayName { get; set; }

		[JsonProperty("fullName")]
		public string FullName { get; set; }

		[JsonProperty("profileImageUrlLarge")]
		public string ProfileImageUrlLarge { get; set; }

		[JsonProperty("profileImageUrlMedium")]
		public string ProfileImageUrlMedium { get; set; }

		[JsonProperty("profileImageUrlSmall")]
		public string ProfileImageUrlSmall { get; set; }

		[JsonProperty("location")]
		public string Location { get; set; }

		public SocialProfileResponse()
		{
		}
	}
}
