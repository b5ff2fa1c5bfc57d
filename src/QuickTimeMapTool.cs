/*
 * Lets the user click a point on the map, sends a travel search for that point as JSON to a
 * configured web endpoint, and draws the returned shape as a new feature class. The constructor or
 * RunMaptool turns on point sketching only when both credentials in Globals are non-empty. When a
 * sketch completes, OnSketchCompleteAsync builds the request from Globals and the clicked point,
 * calls PostRequest, and passes the body to LoadResult unless it reports a 422 status. LoadResult
 * writes the first result's shell as a GeoJSON polygon to a file and imports it with a
 * geoprocessing tool that adds the output to the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Core.Geoprocessing;
using System.Net;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using System.Dynamic;
using Newtonsoft.Json.Linq;


namespace GarviNo
{
    /// <summary>
    /// Map tool whose whole job happens in OnSketchCompleteAsync; the activate and mouse-down
    /// overrides only defer to the base class.
    /// </summary>
    class QuickTimeMapTool : MapTool
    {
        /// <summary>
        /// Replaced with a new instance on every completed sketch and serialized as the whole
        /// request body.
        /// </summary>
        private rootclass rootclass;

        public QuickTimeMapTool()
        {
            // If either credential is empty, a message is shown and sketch settings stay at their
            // defaults, so no sketch completes and no request is sent.
            if (Globals.App_id != "" && Globals.Api_key != "")
            {
                IsSketchTool = true;
                SketchType = SketchGeometryType.Point;
                SketchOutputMode = SketchOutputMode.Map;
            }
            else
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error: You need a FenviVo platform API key to make requests. Please head to http://docs.garvino.com/overview/getting-keys/ to obtain one, and enter it in the plugin's setting dialog.");
        }

        /// <summary>
        /// Applies the same credential check as the constructor, so sketching can still be turned
        /// on by calling this after credentials are entered.
        /// </summary>
        public void RunMaptool()
        {
            if (Globals.App_id != "" && Globals.Api_key != "")
            {
                IsSketchTool = true;
                SketchType = SketchGeometryType.Point;
                SketchOutputMode = SketchOutputMode.Map;
            }
            else
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error: You need a FenviVo platform API key to make requests. Please head to http://docs.garvino.com/overview/getting-keys/ to obtain one, and enter it in the plugin's setting dialog.");
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }

        protected override void OnToolMouseDown(MapViewMouseButtonEventArgs e)
        {
            base.OnToolMouseDown(e);
        }
        
        public bool ValidateLatLng(string lngval, string latval)
        {
            // Check latitude (must be between -90 and 90) && longitude (must be between -180 and 180)
            var lng = Convert.ToDouble(lngval);
            var lat = Convert.ToDouble(latval);
            if (lng >= -180 && lng <= 180 && lat >= -90 && lat <= 90)
            {
                // If all validations pass
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always returns true. The request, the HTTP call and the hand-off to LoadResult all run
        /// inside one QueuedTask.
        /// </summary>
        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {

            double ptlng = 0;
            double ptlat = 0;

            await QueuedTask.Run(() =>
            {
                rootclass = new rootclass();
                // The cast relies on SketchType being Point, so the geometry is a MapPoint.
                string ptlngtest = ((MapPoint)geometry).X.ToString();
                string ptlattest = ((MapPoint)geometry).Y.ToString();
                // The raw map X and Y are range-checked as if they were degrees. Points that fail
                // are taken as Web Mercator (3857) metres and projected to WGS84 (4326); points
                // that pass are sent as they stand.
                if (ValidateLatLng(ptlngtest, ptlattest) == false)
                {
                    //define conversion from web mercator to WSG84
                    SpatialReference sr3857 = SpatialReferenceBuilder.CreateSpatialReference(3857);
                    SpatialReference sr4326 = SpatialReferenceBuilder.CreateSpatialReference(4326);
                    // Projects from Web Mercator to WGS84 so the service receives longitude and
                    // latitude in degrees.
                    ProjectionTransformation pt = ProjectionTransformation.Create(sr3857, sr4326);

                    //create new map point
                    Geometry projectedGeometry = GeometryEngine.Instance.ProjectEx(geometry, pt);
                    // Set the value to our new geometry.
                    ptlng = ((MapPoint)projectedGeometry).X;
                    ptlat = ((MapPoint)projectedGeometry).Y;
                }
                else
                {
                    // Coordinates that already fall in degree range are used unchanged.
                    ptlng = ((MapPoint)geometry).X;
                    ptlat = ((MapPoint)geometry).Y;
                }
                
                // Attach the selected time zone's UTC offset to the departure time, unless it is
                // "0000-00-00", which stands for "now"
                if (Globals.depature_departure_time != "0000-00-00")
                {
                    // The offset parsed from the stored text is dropped and the kind is set to
                    // Unspecified, so GetUtcOffset reads the value as wall-clock time in the
                    // selected zone. For example, 09:00 in a zone at +01:00 becomes 09:00 +01:00.
                    DateTime departureDateTime = DateTime.SpecifyKind(DateTimeOffset.Parse(Globals.depature_departure_time).DateTime, DateTimeKind.Unspecified);
                    var dto = new DateTimeOffset(departureDateTime, Globals.depature_time_zone.GetUtcOffset(departureDateTime));
                    // Overwrites the stored departure time with the offset-qualified string, so the
                    // next sketch starts from this value, its wall-clock time kept as it stands.
                    Globals.depature_departure_time = dto.ToString();
                }

                // Any stored value other than "now" must parse as a date and time or
                // DateTimeOffset.Parse throws.
                DateTimeOffset timeNow = Globals.depature_departure_time == "0000-00-00" ? DateTimeOffset.Now : DateTimeOffset.Parse(Globals.depature_departure_time);

                // A single departure search from the clicked point. Its id, transport type and the
                // last value come from Globals.
                rootclass.departure_searches = new List<departure_Items>()
                 {
                 new departure_Items()
                 {
                 id = Globals.depature_id,
                 coords = new latLong()
                        {
                        lat = ptlat,
                        lng = ptlng,
                        },
                transportation = new types()
                        {
                            type = Globals.depature_transportation_type,
                        },
                departure_time = timeNow.ToString("o") ,
                fenvivo = Globals.depature_fenvivo
                 }
                };
                // A single arrival search at the same point with fixed settings. Its arrival time
                // equals the departure time above.
                rootclass.arrival_searches = new List<arrival_item>()
                    {
                        new arrival_item()
                        {
                            id = "public transport to Trafalgar Square",
                            coords = new latLong()
                                {
                                    lat = ptlat,
                                    lng = ptlng,
                                },
                            transportation = new types()
                                {
                                    type = "public_transport",
                                },
                            arrival_time = timeNow.ToString("o"),
                            fenvivo = 900 ,
                            range = new ranges()
                                    {
                                        enabled = true,
                                        width = 3600,
                                    },
                        }
                    };
                // string.Format fills any {0} and {1} placeholders in the joined endpoint and URL
                // with the two constants. The app id and key travel as headers added in
                // PostRequest.
                string TTresult = PostRequest(string.Format(Globals.customize_endpoint + Globals.Url, 3345, "1V34858493"), JsonConvert.SerializeObject(rootclass));
                dynamic parseResponse = JObject.Parse(TTresult);
                // Only a 422 status counts as an error here. Any other body, including other error
                // bodies, goes on to LoadResult.
                if (parseResponse.http_status == "422") {
                    // Stop here and alert the user with the error description returned by the service
                    MessageBox.Show(((JValue)parseResponse.description).Value.ToString());
                    // This return ends only the queued work. The outer method still returns true.
                    return true;
                }
                LoadResult(TTresult);
                return true;
            });
            return true;
        }

        /// <summary>
        /// Sends the JSON body with the credential headers and returns the response body. On a
        /// WebException, the error response's body is returned instead, which lets the caller see
        /// 422 descriptions.
        /// </summary>
        private static string PostRequest(string url, string json)
        {
            string result = null;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.ContentType = "application/json; charset=utf-8";
            request.Method = "POST";
            request.Accept = "application/json";
            request.Headers.Add("X-Application-Id", Globals.App_id);
            request.Headers.Add("X-Api-Key", Globals.Api_key);
            request.UserAgent = "ArcGIS Pro v1.0";
            // The body must be fully written before GetResponse is called. Failures while opening
            // the request stream are outside the try and propagate to the caller.
            using (var sw = new StreamWriter(request.GetRequestStream()))
            {
                sw.Write(json);
                sw.Flush();
                sw.Close();
            }

            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (request.HaveResponse)
                    {
                        if (httpResponse != null)
                            using (var reader = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                result = reader.ReadToEnd();
                            }
                    }
                }
            }
            catch (WebException webException)
            {
                // There is no response, for example when the connection fails, so result stays
                // null.
                if (webException.Response != null)
                    using (var httpResponse = (HttpWebResponse)webException.Response)
                    {
                        using (var reader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
            }
            // Null when no body is read.
            return result;
        }

        /// <summary>
        /// async void, so callers cannot await it. Every failure inside is caught and shown in a
        /// message box.
        /// </summary>
        private async void LoadResult(string jsonResult)
        {
            try
            {
                dynamic data = JObject.Parse(jsonResult);


                // Uses only the first shape of the first result. An empty results or shapes array
                // throws and ends in the catch below.
                dynamic geom = data.results[0].shapes[0].shell;
                List<double[]> latlng = new List<double[]>();

                QueuedTask.Run(() =>
                {
                    for (int i = 0; i < geom.Count; i++)
                    {
                        // Each vertex is stored as [lng, lat], longitude first, matching GeoJSON
                        // x,y order.
                        double[] coordinates = new double[2];
                        coordinates[0] = (double)geom[i].lng;
                        coordinates[1] = (double)geom[i].lat;
                        latlng.Add(coordinates);
                    }

                });

                // The text uses single quotes, and the result's properties object is inserted as
                // raw JSON. The extra brackets make the vertex list the polygon's single ring,
                // e.g. three vertices give [[[lng,lat],[lng,lat],[lng,lat]]].
                dynamic geojson = @"{
                               'type': 'FeatureCollection',
                                'crs': {
								  'type': 'EPSG',
								  'properties': { 
									 'code': 4326,
									 'coordinate_order': [0, 1]
								  }
								},	
                               'features': [{
                                   'type': 'Feature',
                                   'geometry': {
                                        'type': 'Polygon',
                                       'coordinates': [" + JsonConvert.SerializeObject(latlng) + @"]                                   
                                   },
                                   'properties':" + data.results[0].properties + @"
                               }]
                            }";

                // Whole seconds since 1970 UTC make the dataset name differ per second. For
                // example, type "x" at 1700000000 s gives "x_1700000000".
                int secondsSinceEpoch = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                string datasetName = Globals.searches_type + "_" + secondsSinceEpoch.ToString();
                // The file has a fixed name in the project home folder and is overwritten on each
                // run.
                String filepath = Project.Current.HomeFolderPath + @"\output.json";
                File.WriteAllText(filepath, geojson);
                // The arguments are the input JSON file and the output feature class path in the
                // project's default geodatabase.
                var args = Geoprocessing.MakeValueArray(filepath, Project.Current.DefaultGeodatabasePath + @"\" + datasetName);
                // Adds the new feature class to the map and records the run in geoprocessing
                // history.
                await Geoprocessing.ExecuteToolAsync("JSONToFeatures_conversion", args, null, null, null, GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.AddToHistory);

                //Temporary JSON file is no longer necesssary.
                if (File.Exists(filepath)) File.Delete(filepath);


            }
            catch (Exception exception)
            {
                // If an exception occurs before the delete above, the temporary output.json is
                // left in the home folder.
                MessageBox.Show("Exception caught while trying to run GP tool: " + exception.Message);
            }
        }
    }
}
