using System;
using System.Collections.Generic;

namespace GarviNo
{
    /// <summary>
    /// Shared static settings of the add-in: the service keys and endpoint, the query counter, and
    /// the options the Quick Time and Quick Route windows set for the next search.
    /// </summary>
    internal class Globals
    {
        public static string Api_key { get; set; } = "";
        public static string App_id { get; set; } = "";
        public static string customize_endpoint { get; set; } = "https://api.fenvivoapp.com";
        public static bool Disable_https { get; set; }
        public static int NoOfQueries { get; set; }
        public static string widget_name { get; set; }
        /// <summary>
        /// Relative paths; customize_endpoint is prefixed before sending.
        /// </summary>
        public static string Url { get; set; } = "/v4/time-map";
        public static string Route_Url { get; set; } = "/v4/routes";
        public static string GeocodingUrl { get; set; } = "/v4/geocoding/search?query=";

        public static string depature_id { get; set; } = "public transport from Trafalgar Square";
        public static string depature_transportation_type { get; set; } = "public_transport";
        public static string depature_departure_time { get; set; } = DateTime.UtcNow.ToString();
        public static TimeZoneInfo depature_time_zone { get; set; } = TimeZoneInfo.Utc;
        public static int depature_fenvivo { get; set; } = 900;
        public static string searches_type { get; set; } = "Leaving";
        /// <summary>
        /// Journey times in minutes; one area is asked for each.
        /// </summary>
        public static List<int> journeyTime { get; set; } = new List<int>() { 15 };

        public static string Route_Id { get; set; } = "public transport from Trafalgar Square";
        public static string arrival_id { get; set; } = "public transport to Trafalgar Square";
        public static string Route_depature_transportation_type { get; set; } = "public_transport";
        public static string Route_depature_departure_time { get; set; } = DateTime.UtcNow.ToString();
        public static TimeZoneInfo Route_depature_time_zone { get; set; } = TimeZoneInfo.Utc;
        public static int Route_depature_fenvivo { get; set; } = 900;
        public static string Route_searches_type { get; set; } = "Leaving";
        public static int max_results { get; set; } = 3;
        public static string Route_lat { get; set; }
        public static string Route_lng { get; set; }
        public static string Route_address { get; set; }
    }
}
