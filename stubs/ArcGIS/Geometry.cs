// Stand-in of ArcGIS.Core.Geometry: points, spatial references and the projection between Web
// Mercator (3857) and WGS84 (4326), the only two systems GarviNo uses.
using System;

namespace ArcGIS.Core.Geometry
{
    public class SpatialReference
    {
        internal SpatialReference(int wkid)
        {
            Wkid = wkid;
        }

        public int Wkid { get; }

        /// <summary>The geographic system under this one: WGS84 for both 3857 and 4326.</summary>
        public int GcsWkid => 4326;
    }

    public static class SpatialReferenceBuilder
    {
        public static SpatialReference CreateSpatialReference(int wkid)
        {
            // Any other WKID throws, whereas ArcGIS Pro builds any valid spatial reference.
            if (wkid != 3857 && wkid != 4326)
                throw new NotSupportedException("Spatial reference " + wkid);
            return new SpatialReference(wkid);
        }
    }

    public abstract class Geometry
    {
        public SpatialReference SpatialReference { get; internal set; }
    }

    /// <summary>The extent of a point is the point itself.</summary>
    public class Envelope : Geometry
    {
    }

    public class MapPoint : Geometry
    {
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public Envelope Extent => new Envelope { SpatialReference = SpatialReference };
    }

    public static class MapPointBuilder
    {
        public static MapPoint CreateMapPoint(double x, double y, SpatialReference spatialReference)
        {
            return new MapPoint { X = x, Y = y, SpatialReference = spatialReference };
        }
    }

    public class ProjectionTransformation
    {
        internal SpatialReference InputSpatialReference { get; private set; }
        internal SpatialReference OutputSpatialReference { get; private set; }

        public static ProjectionTransformation Create(SpatialReference input, SpatialReference output)
        {
            return new ProjectionTransformation { InputSpatialReference = input, OutputSpatialReference = output };
        }
    }

    public class GeometryEngine
    {
        private const double Radius = 6378137.0;

        public static GeometryEngine Instance { get; } = new GeometryEngine();

        public Geometry ProjectEx(Geometry geometry, ProjectionTransformation transformation)
        {
            MapPoint point = (MapPoint)geometry;
            double x = point.X, y = point.Y;
            int from = transformation.InputSpatialReference.Wkid, to = transformation.OutputSpatialReference.Wkid;
            // Only 3857 and 4326 are converted, with spherical formulas on one radius; any other
            // pair returns the coordinates unchanged, with only the spatial reference replaced.
            if (from == 3857 && to == 4326)
            {
                x = x / Radius * 180 / Math.PI;
                y = (2 * Math.Atan(Math.Exp(y / Radius)) - Math.PI / 2) * 180 / Math.PI;
            }
            else if (from == 4326 && to == 3857)
            {
                x = x * Math.PI / 180 * Radius;
                y = Radius * Math.Log(Math.Tan(Math.PI / 4 + y * Math.PI / 360));
            }
            return MapPointBuilder.CreateMapPoint(x, y, transformation.OutputSpatialReference);
        }
    }
}
