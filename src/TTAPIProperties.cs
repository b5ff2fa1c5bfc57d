/*
 * Newtonsoft.Json maps a second response shape: results with locations, each location carrying
 * properties with fenvivo, distance, a distance breakdown and fares. Only the Fares members set
 * NullValueHandling.Ignore, so a JSON null on fenvivo or distance makes deserialization throw
 * rather than yield 0.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GarviNo
{
    public class RootObject
    {
        [JsonProperty("results")]
        public List<Result> results { get; set; }
    }
    //===================================================================================
    public class Result
    {
        [JsonProperty("search_id")]
        public string search_id { get; set; }

        [JsonProperty("locations")]
        public List<dLocation> locations { get; set; }

        [JsonProperty("unreachable")]
        public List<string> unreachable { get; set; }
    }
    //===================================================================================
    public class dLocation
    {
        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("properties")]
        public List<Property> properties { get; set; }
    }
    //===================================================================================
    public class Property
    {
        /// <summary>
        /// Fenvivo as a whole number; an absent value deserializes to 0, not null.
        /// </summary>
        [JsonProperty("fenvivo")]
        public int fenvivo { get; set; }

        [JsonProperty("distance")]
        public int distance { get; set; }

        [JsonProperty("distance_breakdown")]
        public List<DistanceBreakdown> distance_breakdown { get; set; }

        /// <summary>
        /// Absent fares leaves this null, so callers must check before reading its lists.
        /// </summary>
        [JsonProperty("fares")]
        public Fares fares { get; set; }
    }
    //===================================================================================
    /// <summary>
    /// Distance per transport mode; no member is read here.
    /// </summary>
    public class DistanceBreakdown
    {
    }
    //===================================================================================
    public class Fares
    {
        /// <summary>
        /// Kept as untyped objects; a JSON null leaves the list null instead of assigning it.
        /// </summary>
        [JsonProperty("breakdown", NullValueHandling = NullValueHandling.Ignore)]
        public List<object> breakdown { get; set; }

        [JsonProperty("tickets_total", NullValueHandling = NullValueHandling.Ignore)]
        public List<object> tickets_total { get; set; }
    }


}
