/*
 * Maps a reply whose "matches" object is keyed by string, each entry holding an optional match or
 * deleted marker.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    public class MatchesResponse
    {
        [JsonProperty("matches")]
        public Dictionary<string, Matches> Matches { get; set; }
    }

    public class Matches 
    {
        [JsonProperty("deletedMatch")]
        public object Deleted { get; set; }

        [JsonProperty("match")]
        public MatchingActivity Match { get; set; }

        /// <summary>
        /// Computed only; JsonIgnore keeps it out of serialized JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsNew
        {
            // New only when the server sent neither a match nor a deleted marker for this key.
            get { return Match == null && Deleted == null; }
        }
    }

    public class MatchingActivity 
    {
        [JsonProperty("activityId")]
        public long ActivityId { get; set; }
    }
}
