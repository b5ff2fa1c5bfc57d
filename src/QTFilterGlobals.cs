/*
 * Process-wide static settings with defaults, read and changed from anywhere. Initializers run
 * once when the class is first touched, so QTFTime_zone and ArrivalTime hold the UTC time of that
 * moment and are never refreshed. QTFTime, Lat, Lng and Address start null until assigned.
 */
using System;
using System.Linq;

namespace GarviNo
{
    internal class QTFilterGlobals
    {
        public static string Id { get; set; } ="public transport from Trafalgar Square";
        public static string Transportation_type { get; set; } = "public_transport";
        public static string QTFTime { get; set; }
        /// <summary>
        /// DateTime.ToString() formats with the current culture, so the text layout varies by
        /// machine locale.
        /// </summary>
        public static string QTFTime_zone { get; set; } = DateTime.UtcNow.ToString();
        public static int Fenvivo { get; set; } = 900;
        public static string Searches_type { get; set; } = "Leaving";
        public static string ArrivalTime { get; set; } = DateTime.UtcNow.ToString();
        public static TimeZoneInfo Time_zone { get; set; } = TimeZoneInfo.Utc;
        public static string Lat { get; set; }
        public static string Lng { get; set; }
        public static string Address { get; set; }
        public static string Url { get; set; } = "/v4/time-filter";
        public static string RouteUrl { get; set; } = "/v4/routes";
        /// <summary>
        /// Plain int with no bounds check; zero or negative values are stored as given.
        /// </summary>
        public static int max_results { get; set; } = 3;
        /// <summary>
        /// Free text, not a TimeSpan, so any arithmetic needs parsing first.
        /// </summary>
        public static string journeyTime { get; set; } = "15 Minutes";

    }
}
