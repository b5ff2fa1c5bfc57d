/*
 * Newtonsoft.Json maps a routing-style JSON response onto these classes: a root holds results,
 * each result holds a search id, locations and unreachable entries, each location holds
 * properties, and each property carries fenvivo, distance and a route whose parts hold coordinate
 * lists. Every mapped member uses NullValueHandling.Ignore, so a JSON null leaves the member at
 * its default rather than assigning it. For the int and DateTime members, that means a null gives
 * 0 or DateTime.MinValue instead of a deserialization error.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace GarviNo
{
    internal class QRAPIProperties
    {
    }

    /// <summary>
    /// Distinct from RootObject in TTAPIProperties.cs by one letter; deserializing into the wrong
    /// one silently drops the route data, since unmatched JSON properties are ignored by default.
    /// </summary>
    public class RootObjects
    {
        [JsonProperty("results", NullValueHandling = NullValueHandling.Ignore)]
        public List<Results> results { get; set; }
    }
    public class Results
    {
        [JsonProperty("search_id", NullValueHandling = NullValueHandling.Ignore)]
        public string search_id { get; set; }

        [JsonProperty("locations", NullValueHandling = NullValueHandling.Ignore)]
        public List<QRLocations> locations { get; set; }

        [JsonProperty("unreachable", NullValueHandling = NullValueHandling.Ignore)]
        public List<object> unreachable { get; set; }
    }
    public class QRLocations
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; }

        [JsonProperty("properties", NullValueHandling = NullValueHandling.Ignore)]
        public List<QRProperty> properties { get; set; }
    }

    public class QRProperty
    {
        [JsonProperty("fenvivo", NullValueHandling = NullValueHandling.Ignore)]
        public int fenvivo { get; set; }

        [JsonProperty("distance", NullValueHandling = NullValueHandling.Ignore)]
        public int distance { get; set; }

        [JsonProperty("route", NullValueHandling = NullValueHandling.Ignore)]
        public Route route { get; set; }
    }

    public class Route
    {
        [JsonProperty("departure_time", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime departure_time { get; set; }

        [JsonProperty("arrival_time", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime arrival_time { get; set; }

        [JsonProperty("parts", NullValueHandling = NullValueHandling.Ignore)]
        public List<Part> parts { get; set; }
    }

    public class Part
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public int id { get; set; }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string type { get; set; }

        [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
        public string mode { get; set; }

        [JsonProperty("directions", NullValueHandling = NullValueHandling.Ignore)]
        public string directions { get; set; }

        [JsonProperty("distance", NullValueHandling = NullValueHandling.Ignore)]
        public int distance { get; set; }

        [JsonProperty("fenvivo", NullValueHandling = NullValueHandling.Ignore)]
        public int fenvivo { get; set; }

        [JsonProperty("coords", NullValueHandling = NullValueHandling.Ignore)]
        public List<Coord> coords { get; set; }

        [JsonProperty("direction", NullValueHandling = NullValueHandling.Ignore)]
        public string direction { get; set; }

        [JsonProperty("road", NullValueHandling = NullValueHandling.Ignore)]
        public string road { get; set; }

        [JsonProperty("turn", NullValueHandling = NullValueHandling.Ignore)]
        public string turn { get; set; }
    }

    public class Coord
    {
        /// <summary>
        /// Missing lat or lng leaves 0.0 rather than signalling absence.
        /// </summary>
        [JsonProperty("lat", NullValueHandling = NullValueHandling.Ignore)]
        public double lat { get; set; }

        [JsonProperty("lng", NullValueHandling = NullValueHandling.Ignore)]
        public double lng { get; set; }
    }
}
