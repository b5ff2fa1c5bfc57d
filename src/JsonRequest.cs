/*
 * Turns two map points into a route request for QTJsonRequest.CreateRouteJsonRequest. Points
 * arrive in one of two ways. In the first, each completed point sketch on the map is converted to
 * longitude and latitude and appended to a shared rootclass. In the second, LoadResults receives a
 * list of points, expected as origin then destination. In both paths the first stored point is
 * labelled "source" and the second "destination", and arrivalLocation gets a role name that
 * depends on Globals.Route_searches_type. The click path clears its shared state after each pair,
 * so the third click starts a new route.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace GarviNo
{
    /// <summary>
    /// Holds one position, with the X value stored as lng and the Y value as lat.
    /// </summary>
    internal class latLong
    {
        public double lat
        {
            get; set;
        }

        public double lng
        {
            get; set;
        }
    }
    /// <summary>
    /// Range settings with an on/off flag, a width and a result cap; the range members below are
    /// typed object, so this or any other shape can be assigned to them.
    /// </summary>
    internal class ranges
    {
        public bool enabled
        {
            get; set;
        }

        public int width
        {
            get; set;
        }

        public int max_results
        {
            get; set;
        }
    } 
    internal class types
    {
        public string type
        {
            get; set;
        }
    }
    /// <summary>
    /// A search that starts at one departure location and lists several arrival ids. coords,
    /// transportation and range are typed object, so the assigned value decides their JSON shape,
    /// and departure_time is plain text, not a DateTime.
    /// </summary>
    internal class departure_Items 
    {
        public string id
        {
            get;set;
        }

        public string departure_location_id
        {
            get; set;
        }

        public List<string> arrival_location_ids
        {
            get; set;
        }

        public object coords
        {
            get; set;
        }

        public  object transportation
        {
            get; set;
        }

        public string departure_time
        {
            get; set;
        }

        public int fenvivo
        {
            get; set;
        }

        public  object range
        {
            get; set;
        }

        public List<string> properties
        {
            get; set;
        }
    }

    /// <summary>
    /// One named point: id is the label other searches refer to ("source" or "destination" here)
    /// and coords is its position.
    /// </summary>
    internal class  Locations
    {
        public string id
        {
            get; set;
        }

        public latLong coords
        {
            get; set;
        }

        public int fenvivo
        {
            get; set;
        }
    }
    /// <summary>
    /// Request root. Only locations is filled by the code here; departure_searches and
    /// arrival_searches are left null.
    /// </summary>
    internal class rootclass
    {
        public List<Locations> locations
        {
            get;set;
        }

        public List<departure_Items> departure_searches
        {
            get; set;
        }

        public List<arrival_item> arrival_searches
        {
            get; set;
        }
    }

    /// <summary>
    /// Mirror of departure_Items for searches that end at one arrival location and start from
    /// several departure ids, with arrival_time in place of departure_time.
    /// </summary>
    internal class arrival_item
    {
        public string id
        {
            get;
            set;
        }

        public List<string> departure_location_ids
        {
            get; set;
        }

        public string arrival_location_id
        {
            get; set;
        }

        public object coords
        {
            get; set;
        }

        public object transportation
        {
            get; set;
        }

        public string arrival_time
        {
            get; set;
        }

        public int fenvivo
        {
            get; set;
        }

        public object range
        {
            get; set;
        }

        public List<string> properties
        {
            get; set;
        }
    }

    /// <summary>
    /// Map tool that collects two clicked points, or two points passed to LoadResults, into a
    /// rootclass. It then hands them to QTJsonRequest as a "source" and a "destination" location
    /// with the fenvivo, distance and route properties.
    /// </summary>
    internal class QuickRoute_Enable : MapTool
    {
        /// <summary>
        /// Collects locations between clicks; a fresh instance replaces it after each completed
        /// pair and at the start of LoadResults.
        /// </summary>
        private rootclass rootclass;
        private QTJsonRequest jsonRequest;
        /// <summary>
        /// The properties "fenvivo", "distance" and "route", passed with every request; assigned
        /// only when the credentials check in the constructor passes.
        /// </summary>
        private string[] SearchProperties;
        /// <summary>
        /// Role names sent to CreateRouteJsonRequest, filled by the click logic or by LoadResults
        /// according to Globals.Route_searches_type.
        /// </summary>
        private List<string> arrivalLocation;
        public QuickRoute_Enable()
        {
            // Setup happens only when both Globals.App_id and Globals.Api_key are non-empty;
            // otherwise only the message is shown and these fields remain null.
            if (Globals.App_id != "" && Globals.Api_key != "")
            {
                rootclass = new rootclass();
                rootclass.locations = new List<Locations>();
                arrivalLocation = new List<string>();

                // Point sketches in map coordinates, so each click finishes in
                // OnSketchCompleteAsync with a single MapPoint.
                IsSketchTool = true;
                SketchType = SketchGeometryType.Point;
                SketchOutputMode = SketchOutputMode.Map;
                Globals.widget_name = "QuickRoute";
                SearchProperties = new string[] { "fenvivo", "distance", "route" };
            }
            else
            {
                MessageBox.Show(@"Error: You need a FenviVo platform API key to make requests. Please head to http://docs.routeservice.example/overview/getting-keys/ to obtain one, and enter it in the plugin's setting dialog.");
            }
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }

        protected override void OnToolMouseDown(MapViewMouseButtonEventArgs e)
        {
            base.OnToolMouseDown(e);
        }
        /// <summary>
        /// Runs on QueuedTask and resolves to true unless something throws; casting the geometry to
        /// MapPoint holds because SketchType is Point.
        /// </summary>
        protected override Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            double ptlng = 0.0;
            double ptlat = 0.0;
            return ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {

                // Web Mercator (3857) to WGS84 (4326), used only when the clicked coordinates fall
                // outside the degree ranges.
                SpatialReference webMercator = SpatialReferenceBuilder.CreateSpatialReference(3857);
                SpatialReference wgs84 = SpatialReferenceBuilder.CreateSpatialReference(4326);
                //projection in line with camera coordinates
                ProjectionTransformation transformation = ProjectionTransformation.Create(webMercator, wgs84);

                string locationType = "source";
                string lngValue = ((MapPoint)geometry).X.ToString();
                string latValue = ((MapPoint)geometry).Y.ToString();

                MapView QuickActiveMapView = MapView.Active;
                GeocodeUtils.UpdateMapOverlay((MapPoint)geometry, QuickActiveMapView);
                // Coordinates within ±180 and ±90 are taken as degrees as they are; anything else
                // is projected. Example: a click at X 1,113,195, Y 0 fails the check and projects
                // to about lng 10, lat 0.
                if(!ValidateLatLng(lngValue, latValue))
                {
                    Geometry projectPoint = GeometryEngine.Instance.ProjectEx(geometry, transformation);
                    ptlng = ((MapPoint)projectPoint).X;
                    ptlat = ((MapPoint)projectPoint).Y;
                }
                else
                {
                    ptlng = ((MapPoint)geometry).X;
                    ptlat = ((MapPoint)geometry).Y;
                }


                // In both branches the first stored point is "source" and the second
                // "destination"; only the arrivalLocation entry differs. With "Leaving": click 1
                // is source and adds nothing, click 2 is destination and adds "destination".
                // Otherwise click 1 is source and adds "source", click 2 is destination.
                if(Globals.Route_searches_type == "Leaving")
                {
                    locationType = "source";
                    if(rootclass.locations.Count >=1)
                    {
                        locationType = "destination";
                        arrivalLocation.Add(locationType);

                    }
                    rootclass.locations.Add(new Locations() { id = locationType, coords = new latLong() { lat = ptlat, lng = ptlng } });
                }
                else
                {
                    locationType = "destination";
                    if(rootclass.locations.Count == 0)
                    {
                        locationType = "source";
                        arrivalLocation.Add(locationType);

                    }
                    rootclass.locations.Add(new Locations() { id = locationType, coords = new latLong() { lat = ptlat, lng = ptlng } });

                }
                // The request is sent only on the second point. The three fields are then replaced
                // so the next click begins a new pair instead of growing the list past two.
                if (rootclass.locations.Count == 2)
                {
                    jsonRequest = new QTJsonRequest();

                    jsonRequest.CreateRouteJsonRequest(rootclass, arrivalLocation, SearchProperties, @"LineString");
                    rootclass = new rootclass();
                    rootclass.locations = new List<Locations>();
                    arrivalLocation = new List<string>();
                }

                return true;
            });
        }
        
        public bool ValidateLatLng(string lngval, string latval)
        {
            double lng = Convert.ToDouble(lngval);
            double lat = Convert.ToDouble(latval);
            if (lng >= -180 && lng <= 180 &&
                lat >= -90 && lat <= 90)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a request from a prepared list without the click flow; any points left by earlier
        /// clicks are discarded first.
        /// </summary>
        public void LoadResults(List<MapPoint> mapPointList)
        {
            rootclass = new rootclass();
            rootclass.locations = new List<Locations>();
            arrivalLocation = new List<string>();


            // Unlike the click path, the role name is chosen once before the loop, since the whole
            // list is already known.
            string[] locationTpe = new string[2] { "source", "destination" };
            if (Globals.Route_searches_type == "Leaving")
            {
                arrivalLocation.Add(locationTpe[1]);
            }
            else
            {
                arrivalLocation.Add(locationTpe[0]);
            }

            // Index 0 becomes "source" and index 1 "destination"; a third point would index past
            // locationTpe and throw outside the try below. X and Y are copied with no projection,
            // so the points must already be in degrees.
            for (int i = 0; i < mapPointList.Count; i++)
            {
                double lng = mapPointList[i].X;
                double lat = mapPointList[i].Y;
                rootclass.locations.Add(new Locations() { id = locationTpe[i], coords = new latLong() { lat = lat, lng = lng } });
            }
            // Only the request call is guarded; a failure there is reported in a message box
            // instead of reaching the caller.
            try
            {
                jsonRequest = new QTJsonRequest();

                jsonRequest.CreateRouteJsonRequest(rootclass, arrivalLocation, SearchProperties, @"LineString");
            }
            catch (Exception err)
            {
                MessageBox.Show("Exception caught while trying to run GP tool: " + err.Message);
            }
        }

    }
}
