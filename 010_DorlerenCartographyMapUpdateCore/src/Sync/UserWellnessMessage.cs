/*
 * Holds a user's wellness data read from JSON: an id, profile details and sleep settings, each
 * mapped by its JsonProperty key.
 */
using System;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    public class UserWellnessData
    {
		[JsonProperty("id")]
	    public Int64 Id { get; set; }

		[JsonProperty("userData")]
	    public UserWellnessInfo UserData { get; set; }

		[JsonProperty("userSleep")]
	    public UserWellnessSleep UserSleep { get; set; }
    }

    public class UserWellnessInfo
    {
		[JsonProperty("gender")]
	    public string Gender { get; set; }

		/// <summary>
		/// The nullable numbers and date stay null when the JSON omits them or sends null, so an
		/// absent value is not confused with zero.
		/// </summary>
		[JsonProperty("weight")]
	    public double? Weight { get; set; }

		[JsonProperty("height")]
	    public double? Height { get; set; }

		[JsonProperty("timeFormat")]
	    public string TimeFormat { get; set; }

		[JsonProperty("birthDate")]
	    public DateTime? Birthdate { get; set; }

		[JsonProperty("measurementSystem")]
	    public string MeasurementSystem { get; set; }

		[JsonProperty("activityLevel")]
	    public string ActivityLevel { get; set; }
    }

    public class UserWellnessSleep
    {
		/// <summary>
		/// Nullable, so a missing time stays null rather than becoming 0.
		/// </summary>
		[JsonProperty("sleepTime")]
	    public int? SleepTime { get; set; }

		[JsonProperty("wakeTime")]
	    public int? WakeTime { get; set; }
    }
}
