using System.Collections.Generic;

namespace GarviNo
{
    /// <summary>
    /// GeoJSON FeatureCollection that QTLoadResult serializes for JSON To Features.
    /// </summary>
    internal class FeatureObjectClass
    {
        public string type { get; set; }
        public List<features> features { get; set; }
    }

    internal class features
    {
        public string type { get; set; }
        public string id { get; set; }
        /// <summary>
        /// A geometry (Point) or a QRgeometry (LineString).
        /// </summary>
        public object geometry { get; set; }
        public IDictionary<string, object> properties { get; set; }
    }

    internal class geometry
    {
        public string type { get; set; }
        /// <summary>
        /// [lng, lat]
        /// </summary>
        public double[] coordinates { get; set; }
    }

    internal class QRgeometry
    {
        public string type { get; set; }
        public List<double[]> coordinates { get; set; }
    }

    /// <summary>
    /// Geocoding reply: a FeatureCollection of Point features.
    /// </summary>
    internal class GGeocodingFeatureClass
    {
        public List<Feature> features { get; set; }

        internal class Feature
        {
            public geometry geometry { get; set; }
        }
    }
}
